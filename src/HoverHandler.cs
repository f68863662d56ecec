/*
 * Turns the UI event system's pointer enter and exit on this object into two callbacks that other
 * code assigns. If a callback is unset, that event does nothing.
 */
using UnityEngine.EventSystems;

namespace IslandDefence
{
    public class HoverHandler : Meldelin.CBGGameObject, IPointerEnterHandler, IPointerExitHandler
    {
        public delegate void HoverCallback();
        public HoverCallback OnHoverCallback { get; set; }
        public HoverCallback OnUnhoverCallback { get; set; }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (OnHoverCallback != null)
            {
                OnHoverCallback();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnUnhoverCallback != null)
            {
                OnUnhoverCallback();
            }
        }
    }
}
