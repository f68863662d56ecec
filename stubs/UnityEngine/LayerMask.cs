// Stand-in for the Unity engine's UnityEngine.LayerMask: a bit mask of layers, named from ProjectSettings.json.
namespace UnityEngine
{
    public struct LayerMask
    {
        private int mask;

        public static implicit operator int(LayerMask layerMask)
        {
            return layerMask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { mask = intVal };
        }

        /// <summary>The mask of the named layers; names no layer has are left out.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            foreach (string name in layerNames)
            {
                int index = ProjectSettings.LayerIndex(name);
                if (index >= 0)
                {
                    result |= 1 << index;
                }
            }
            return result;
        }

        /// <summary>The layer's index, or -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName)
        {
            return ProjectSettings.LayerIndex(layerName);
        }

        public override string ToString()
        {
            return mask.ToString();
        }
    }
}
