/*
 * Builds the terrain as 4 x 4 tiles of 24 x 24 cells from seeded Perlin noise, filling the height
 * map and each cell's flatness while it creates the tile meshes. GenerateNewMap clears World and
 * builds the tiles and edge walls under a new Map object. It then places the sea prefab for the
 * current theme and water quality, and bakes a NavMesh last so that the bake covers the finished
 * geometry. Seed changes go back through MapController so that its event fires. The static
 * constructor hooks theme, water quality and resolution events.
 */
using Meldelin;
using LPWAsset;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace IslandDefence
{
	/// <summary>
	/// Generates a new map on request. One trigger is via the static GenerateNewMap call which recreates the map entirely.
	/// The other trigger is when the seed is changed, then the map will generate using the seed
	/// Call MapController for the map triggers and listeners, all messages come out from the controller, not the generator.
	/// </summary>
	public class MapGenerator
	{
		/// <summary>
		/// Gives 96 cells per side and 384 world units across, since each cell is HEIGHT_SCALE
		/// units wide.
		/// </summary>
		public const int CHUNKS_PER_ROW = 4;
		public const int TILE_SIZE = 24;

		/// <summary>
		/// The upper bound of the squared noise before rounding, so corner heights come out as
		/// multiples of 4 from 0 to 48.
		/// </summary>
		public const float MAX_HEIGHT = TILE_SIZE / 2f;

		// Wasn't strictly necessary, but makes it easier to read
		public const float HEIGHT_SCALE = 4f;

		private static int seed;
		protected static FastNoise noiseGenerator;



		/// <summary>
		/// Heights are multiples of 4, so this value separates sea cells (12 or lower) from land
		/// (16 or higher).
		/// </summary>
		public const int SEA_LEVEL = 14;
		public const int MIN_HEIGHT = -60;

		protected const int SEA_SPAWN_Y = 12;

		protected static Material[] groundMaterials;

		protected static GameObject[] lowQualitySeaPrefabs;
		protected static GameObject[] highQualitySeaPrefabs;



		/// <summary>
		/// Runs before the first call to a static method or property here; reading the constants
		/// does not trigger it, because constants are compiled in.
		/// </summary>
		static MapGenerator()
		{
			EventSystem.Subscribe<WaterQualityChangedEvent>(wq => RegenerateSea(), new Object(), false);

			// Used for regenerating different materials on land
			EventSystem.Subscribe<ThemeUpdatedEvent>(OnThemeUpdated, new Object(), false);

			EventSystem.Subscribe<ResolutionChangedEvent>(e => RegenerateSea(), new Object(), false);
		}



		public static int Seed
		{
			get
			{
				return seed;
			}

			set
			{
				// Only a real change regenerates. The seed is stored before the call because the
				// regeneration reads it back.
				if (seed != value)
				{
					seed = value;

					// These calls dont regenerate the seed
					MapController.GenerateNewMap(false);
				}
			}
		}



		public static void GenerateNewMap(out int[,] heightMap, out bool[,] flatnessMap, bool generateNewSeed = true)
		{
			SetupNoiseGenerator(generateNewSeed);

			// +1 for the submesh bottom layer
			heightMap = new int[CHUNKS_PER_ROW * TILE_SIZE + 1, CHUNKS_PER_ROW * TILE_SIZE + 1];
			// Flatness is kept per cell, so this array has no extra row or column.
			flatnessMap = new bool[CHUNKS_PER_ROW * TILE_SIZE, CHUNKS_PER_ROW * TILE_SIZE];

			if (groundMaterials == null)
			{
				groundMaterials = Resources.LoadAll<Material>("Materials/Ground Materials");
			}

			// Destroys every child of World, including the old sea. A scene object named World
			// must exist for this and for the parenting below.
			CleanUpExistingMap();

			GameObject map = GameObject.Find("Map");
			if (map != null)
			{
				Object.DestroyImmediate(map);
			}

			map = new GameObject("Map");

			map.transform.parent = GameObject.Find("World").transform;
			for (int x = 0; x < CHUNKS_PER_ROW; x++)
			{
				for (int z = 0; z < CHUNKS_PER_ROW; z++)
				{
					GameObject tile = GenerateMapTile(x, z, ref heightMap, ref flatnessMap);

					tile.transform.parent = map.transform;
					// Tile meshes use local coordinates, so each tile is shifted by 24 * 4 = 96
					// world units per step; tile (1, 2) sits at (96, 0, 192).
					tile.transform.position = new Vector3(x * TILE_SIZE * (int)HEIGHT_SCALE, 0, z * TILE_SIZE * (int)HEIGHT_SCALE);
				}
			}

			// The walls read the edge rows of the finished height map, so they must follow the
			// tile loop.
			GenerateSubmesh(ref heightMap, ref map);
			RegenerateSea();

			// BuildNavMesh bakes the geometry present at that moment, so it runs after the land,
			// walls and sea exist.
			NavMeshSurface surface = map.AddComponent<NavMeshSurface>();
			surface.layerMask = LayerMask.GetMask("Water", "Ground");
			surface.BuildNavMesh();
		}

		/// <summary>
		/// Noise is sampled at global cell coordinates, so neighbouring tiles compute equal heights
		/// on their shared edges and meet without seams; those shared corners are written twice
		/// with the same value.
		/// </summary>
		protected static GameObject GenerateMapTile(int tileX, int tileZ, ref int[,] heightMap, ref bool[,] flatnessMap)
		{
			GameObject land = new GameObject("Land", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
			land.layer = LayerMask.NameToLayer("Ground");
			land.tag = "Ground";

			Mesh mesh = new Mesh();

			// Each segment has 4 corners, to make 6 vertices for 2 triangles
			// There are TILE_SIZE x TILE_SIZE segments
			int[] triangles = new int[TILE_SIZE * TILE_SIZE * 6];
			// Every triangle gets its own three vertices instead of sharing them, so
			// RecalculateNormals gives each face a flat normal.
			Vector3[] vertices = new Vector3[triangles.Length];

			List<Vector2> uvs = new List<Vector2>(vertices.Length);

			int offsetX = tileX * TILE_SIZE;
			int offsetZ = tileZ * TILE_SIZE;

			// 1 / 96 maps a tile's 96 world units onto UVs from 0 to 1.
			float uvDivisor = 1f / (TILE_SIZE * HEIGHT_SCALE);

			for (int triangle = 0; triangle < TILE_SIZE * TILE_SIZE * 2; triangle += 2)
			{
				// There are two triangles per cell, so triangle / 2 is the cell index: triangle 52
				// is cell 26, giving z = 1 and x = 2.
				int z = triangle / 2 / TILE_SIZE;
				int x = triangle / 2 - (z * TILE_SIZE);

				// Grid Coords
				// 2 3
				// 0 1
				// 0-2-3 and 0-1-3 triangles
				int x0 = x * (int)HEIGHT_SCALE;
				int x1 = x0 + (int)HEIGHT_SCALE;

				int z0 = z * (int)HEIGHT_SCALE;
				int z1 = z0 + (int)HEIGHT_SCALE;

				Vector3 vert0 = new Vector3(x0, GetNoise(x + offsetX, z + offsetZ), z0);
				Vector3 vert1 = new Vector3(x0, GetNoise(x + offsetX, z + 1 + offsetZ), z1);

				Vector3 vert2 = new Vector3(x1, GetNoise(x + 1 + offsetX, z + offsetZ), z0);
				Vector3 vert3 = new Vector3(x1, GetNoise(x + 1 + offsetX, z + 1 + offsetZ), z1);

				// All the same means the segment is flat
				flatnessMap[x + offsetX, z + offsetZ] = Mathf.RoundToInt(Mathf.Max(vert0.y, vert2.y, vert1.y, vert3.y)) == Mathf.RoundToInt(Mathf.Min(vert0.y, vert2.y, vert1.y, vert3.y));

				// The heights are already whole multiples of 4, so the int cast loses nothing and
				// the map matches the mesh.
				heightMap[x + offsetX, z + offsetZ] = (int)vert0.y;
				heightMap[x + offsetX, z + 1 + offsetZ] = (int)vert1.y;
				heightMap[x + 1 + offsetX, z + offsetZ] = (int)vert2.y;
				heightMap[x + 1 + offsetX, z + 1 + offsetZ] = (int)vert3.y;

				int tris = triangle * 3;
				// The triangles are vert0, vert1, vert2 and vert2, vert1, vert3, with vert1 at
				// (x0, z1) and vert2 at (x1, z0). Both run clockwise seen from above, which Unity
				// renders as the upward face.
				vertices[tris] = vert0;
				vertices[tris + 1] = vert1;
				vertices[tris + 2] = vert2;

				vertices[tris + 3] = vert2;
				vertices[tris + 4] = vert1;
				vertices[tris + 5] = vert3;

				uvs.Add(new Vector2(vert0.x, vert0.z) * uvDivisor);
				uvs.Add(new Vector2(vert1.x, vert1.z) * uvDivisor);
				uvs.Add(new Vector2(vert2.x, vert2.z) * uvDivisor);
				// Reuses the UVs just added for vert2 and vert1. This relies on the list holding
				// exactly tris entries at the start of each pass.
				uvs.Add(uvs[tris + 2]);
				uvs.Add(uvs[tris + 1]);
				uvs.Add(new Vector2(vert3.x, vert3.z) * uvDivisor);

				triangles[tris] = tris;
				triangles[tris + 1] = tris + 1;
				triangles[tris + 2] = tris + 2;

				triangles[tris + 3] = tris + 3;
				triangles[tris + 4] = tris + 4;
				triangles[tris + 5] = tris + 5;
			}

			mesh.SetVertices(new List<Vector3>(vertices));
			mesh.SetTriangles(triangles, 0);
			mesh.SetUVs(0, uvs);
			mesh.SetUVs(1, uvs);
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.RecalculateTangents();

			// The collider shares the rendered mesh, so raycasts hit the surface that is drawn.
			land.GetComponent<MeshCollider>().sharedMesh = mesh;
			land.GetComponent<MeshFilter>().mesh = mesh;
			land.GetComponent<MeshRenderer>().material = groundMaterials[PlayerSettings.CurrentTheme];

			return land;
		}

		protected static void CleanUpExistingMap()
		{
			GameObject world = GameObject.Find("World");
			// The land meshes were made with new Mesh; destroying their objects does not free them.
			Transform oldMap = world.transform.Find("Map");
			if (oldMap != null)
			{
				foreach (MeshFilter filter in oldMap.GetComponentsInChildren<MeshFilter>())
				{
					Object.DestroyImmediate(filter.sharedMesh);
				}
			}
			// Iterates from the last child down, because DestroyImmediate removes a child at once
			// and would shift later indices.
			for (int i = world.transform.childCount - 1; i > -1; i--)
			{
				Object.DestroyImmediate(world.transform.GetChild(i).gameObject);
			}
		}

		// Generates the side walls that close off the edges of the land
		private static void GenerateSubmesh(ref int[,] heightmap, ref GameObject parent)
		{
			GameObject land = new GameObject("Land Submesh", typeof(MeshFilter), typeof(MeshRenderer));
			land.layer = LayerMask.NameToLayer("Default");	// Wont need to raycast on this piece
			land.tag = "Ground";
			land.transform.parent = parent.transform;

			Mesh submesh = new Mesh();

			// 96 cells per edge. The first half of the vertex and index arrays holds the walls at
			// z = 0 and at the far z edge, and the second half holds the walls at x = 0 and at the
			// far x edge. Each wall is a strip of top and bottom vertex pairs.
			int squares = 96;
			int vertices = (squares + 1) * 8;

			Vector3[] verts = new Vector3[vertices];
			int[] triangles = new int[squares * 24];

			int tris = 0;

			// Used as the far edge coordinate: 96 * 4 = 384, the full map width.
			float submeshHeight = 96 * HEIGHT_SCALE;

			for (int z = 0; z < squares; z++)
			{
				// In this loop z counts columns along x. Near-wall pairs start at vertex 0 and
				// far-wall pairs at 194, two per column, and each wall's six indices per column
				// start at z * 6 and z * 6 + 576.
				int topVertsIndex = (squares + 1) * 2 + (z * 2);
				int vectorTri = z * 6;
				int botTri = z * 6 + (squares * 6);

				// Tail
				if (z == 0)
				{
					verts[z] = new Vector3(0, heightmap[0, 0], 0);
					verts[z + 1] = new Vector3(0, MIN_HEIGHT, 0);

					verts[topVertsIndex] = new Vector3(0, heightmap[0, TILE_SIZE * CHUNKS_PER_ROW], submeshHeight);
					verts[topVertsIndex + 1] = new Vector3(0, MIN_HEIGHT, submeshHeight);
				}
				float x = (z + 1) * HEIGHT_SCALE;
				int index = z * 2;
				verts[index + 2] = new Vector3(x, heightmap[z + 1, 0], 0);					// bottom right
				verts[index + 3] = new Vector3(x, MIN_HEIGHT, 0);						// bottom right
				verts[topVertsIndex + 2] = new Vector3(x, heightmap[z + 1, TILE_SIZE * CHUNKS_PER_ROW], submeshHeight);	 // upper right
				verts[topVertsIndex + 3] = new Vector3(x, MIN_HEIGHT, submeshHeight);     // upper right


				// Opposite walls use reversed winding, so the front face of each wall points away
				// from the map.
				triangles[vectorTri] = index;
				triangles[vectorTri + 1] = index + 2;
				triangles[vectorTri + 2] = index + 1;

				triangles[vectorTri + 3] = index + 1;
				triangles[vectorTri + 4] = index + 2;
				triangles[vectorTri + 5] = index + 3;

				triangles[botTri] = topVertsIndex;
				triangles[botTri + 1] = topVertsIndex + 1;
				triangles[botTri + 2] = topVertsIndex + 2;

				triangles[botTri + 3] = topVertsIndex + 1;
				triangles[botTri + 4] = topVertsIndex + 3;
				triangles[botTri + 5] = topVertsIndex + 2;
			}
			// The second pass starts halfway through both arrays, at index 1152 and vertex 388.
			tris = triangles.Length / 2;
			int vertCount = verts.Length / 2;

			for (int z = 0; z < squares; z++)
			{
				int topVertsIndex = (squares + 1) * 2 + (z * 2) + vertCount;
				int vectorTri = z * 6 + tris;
				int botTri = z * 6 + (squares * 6) + tris;

				// Tail
				if (z == 0)
				{
					verts[z + vertCount] = new Vector3(0, heightmap[0, 0], 0);
					verts[z + 1 + vertCount] = new Vector3(0, MIN_HEIGHT, 0);

					// Pairs for the wall at x = 384 start at vertex 582 and run along z.
					verts[topVertsIndex] = new Vector3(submeshHeight, heightmap[TILE_SIZE * CHUNKS_PER_ROW, 0], 0);
					verts[topVertsIndex + 1] = new Vector3(submeshHeight, MIN_HEIGHT, 0);
				}
				float z1 = (z + 1) * HEIGHT_SCALE;

				// Now create the other side by height map x
				// 2 3
				// 0 1
				int index = z * 2 + vertCount;
				verts[index + 2] = new Vector3(0, heightmap[0, z + 1], z1);					// bottom right
				verts[index + 3] = new Vector3(0, MIN_HEIGHT, z1);						// bottom right
				verts[topVertsIndex + 2] = new Vector3(submeshHeight, heightmap[TILE_SIZE * CHUNKS_PER_ROW, z + 1], z1);   // upper right
				verts[topVertsIndex + 3] = new Vector3(submeshHeight, MIN_HEIGHT, z1);     // upper right

				triangles[vectorTri] = index;
				triangles[vectorTri + 1] = index + 1;
				triangles[vectorTri + 2] = index + 2;

				triangles[vectorTri + 3] = index + 1;
				triangles[vectorTri + 4] = index + 3;
				triangles[vectorTri + 5] = index + 2;

				triangles[botTri] = topVertsIndex;
				triangles[botTri + 1] = topVertsIndex + 2;
				triangles[botTri + 2] = topVertsIndex + 1;

				triangles[botTri + 3] = topVertsIndex + 1;
				triangles[botTri + 4] = topVertsIndex + 2;
				triangles[botTri + 5] = topVertsIndex + 3;
			}

			submesh.SetVertices(new List<Vector3>(verts));
			submesh.SetTriangles(triangles, 0);
			submesh.RecalculateNormals();

			land.GetComponent<MeshFilter>().mesh = submesh;
			land.GetComponent<MeshRenderer>().material = groundMaterials[PlayerSettings.CurrentTheme];
		}

		protected static void SetupNoiseGenerator(bool generateNewSeed)
		{
			if (generateNewSeed)
			{
				// With int bounds, Random.Range excludes the maximum. A fresh FastNoise for each
				// call means the same seed rebuilds the same heights.
				seed = Random.Range(int.MinValue, int.MaxValue);
			}

			noiseGenerator = new FastNoise(seed);
			noiseGenerator.SetNoiseType(FastNoise.NoiseType.Perlin);
			noiseGenerator.SetFrequency(0.07f);
		}

		protected static float GetNoise(float x, float z)
		{
			// Example: a raw noise value of 0.2 becomes 0.6, then 0.36 * 12 = 4.32, which rounds
			// to 1 and returns 4.
			float noise = (noiseGenerator.GetNoise(x, z) + 1f) / 2f;

			// Since the Y distance needs to be a round number as a float to look square like minecraft,
			// it's scaled up to a higher height first.
			noise = Mathf.Pow(noise, 2) * MAX_HEIGHT;

			return Mathf.Round(noise) * HEIGHT_SCALE;
		}



		protected static void InitialiseSeaPrefabs()
		{
			// Both arrays load together, so checking one of them is enough.
			if (lowQualitySeaPrefabs != null)
			{
				return;
			}

			lowQualitySeaPrefabs = Resources.LoadAll<GameObject>("Prefabs/Sea/Low Quality");
			highQualitySeaPrefabs = Resources.LoadAll<GameObject>("Prefabs/Sea/High Quality");
		}

		protected static void RegenerateSea()
		{
			InitialiseSeaPrefabs();
			// A preference of 0 selects the low-quality set, and any other value selects high
			// quality.
			int quality = PlayerPrefs.GetInt(Constants.PREFERRED_WATER_KEY, 0);
			GameObject[] seaPrefabs = quality == 0 ? lowQualitySeaPrefabs : highQualitySeaPrefabs;

			Transform worldTransform = GameObject.Find("World").transform;
			// The previous sea is found by its water component and removed before the new one is
			// created.
			LowPolyWaterScript seaObj = worldTransform.GetComponentInChildren<LowPolyWaterScript>();
			if (seaObj != null)
			{
				Object.DestroyImmediate(seaObj.gameObject);
			}

			// Centres the sea at 192, half the 384-unit map, at y = MAX_HEIGHT, using the prefab
			// for the current theme.
			Object.Instantiate(seaPrefabs[PlayerSettings.CurrentTheme], new Vector3(192, MAX_HEIGHT, 192), Quaternion.identity, worldTransform);
		}



		private static void OnThemeUpdated(ThemeUpdatedEvent e)
		{
			GameObject map = GameObject.Find("Map");
			if (map == null)
			{
				return;
			}

			// Tiles and walls are both tagged Ground, so both take the new theme's material. The
			// sea is rebuilt because its prefab is also chosen by theme.
			MeshRenderer[] renderers = map.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer r in renderers)
			{
				if (r.tag == "Ground")
				{
					r.material = groundMaterials[PlayerSettings.CurrentTheme];
				}
			}

			RegenerateSea();
		}
	}
}
