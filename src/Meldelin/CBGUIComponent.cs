namespace Meldelin
{
    /// <summary>
    /// Base component for UI scripts, giving access to the object's RectTransform.
    /// </summary>
    public class CBGUIComponent : CBGGameObject
    {
        /// <summary>
        /// The object's transform as a RectTransform; null if the object is not a UI object.
        /// </summary>
        public UnityEngine.RectTransform RectTransform
        {
            get
            {
                return transform as UnityEngine.RectTransform;
            }
        }
    }
}
