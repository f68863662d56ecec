/*
 * Answers placement and terrain queries for the current map through static members shared across
 * instances. GenerateNewMap fills the corner height map and the per-cell flatness map through
 * MapGenerator, then publishes MapGeneratedEvent, and the handler that Awake subscribed creates or
 * clears the build grid. Building placed and destroyed events then mark and free grid cells. The
 * map must therefore be generated, with an instance awake, before any building event or grid query
 * arrives. World coordinates become map indices by dividing by HEIGHT_SCALE, and the spawn and sea
 * span searches scan the height map for cells at or below SEA_LEVEL.
 */
using Meldelin;
using Meldelin.Strategy;
using IslandDefence;
using System.Collections.Generic;
using UnityEngine;

namespace IslandDefence
{
	public class MapController : LANBEVIAGameObject
	{
		/// <summary>
		/// A straight run of cells along one axis. GetSeaSpan stores map cell indices at both ends,
		/// with the map z index held in y.
		/// </summary>
		public class MapSpan
		{
			public Vector2 StartPos;
			public Vector2 EndPos;

			public enum Axis
			{
				X, 
				Z
			}

			public override string ToString()
			{
				return "From: " + StartPos.ToString() + "\tTo: " + EndPos.ToString();
			}
		}

		public enum MapSide
		{
			Left, Right, Front, Back
		}

		/// <summary>
		/// Minimum sea run length in cells for a spawn point. It is also how many cells inward from
		/// the edge must be sea.
		/// </summary>
		public const int MIN_SPAWN_PADDING = 4;

		/// <summary>
		/// Corner heights indexed [x, z], 97 per side for 96 cells, so a cell's corners are [x, z]
		/// to [x + 1, z + 1].
		/// </summary>
		protected static int[,] heightMap;
		protected static bool[,] flatnessMap;
		/// <summary>
		/// Occupancy of the 96 x 96 cells. It stays null until the first MapGeneratedEvent reaches
		/// GenerateNewBuildGrid.
		/// </summary>
		protected static BuildGrid buildGrid;

		/// <summary>
		/// CanBuildAt returns one of these strings as the rejection reason, or null when the spot
		/// is buildable.
		/// </summary>
		protected static readonly string NOT_FLAT_ENOUGH = "Area not flat";
		protected static readonly string OUT_OF_BOUNDS = "Out of bounds";
		protected static readonly string ALREADY_OCCUPIED = "Already occupied";



		private void Awake()
		{
			EventSystem.Subscribe<MapGeneratedEvent>(GenerateNewBuildGrid, this, false);
			EventSystem.Subscribe<BuildingPlacedEvent>(OnBuildingPlaced, this, false);
			EventSystem.Subscribe<BuildingDestroyedEvent>(OnBuildingDestroyed, this, false);
		}

		public static void GenerateNewMap(bool generateNewSeed = true)
		{
			heightMap = null;
			flatnessMap = null;
			MapGenerator.GenerateNewMap(out heightMap, out flatnessMap, generateNewSeed);

			// Published only after both arrays are assigned, so GenerateNewBuildGrid and other
			// subscribers see the new map.
			EventSystem.Publish(new MapGeneratedEvent());
		}

		protected static void GenerateNewBuildGrid(MapGeneratedEvent e)
		{
			// The grid is allocated once and cleared on later maps, since its size is fixed by
			// constants.
			if (buildGrid == null)
			{
				buildGrid = new BuildGrid(MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE, MapGenerator.TILE_SIZE * MapGenerator.CHUNKS_PER_ROW);
			}
			else
			{
				buildGrid.Clear();
			}
		}

		protected static void OnBuildingPlaced(BuildingPlacedEvent e)
		{
			int width = e.Target.Size.Width;
			int length = e.Target.Size.Length;

			// Turns the building's centre into its lower corner cell, the same cell CanBuildAt
			// tested before placement.
			Vector2 xz = GetBuildingMapXZ(e.Target);
			buildGrid.Place(Mathf.RoundToInt(xz.x), Mathf.RoundToInt(xz.y), width, length);
		}

		public static bool CanBuildOnSpan(MapSpan span, MapSpan.Axis axis)
		{
			// The span positions are map cell indices, as GetSeaSpan fills them.
			int startX = Mathf.RoundToInt(span.StartPos.x);
			int startY = Mathf.RoundToInt(span.StartPos.y);
			int endX = Mathf.RoundToInt(span.EndPos.x);
			int endY = Mathf.RoundToInt(span.EndPos.y);

			// Spans may be given end first. Ordering the ends keeps the size passed below from
			// going negative.
			if (startX > endX)
			{
				int swap = startX;
				startX = endX;
				endX = swap;
			}

			if (startY > endY)
			{
				int swap = startY;
				startY = endY;
				endY = swap;
			}

			// For a span from (17, 5) to (24, 5) on X this asks CanPlace(17, 5, 7, 1): the index
			// difference along the axis and one cell across.
			return buildGrid.CanPlace(startX, startY, axis == MapSpan.Axis.X ? endX - startX : 1, axis == MapSpan.Axis.Z ? endY - startY : 1);
		}

