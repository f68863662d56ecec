// Stand-in for the Unity engine's meshes and renderers (UnityEngine.Mesh, MeshFilter, Renderer, MeshRenderer,
// UnityEngine.Rendering.ShadowCastingMode): geometry kept for raycasts and bounds; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private int[] triangleArray = new int[0];
        private Bounds meshBounds;

        /// <summary>Grows whenever the geometry changes, so colliders know to rebuild their lookup.</summary>
        [NonSerialized]
        internal int Version;

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
                Version++;
            }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set
            {
                triangleArray = value == null ? new int[0] : (int[])value.Clone();
                Version++;
            }
        }

        public Bounds bounds
        {
            get { return meshBounds; }
            set { meshBounds = value; }
        }

        internal Vector3[] VertexData
        {
            get { return vertexArray; }
        }

        internal int[] TriangleData
        {
            get { return triangleArray; }
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        /// <summary>Sets the triangles; there is one submesh, so the index is only checked.</summary>
        public void SetTriangles(int[] inTriangles, int submesh)
        {
            if (submesh != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(submesh), "The stand-in mesh has one submesh");
            }
            triangles = inTriangles;
        }

        /// <summary>UVs only texture a drawn mesh, which the stand-in has none of.</summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
        }

        /// <summary>Normals only light a drawn mesh, which the stand-in has none of.</summary>
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                meshBounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (Vector3 v in vertexArray)
            {
                b.Encapsulate(v);
            }
            meshBounds = b;
        }

        /// <summary>Tangents only light a drawn mesh, which the stand-in has none of.</summary>
        public void RecalculateTangents()
        {
        }

        public override string ToString()
        {
            return "Mesh " + name + " (" + vertexArray.Length + " vertices, " + triangleArray.Length / 3 + " triangles)";
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        [NonSerialized]
        private Mesh ownMesh;

        /// <summary>The filter's own copy of the shared mesh, made on the first read; setting it assigns the mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                {
                    return null;
                }
                if (ownMesh != sharedMesh)
                {
                    ownMesh = Instantiate(sharedMesh);
                    ownMesh.name = sharedMesh.name + " Instance";
                    sharedMesh = ownMesh;
                }
                return ownMesh;
            }
            set { sharedMesh = value; }
        }

        public override string ToString()
        {
            return "MeshFilter " + (sharedMesh == null ? "no mesh" : sharedMesh.ToString());
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private bool isEnabled = true;

        public Material sharedMaterial;

        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        [NonSerialized]
        private Material ownMaterial;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>
        /// The renderer's own material: reading it while the renderer holds a material it did not make (on first
        /// access, or after another was assigned) copies that one as "... (Instance)"; setting it assigns the
        /// given material.
        /// </summary>
        public Material material
        {
            get
            {
                if (sharedMaterial == null)
                {
                    return null;
                }
                if (!ReferenceEquals(ownMaterial, sharedMaterial))
                {
                    ownMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    sharedMaterial = ownMaterial;
                }
                return ownMaterial;
            }
            set { sharedMaterial = value; }
        }

        public override string ToString()
        {
            return GetType().Name + (isEnabled ? "" : " hidden") + " material " + (sharedMaterial == null ? "none" : sharedMaterial.name)
                + (shadowCastingMode == Rendering.ShadowCastingMode.On ? "" : " shadows " + shadowCastingMode);
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
