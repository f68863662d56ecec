/*
 * An event with no fields; subscribers react to its type alone.
 */
using Meldelin;

namespace IslandDefence
{

public class StartGameEvent : Event
{
}

}