		protected static void OnBuildingDestroyed(BuildingDestroyedEvent e)
		{
			// A building that was never placed holds no grid cells, so there is nothing to free.
			if (!e.Target.Placed)
			{
				return;
			}

			int width = e.Target.Size.Width;
			int length = e.Target.Size.Length;

			Vector2 xz = GetBuildingMapXZ(e.Target);
			buildGrid.Remove(Mathf.RoundToInt(xz.x), Mathf.RoundToInt(xz.y), width, length);
		}

		public static string CanBuildAt(Vector3 position, int width, int length)
		{
			// The position is the footprint centre in world units; subtracting half the size times
			// HEIGHT_SCALE gives the lower corner. For example, x = 40 with width 2 gives posX =
			// 36 and mapX = 9, so the footprint covers cells 9 and 10.
			int posX = Mathf.RoundToInt(position.x - (width / 2f * MapGenerator.HEIGHT_SCALE));
			int posZ = Mathf.RoundToInt(position.z - (length / 2f * MapGenerator.HEIGHT_SCALE));
			int mapX = posX / (int)MapGenerator.HEIGHT_SCALE;
			int mapZ = posZ / (int)MapGenerator.HEIGHT_SCALE;

			int buildToX = mapX + width;
			int buildToZ = mapZ + length;

			// buildTo is the far corner index, so it must stay below the corner array size of 97.
			if (mapX < 0 || mapZ < 0 || mapX >= heightMap.GetLength(0) || mapZ >= heightMap.GetLength(1)
				|| buildToX >= heightMap.GetLength(0) || buildToZ >= heightMap.GetLength(1))
			{
				return OUT_OF_BOUNDS;
			}

			// Both loops are inclusive because heights sit on cell corners, so width 2 from cell 9
			// reads corners 9, 10 and 11. -1 marks that no corner has been read yet, and it cannot
			// clash with a real value because Max with SEA_LEVEL keeps every compared height at 14
			// or more.
			int flatHeight = -1;
			for (int x = mapX; x <= buildToX; x++)
			{
				for (int z = mapZ; z <= buildToZ; z++)
				{
					// Heights below sea level count as sea level
					if (flatHeight == -1)
					{
						flatHeight = Mathf.Max(heightMap[x, z], MapGenerator.SEA_LEVEL);
					}

					int height = Mathf.Max(heightMap[x, z], MapGenerator.SEA_LEVEL);
					if (height != flatHeight)
					{
						return NOT_FLAT_ENOUGH;
					}
				}
			}

			// The grid test runs last, so terrain problems are reported ahead of occupancy.
			if (!buildGrid.CanPlace(mapX, mapZ, width, length))
			{
				return ALREADY_OCCUPIED;
			}

			return null;
		}

		public static bool IsFlat(Vector3 worldPos)
		{
			// Floor picks the cell the point lies in, while CanPlaceOnTile and GetHeightAt round
			// to the nearest index. For example, x = 7 gives cell 1 here but 2 there.
			int mapX = Mathf.FloorToInt(worldPos.x / MapGenerator.HEIGHT_SCALE);
			int mapZ = Mathf.FloorToInt(worldPos.z / MapGenerator.HEIGHT_SCALE);

			if (mapX < 0 || mapZ < 0 || mapX >= MapGenerator.TILE_SIZE * MapGenerator.CHUNKS_PER_ROW
				|| mapZ >= MapGenerator.TILE_SIZE * MapGenerator.CHUNKS_PER_ROW)
			{
				return false;
			}

			return flatnessMap[mapX, mapZ];
		}

		public static bool CanPlaceOnTile(Vector3 worldPos)
		{
			int mapX = Mathf.RoundToInt(worldPos.x / MapGenerator.HEIGHT_SCALE);
			int mapZ = Mathf.RoundToInt(worldPos.z / MapGenerator.HEIGHT_SCALE);

			return buildGrid.CanPlace(mapX, mapZ, 1, 1);
		}

