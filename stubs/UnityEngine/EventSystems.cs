// Stand-in for the Unity engine's UI event system (UnityEngine.EventSystems: EventSystem, UIBehaviour, pointer
// handlers, PointerEventData). The host decides whether the pointer is over the UI.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public class UIBehaviour : MonoBehaviour
    {
        /// <summary>Active in the hierarchy and enabled.</summary>
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        /// <summary>For the components' ToString: notes a switched-off component.</summary>
        internal string EnabledSuffix()
        {
            return enabled ? "" : " enabled=false";
        }
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>Host hook: whether the pointer is over UI (set by the start program or a test).</summary>
        public static bool PointerOverUI;

        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        /// <summary>The event system most recently enabled (null when none is enabled).</summary>
        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(e => e == null);
                return enabledSystems.Count > 0 ? enabledSystems[0] : null;
            }
        }

        public bool IsPointerOverGameObject()
        {
            return PointerOverUI;
        }

        private void OnEnable()
        {
            enabledSystems.Remove(this);
            enabledSystems.Insert(0, this);
        }

        private void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        private void OnDestroy()
        {
            enabledSystems.Remove(this);
        }

        public override string ToString()
        {
            return "EventSystem pointerOverUI=" + (PointerOverUI ? "true" : "false");
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
