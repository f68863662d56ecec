// Stand-in for the Unity engine's rendering objects (Material, Shader, Sprite, Texture, RenderTexture, TextMesh,
// Projector, LineRenderer, Animator): plain records of what the scripts set, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        private Shader()
        {
        }

        /// <summary>A shader for a name listed under `shaders` in ProjectSettings.json, else null.</summary>
        public static Shader Find(string name)
        {
            if (name == null || !ProjectSettings.Shaders.Contains(name))
            {
                return null;
            }
            if (!known.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                known[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable id per property name (the first name asked for gets 1, the next 2, ...).</summary>
        public static int PropertyToID(string name)
        {
            if (!propertyIds.TryGetValue(name, out int id))
            {
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
            }
            return id;
        }

        internal static string PropertyName(int id)
        {
            foreach (KeyValuePair<string, int> pair in propertyIds)
            {
                if (pair.Value == id)
                {
                    return pair.Key;
                }
            }
            return "#" + id;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        [NonSerialized]
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized]
        private Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? string.Empty : shader.name;
        }

        /// <summary>A copy of another material: shader, colour and properties.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            floats = new Dictionary<string, float>(source.Floats);
            textureOffsets = new Dictionary<string, Vector2>(source.Offsets);
        }

        private Dictionary<string, float> Floats
        {
            get { return floats ?? (floats = new Dictionary<string, float>()); }
        }

        private Dictionary<string, Vector2> Offsets
        {
            get { return textureOffsets ?? (textureOffsets = new Dictionary<string, Vector2>()); }
        }

        public void SetFloat(string name, float value)
        {
            Floats[name] = value;
        }

        public void SetFloat(int nameID, float value)
        {
            SetFloat(Shader.PropertyName(nameID), value);
        }

        public float GetFloat(string name)
        {
            return Floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Offsets[name] = value;
        }

        public override string ToString()
        {
            return "Material " + name + " " + color;
        }
    }

    /// <summary>A blank image: only its name (see Resources.Placeholder).</summary>
    public class Sprite : Object
    {
        internal Sprite()
        {
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>A blank texture: only its name (see Resources.Placeholder).</summary>
    public class Texture : Object
    {
        internal Texture()
        {
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>How many times the texture was released (its contents cleared).</summary>
        [NonSerialized]
        internal int releases;

        internal RenderTexture()
        {
        }

        public void Release()
        {
            releases++;
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;

        public override string ToString()
        {
            return "TextMesh \"" + text + "\"";
        }
    }

    public class Projector : Behaviour
    {
        public float orthographicSize = 10f;
        public float farClipPlane = 100f;

        public override string ToString()
        {
            return "Projector size " + orthographicSize.ToString("0.##", CultureInfo.InvariantCulture) + (enabled ? " shown" : " hidden");
        }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(positions, resized, Math.Min(positions.Length, resized.Length));
                positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                throw new IndexOutOfRangeException("LineRenderer.SetPosition index " + index + " out of bounds (count " + positions.Length + ")");
            }
            positions[index] = position;
        }

        /// <summary>Sets the first positions from the array (as many as positionCount allows).</summary>
        public void SetPositions(Vector3[] newPositions)
        {
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= positions.Length)
            {
                throw new IndexOutOfRangeException("LineRenderer.GetPosition index " + index + " out of bounds (count " + positions.Length + ")");
            }
            return positions[index];
        }

        public override string ToString()
        {
            return "LineRenderer " + positions.Length + " positions" + (enabled ? "" : " hidden");
        }
    }

    /// <summary>Records the state played; there are no animations to run.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized]
        private string state;
        [NonSerialized]
        private int plays;

        public float playbackTime;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName;
            plays++;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateNameHash == 0 ? "default" : "#" + stateNameHash, layer, normalizedTime);
        }

        public override string ToString()
        {
            return state == null ? "Animator idle" : "Animator played " + state + (plays > 1 ? " x" + plays : "");
        }
    }
}
