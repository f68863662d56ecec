/*
 * Event naming the guide tab that was clicked; each tab compares it with itself to choose its
 * state.
 */
namespace IslandDefence
{
    public class GuideTabSelectedEvent : Meldelin.Event
    {
        public GuideMenuTab Target;

        public GuideTabSelectedEvent(GuideMenuTab target)
        {
            Target = target;
        }
    }
}
