namespace Meldelin
{
    /// <summary>
    /// Base of every event sent through the EventSystem. Events carry their data as members of the
    /// derived class; the base holds nothing.
    /// </summary>
    public abstract class Event
    {
    }
}
