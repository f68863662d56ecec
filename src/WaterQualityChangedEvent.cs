/// <summary>
/// Event carrying a new water quality level; only subclasses can change it later.
/// </summary>
public class WaterQualityChangedEvent : Meldelin.Event
{
	public WaterQualityChangedEvent (int newLevel)
	{
		QualityLevel = newLevel;
	}

	public int QualityLevel { get; protected set; }
}