		/// <summary>
		/// Uses the same corner arithmetic as CanBuildAt, so the build check, placement and removal
		/// agree on one cell. Integer division by 4 truncates toward zero.
		/// </summary>
		public static Vector2 GetBuildingMapXZ(Building b)
		{
			Vector3 pos = b.transform.position;
			int width = b.Size.Width;
			int length = b.Size.Length;

			int posX = Mathf.RoundToInt(pos.x - (width / 2f * MapGenerator.HEIGHT_SCALE));
			int posZ = Mathf.RoundToInt(pos.z - (length / 2f * MapGenerator.HEIGHT_SCALE));
			int mapX = posX / (int)MapGenerator.HEIGHT_SCALE;
			int mapZ = posZ / (int)MapGenerator.HEIGHT_SCALE;

			return new Vector2(mapX, mapZ);
		}

		public static float GetHeightAt(float worldX, float worldZ)
		{
			// Rounds to the nearest corner index. An out-of-range read logs a warning and returns
			// 0, which is at or below SEA_LEVEL.
			int x = Mathf.RoundToInt(worldX / MapGenerator.HEIGHT_SCALE);
			int z = Mathf.RoundToInt(worldZ / MapGenerator.HEIGHT_SCALE);

			if (x < 0 || z < 0 || x >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE || z >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE)
			{
				Debug.LogWarning("Tried to get index outside of map bounds: " + x + "," + z);
				return 0;
			}

			return heightMap[x, z];
		}

		public static float GetHeightAt(int mapX, int mapZ)
		{
			if (mapX < 0 || mapX >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE || mapZ < 0 || mapZ >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE)
			{
				Debug.LogWarning("Tried to get height at map coordinate " + mapX + "," + mapZ);
				return 0;
			}

			return heightMap[mapX, mapZ];
		}

