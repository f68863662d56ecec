using UnityEngine;

namespace Meldelin
{
    /// <summary>
    /// Small helpers shared by the game's scripts: names, random picks, layer masks and the mouse
    /// raycast.
    /// </summary>
    public static class Utilities
    {
        private const string CLONE_SUFFIX = "(Clone)";

        /// <summary>
        /// The object's name with every "(Clone)" that Instantiate added removed, e.g.
        /// "Tank(Clone)" gives "Tank".
        /// </summary>
        public static string GetNameWithoutClone(this GameObject gameObject)
        {
            return gameObject.name.Replace(CLONE_SUFFIX, string.Empty);
        }

        /// <summary>
        /// One element picked uniformly at random (UnityEngine.Random); the default value for an
        /// empty or null array.
        /// </summary>
        public static T SelectRandomlyFromArray<T>(T[] array)
        {
            if (array == null || array.Length == 0)
            {
                return default(T);
            }

            return array[Random.Range(0, array.Length)];
        }

        /// <summary>
        /// The mask that contains exactly the named layers; unknown names add nothing.
        /// </summary>
        public static int GetCollisionMask(params string[] layers)
        {
            return LayerMask.GetMask(layers);
        }

        /// <summary>
        /// Casts a ray from Camera.main through Input.mousePosition against the layers in
        /// layerMask (all layers by default). Returns false, with an empty hit, when nothing is
        /// hit or there is no main camera.
        /// </summary>
        public static bool RaycastMousePosition(out RaycastHit hitInfo, int layerMask = ~0)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                hitInfo = default(RaycastHit);
                return false;
            }

            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            return Physics.Raycast(ray, out hitInfo, Mathf.Infinity, layerMask);
        }
    }
}
