using Meldelin;

namespace IslandDefence
{
	/// <summary>
	/// Carries no data; subscribers react to the event type alone.
	/// </summary>
	public class StartMenuMusicEvent : Event
	{
	}
}
