using UnityEngine;

namespace Meldelin
{
    /// <summary>
    /// Base component for the game's scripts, adding small helpers to MonoBehaviour.
    /// </summary>
    public class CBGGameObject : MonoBehaviour
    {
        /// <summary>
        /// Destroys every child GameObject of this object's transform. As with Destroy, the
        /// children go at the end of the frame.
        /// </summary>
        public void DestroyAllChildren()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
    }
}
