/*
 * Event pairing a Building with a UI transform; the constructor sets both, and both stay public,
 * writable fields.
 */
namespace IslandDefence
{
    public class BuildButtonHoveredEvent : Meldelin.Event
    {
        public Building Target;
        public UnityEngine.Transform Button;

        public BuildButtonHoveredEvent(Building target, UnityEngine.Transform button)
        {
            Target = target;
            Button = button;
        }
    }
}
