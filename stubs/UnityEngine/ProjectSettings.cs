// Stand-in for the Unity engine's project settings (tag and layer manager, physics layer matrix): reads
// src/ProjectSettings.json from beside the running assembly for layers, ignored layer pairs and shaders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    internal static class ProjectSettings
    {
        private static readonly Dictionary<string, int> layerIndices = new Dictionary<string, int>();
        private static readonly bool[,] ignored = new bool[32, 32];
        private static readonly List<string> shaders = new List<string>();

        static ProjectSettings()
        {
            SetLayer(0, "Default");
            SetLayer(1, "TransparentFX");
            SetLayer(2, "Ignore Raycast");
            SetLayer(4, "Water");
            SetLayer(5, "UI");

            string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings.json");
            if (!File.Exists(file))
            {
                return;
            }
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), options))
            {
                JsonElement root = doc.RootElement;
                if (root.TryGetProperty("layers", out JsonElement layers) && layers.ValueKind == JsonValueKind.Object)
                {
                    foreach (JsonProperty layer in layers.EnumerateObject())
                    {
                        SetLayer(int.Parse(layer.Name), layer.Value.GetString());
                    }
                }
                if (root.TryGetProperty("ignoreCollisions", out JsonElement pairs) && pairs.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement pair in pairs.EnumerateArray())
                    {
                        int a = LayerIndex(pair[0].GetString());
                        int b = LayerIndex(pair[1].GetString());
                        if (a < 0 || b < 0)
                        {
                            throw new InvalidDataException("ProjectSettings.json: unknown layer in ignoreCollisions " + pair);
                        }
                        ignored[a, b] = ignored[b, a] = true;
                    }
                }
                ReadList(root, "shaders", shaders);
            }
        }

        private static void SetLayer(int index, string name)
        {
            layerIndices[name] = index;
        }

        private static void ReadList(JsonElement root, string property, List<string> into)
        {
            if (root.TryGetProperty(property, out JsonElement list) && list.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in list.EnumerateArray())
                {
                    into.Add(item.GetString());
                }
            }
        }

        /// <summary>The layer's index, or -1 for a name no layer has.</summary>
        public static int LayerIndex(string name)
        {
            return name != null && layerIndices.TryGetValue(name, out int index) ? index : -1;
        }

        /// <summary>Whether colliders on these two layers never touch (physics layer matrix).</summary>
        public static bool IgnoresCollision(int layerA, int layerB)
        {
            return layerA >= 0 && layerA < 32 && layerB >= 0 && layerB < 32 && ignored[layerA, layerB];
        }

        public static IReadOnlyList<string> Shaders
        {
            get { return shaders; }
        }
    }
}
