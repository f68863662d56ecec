// Stand-in for small packages the scripts use: the outline effect (cakeslice.Outline), the low-poly water asset
// (LPWAsset.LowPolyWaterScript) and the post-processing stack's GraphicsUtils (UnityEngine.PostProcessing).
namespace cakeslice
{
    using UnityEngine;

    /// <summary>Marks its renderer for the outline effect; color picks the outline colour (0 hover, 1 selected).</summary>
    public class Outline : MonoBehaviour
    {
        public int color;

        public override string ToString()
        {
            return "outline " + (enabled ? "on" : "off") + ", color " + color;
        }
    }
}

namespace LPWAsset
{
    using UnityEngine;

    /// <summary>The sea surface component; the scripts only look it up to replace the sea object.</summary>
    public class LowPolyWaterScript : MonoBehaviour
    {
    }
}

namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        /// <summary>Destroys the object (Object.Destroy: the player is never in edit mode here).</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }
    }
}