		/// <summary>
		/// Checks the (2 * radius + 1) square around the cell, so radius 1 at (10, 10) covers x and
		/// z from 9 to 11. With isSea, every cell must be at or below SEA_LEVEL and the variance is
		/// ignored. Otherwise every height must lie within maxHeightVariance of the centre, so the
		/// default of 0 demands one exact height.
		/// </summary>
		public static bool IsAreaFlatEnough(int mapX, int mapZ, int radius, float maxHeightVariance = 0f, bool isSea = false)
		{
			int fromX = mapX - radius;
			int toX = mapX + radius;
			int fromZ = mapZ - radius;
			int toZ = mapZ + radius;

			// The whole square must fit inside indices 0 to 95. A square that crosses the edge is
			// rejected rather than clipped.
			if (fromX < 0 || fromZ < 0 || toX >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE || toZ >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE)
			{
				return false;
			}

			float startHeight = GetHeightAt(mapX, mapZ);
			float maxHeight = startHeight + maxHeightVariance;
			float minHeight = startHeight - maxHeightVariance;

			if (isSea && startHeight > MapGenerator.SEA_LEVEL)
			{
				return false;
			}

			for (int x = fromX; x <= toX; x++)
			{
				for (int z = fromZ; z <= toZ; z++)
				{
					float height = GetHeightAt(x, z);

					if (isSea && height > MapGenerator.SEA_LEVEL)
					{
						return false;
					}

					if (!isSea && (height < minHeight || height > maxHeight))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Scans one map edge for runs of sea long enough for a ship and returns one world XZ point
		/// per run, at the run's middle and 1.5 units from the edge line.
		/// </summary>
		public static List<Vector2> GetSpawnStartPositions(MapSide side)
		{
			List<Vector2> positions = new List<Vector2>();

			if (side == MapSide.Left || side == MapSide.Right)
			{
				int z = 0;
				// Left scans corner column 0 and checks columns 0 to 3 inward; Right scans column
				// 96 and checks columns 92 to 95.
				int x = side == MapSide.Left ? 0 : heightMap.GetLength(0) - 1;
				float xAwayFromMap = side == MapSide.Left ? 1.5f : -1.5f;
				int xSpawnPadding = side == MapSide.Left ? 0 : heightMap.GetLength(0) - 1 - MIN_SPAWN_PADDING;

				while (z < heightMap.GetLength(1))
				{
					// Progress while the end is sea and there will be enough padding
					int padZ = z;
					// padZ advances only while the edge corner and every checked inward corner of
					// that row are sea, so padZ - z is the run length.
					while (padZ < heightMap.GetLength(1) && heightMap[x, padZ] <= MapGenerator.SEA_LEVEL)
					{
						// Make sure we can pad spawn by length needed
						bool padLand = true;

						for (int i = xSpawnPadding; i < xSpawnPadding + MIN_SPAWN_PADDING; i++)
						{
							if (heightMap[i, padZ] > MapGenerator.SEA_LEVEL)
							{
								padLand = false;
								break;
							}
						}

						if (!padLand)
						{
							break;
						}

						padZ++;
					}

					// If it's the minimum ship size or larger, then add it to the list of positions
					if ((padZ - z) >= MIN_SPAWN_PADDING)
					{
						// Example: a run from z = 10 that stops at padZ = 16 has length 6 and
						// yields a point at z = (16 + 10) / 2 * 4 = 52.
						positions.Add(new Vector2(x * MapGenerator.HEIGHT_SCALE + xAwayFromMap, (padZ + z) / 2f * MapGenerator.HEIGHT_SCALE));
					}

					// Move start pos to end as we've selected it, or it's deemed to be too small to fit a ship
					z = padZ + 1;
				}
			}
			else if (side == MapSide.Front || side == MapSide.Back)
			{
				int x = 0;
				// Front and Back repeat the same scan along x, on rows 0 and 96.
				int z = side == MapSide.Front ? 0 : heightMap.GetLength(1) - 1;
				float zAwayFromMap = side == MapSide.Front ? 1.5f : -1.5f;
				int zSpawnPadding = side == MapSide.Front ? 0 : heightMap.GetLength(1) - 1 - MIN_SPAWN_PADDING;

				while (x < heightMap.GetLength(0))
				{
					// Progress while the end is sea and there will be enough padding
					int padX = x;
					while (padX < heightMap.GetLength(0) && heightMap[padX, z] <= MapGenerator.SEA_LEVEL)
					{
						// Make sure we can pad spawn by length needed
						bool padLand = true;
						for (int i = zSpawnPadding; i < zSpawnPadding + MIN_SPAWN_PADDING; i++)
						{
							if (heightMap[padX, i] > MapGenerator.SEA_LEVEL)
							{
								padLand = false;
								break;
							}
						}

						if (!padLand)
						{
							break;
						}

						padX++;
					}

					// If it's the minimum ship size or larger, then add it to the list of positions
					if ((padX - x) >= MIN_SPAWN_PADDING)
					{
						positions.Add(new Vector2((padX + x) / 2f * MapGenerator.HEIGHT_SCALE, z * MapGenerator.HEIGHT_SCALE + zAwayFromMap));
					}

					// Move start pos to end as we've selected it, or it's deemed to be too small to fit a ship
					x = padX + 1;
				}
			}

			return positions;
		}

		/// <summary>
		/// Walks from the sea cell under a world point in both directions along the axis until it
		/// reaches land or the map edge, and returns the first and last sea cell indices. It
		/// returns null for land or for a point off the map.
		/// </summary>
		public static MapSpan GetSeaSpan(float worldX, float worldZ, MapSpan.Axis axis)
		{
			// Not a sea point
			if (GetHeightAt(worldX, worldZ) > MapGenerator.SEA_LEVEL)
			{
				return null;
			}

			// GetHeightAt returns 0 for a point off the map, which passes the sea test above, so
			// this bounds check is what rejects such a point.
			int mapX = Mathf.RoundToInt(worldX / MapGenerator.HEIGHT_SCALE);
			int mapZ = Mathf.RoundToInt(worldZ / MapGenerator.HEIGHT_SCALE);

			if (mapX < 0 || mapZ < 0 || mapX >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE || mapZ >= MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE)
			{
				return null;
			}

			MapSpan span = new MapSpan();

			// Find where the end of this sea is on the given axis
			do
			{
				// The do-while steps before it tests, so the already checked starting cell is not
				// read again. The walk stops on the first land cell or at index 96.
				if (axis == MapSpan.Axis.X)
				{
					mapX++;
				}
				else
				{
					mapZ++;
				}
			}
			while (mapX < MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE && mapZ < MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE && heightMap[mapX, mapZ] <= MapGenerator.SEA_LEVEL);

			if (axis == MapSpan.Axis.X)
			{
				// Steps back one from where the walk stopped. For example, starting at cell 20 on
				// X with land at 25, the walk stops at 25 and EndPos.x is 24.
				span.EndPos = new Vector2(mapX - 1, mapZ);
			}
			else
			{
				span.EndPos = new Vector2(mapX, mapZ - 1);
			}

			// Find where the start of this sea is on the given axis
			mapX = Mathf.RoundToInt(worldX / MapGenerator.HEIGHT_SCALE);
			mapZ = Mathf.RoundToInt(worldZ / MapGenerator.HEIGHT_SCALE);
			do
			{
				if (axis == MapSpan.Axis.X)
				{
					mapX--;
				}
				else
				{
					mapZ--;
				}
			}
			while (mapX >= 0 && mapZ >= 0 && heightMap[mapX, mapZ] <= MapGenerator.SEA_LEVEL);

			if (axis == MapSpan.Axis.X)
			{
				// Likewise, with land at 16 the backward walk stops at 16 and StartPos.x is 17; at
				// the map edge it stops at -1 and gives 0.
				span.StartPos = new Vector2(mapX + 1, mapZ);
			}
			else
			{
				span.StartPos = new Vector2(mapX, mapZ + 1);
			}

			return span;
		}
	}
}
