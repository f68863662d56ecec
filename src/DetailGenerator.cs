/*
 * Scatters map decoration and resources after each MapGeneratedEvent: whale groups in low, flat
 * water, trees on flat ground between heights 20 and 25, oil on flat sea tiles and ore on flat
 * land outside a band of heights, all under one shared "Map Detail" parent whose children are
 * destroyed before each regeneration. Bird groups are spawned once, guarded by a static flag, and
 * left unparented. Whales, oil and ore share one selection scheme: collect candidate tiles on a
 * 3-tile grid, then make up to 50 random draws, keeping a draw only if it is far enough from every
 * earlier pick. Trees are indexed by tile so a ground building hides those under its footprint,
 * and ClearEverythingEvent shows them again; the static Oil and Ore lists back the position
 * queries.
 */
using Meldelin;
using System.Collections.Generic;
using UnityEngine;

namespace IslandDefence
{

  public class DetailGenerator : CBGGameObject
  {
    private const int WHALES_TO_GENERATE = 4;
    private const int FISH_TO_GENERATE = 0;
    private const float MAX_WHALE_SPAWN_HEIGHT = 5f;
    private const int MAX_SPAWN_ITERATIONS = 50;
    private const float WHALE_SPAWN_HEIGHT = 10.75f;
    private const int WHALE_TILE_PADDING = 7;
    private const float MIN_WHALE_SEPARATION_DISTANCE = 28f;

    private static GameObject whalePrefab;
    private static GameObject fishPrefab;

    public const int BIRD_GROUP_COUNT = 4;
    protected static bool generatedBirds = false;

    private const int OIL_TO_GENERATE = 5;
    private const int OIL_PADDING = 3;
    private const float MIN_OIL_SEPARATION_DISTANCE = 12f;

    private const int ORE_TO_GENERATE = 8;
    private const int ORE_PADDING = 1;
    private const int LOW_ORE_SPAWN_LIMIT  = 19;
    private const int HIGH_ORE_SPAWN_LIMIT = 26;
    private const float MIN_ORE_SEPARATION_DISTANCE = 4f;

    public static List<GameObject> Oil { get; protected set; }
    public static List<GameObject> Ore { get; protected set; }

    private static GameObject oilPrefab;
    private static GameObject orePrefab;

    private static GameObject treePrefab;
    private const float TREE_GENERATION_CHANCE = .4f;
    private const int TREE_SPACING = 1;
    private const int TREE_MIN_SPAWN_HEIGHT = 20;
    private const int TREE_MAX_SPAWN_HEIGHT = 25;
    private const float TREE_SCALE_VARIANCE = .2f;
    private const float TREE_ROTATION_VARIANCE = 22.5f;

    /// <summary>
    /// Tree objects keyed by tile; GridReference's value equality lets a freshly built key find an
    /// entry.
    /// </summary>
    private static System.Collections.Generic.Dictionary<GridReference, GameObject> trees;

    /// <summary>
    /// Static so every DetailGenerator shares one parent; CreateDetailParent builds a new one when
    /// Unity reports this as null, including after destruction.
    /// </summary>
    private static GameObject detailParent = null;

    private void Awake()
    {
      whalePrefab = Resources.Load("Prefabs/Flora Fauna/Whale Group") as GameObject;
      fishPrefab  = Resources.Load("Prefabs/Flora Fauna/Fish Group") as GameObject;
      oilPrefab   = Resources.Load("Prefabs/Flora Fauna/Oil") as GameObject;
      orePrefab   = Resources.Load("Prefabs/Flora Fauna/Ore") as GameObject;
      treePrefab  = Resources.Load("Prefabs/Flora Fauna/Tree") as GameObject;

      CreateDetailParent();

      EventSystem.Subscribe<MapGeneratedEvent>(OnMapGenerated, this);
      EventSystem.Subscribe<ClearEverythingEvent>(OnClearEverything, this);
      EventSystem.Subscribe<BuildingPlacedEvent>(ClearTreesOnBuildingPlacement, this);
    }

    private void CreateDetailParent()
    {
      if (detailParent == null)
      {
        detailParent = new GameObject("Map Detail");
        detailParent.AddComponent<CBGGameObject>();
        // Needs an object named World in the scene; the parent is placed at the world origin.
        detailParent.transform.SetParent(GameObject.Find("World").transform);

        detailParent.transform.position = Vector3.zero;
      }
    }

    private void OnMapGenerated(MapGeneratedEvent e)
    {
      // Runs first in case the shared parent was destroyed since Awake, and the old detail is
      // removed before any new detail is made.
      CreateDetailParent();
      RemoveExistingDetail();
      GenerateNewDetail();
      GenerateNewResources();
    }

    private void OnClearEverything(ClearEverythingEvent e)
    {
      RestoreTreeVisibility();
    }

    private void RemoveExistingDetail()
    {
      if (detailParent != null)
      {
        detailParent.GetComponent<CBGGameObject>().DestroyAllChildren();
      }
    }

    private void GenerateNewDetail()
    {
      CreateWhales();
      CreateTrees();
      CreateBirds();
    }

    private void CreateWhales()
    {
      // Candidates are every third tile from 0 to 93 on both axes, at height 5 or lower, that pass
      // IsAreaFlatEnough with padding 7 and 8.1f.
      List<Vector2> candidatePositions = new List<Vector2>();

      for (int x = 0; x < 96; x += 3)
      {
        for (int z = 0; z < 96; z += 3)
        {
          if(MapController.GetHeightAt(x, z) <= MAX_WHALE_SPAWN_HEIGHT && MapController.IsAreaFlatEnough(x, z, WHALE_TILE_PADDING, 8.1f))
          {
            candidatePositions.Add(new Vector2(x, z));
          }
        }
      }

      List<Vector2> chosenPositions = new List<Vector2>();

      // At most 50 draws: a rejected candidate stays in the list and can be drawn again, so a
      // crowded map can end with fewer than 4 whales and a warning.
      for (int i = 0; i < MAX_SPAWN_ITERATIONS; i++)
      {
        if (chosenPositions.Count >= WHALES_TO_GENERATE || candidatePositions.Count <= 0)
        {
          break;
        }

        int index = Random.Range(0, candidatePositions.Count);
        Vector2 candidatePos = candidatePositions[index];

        bool chosenPosIsValid = true;
        foreach (Vector2 pos in chosenPositions)
        {
          // Distances are in tiles, before scaling by UNIT_SIZE; picks must be more than 28 tiles
          // apart, so exactly 28 is rejected.
          if (Vector2.Distance(pos, candidatePos) <= MIN_WHALE_SEPARATION_DISTANCE)
          {
            chosenPosIsValid = false;
            break;
          }
        }

        if (chosenPosIsValid)
        {
          chosenPositions.Add(candidatePos);
          candidatePositions.RemoveAt(index);
        }
      }

      if (chosenPositions.Count < WHALES_TO_GENERATE)
      {
        Debug.LogWarning("Could not generate enough whales");
      }

      int generatedWhales = 0;
      foreach (Vector2 whalePos in chosenPositions)
      {
        GameObject prefab = null;

        if (generatedWhales < WHALES_TO_GENERATE)
        {
          prefab = whalePrefab;
          generatedWhales++;
        }
        else
        {
          prefab = fishPrefab;
        }

        // Tile coordinates become world coordinates through UNIT_SIZE; each whale sits at height
        // 10.75 with a random yaw.
        Instantiate(prefab,
                    new Vector3(whalePos.x * Constants.UNIT_SIZE, WHALE_SPAWN_HEIGHT, whalePos.y * Constants.UNIT_SIZE), 
                    Quaternion.Euler(0f, Random.Range(0f, 360f), 0f),
                    detailParent.transform);
      }
    }

    private void CreateBirds()
    {
      if (generatedBirds)
      {
        return;
      }

      // Birds are not parented to detailParent, so RemoveExistingDetail leaves them flying across
      // map regenerations.
      GameObject birdPrefab = (GameObject)Resources.Load("Prefabs/Flora Fauna/Bird Group");

      for (int i = 0; i < BIRD_GROUP_COUNT; i++)
      {
        Instantiate(birdPrefab);
      }

      generatedBirds = true;
    }

    private void GenerateNewResources()
    {
      GenerateOil();
      GenerateOre();
    }

    private void GenerateOil()
    {
      List<Vector2> positions = new List<Vector2>();

      for (int x = 0; x < 96; x += 3)
      {
        for (int z = 0; z < 96; z += 3)
        {
          // Oil needs a tile at or below sea level that passes IsAreaFlatEnough with padding 3, 0f
          // and true.
          if (MapController.GetHeightAt(x, z) <= MapGenerator.SEA_LEVEL &&
              MapController.IsAreaFlatEnough(x, z, OIL_PADDING, 0f, true))
          {
            positions.Add(new Vector2(x, z));
          }
        }
      }

      int iterations = 0;
      List<Vector2> chosenPositions = new List<Vector2>();
      for (; iterations < MAX_SPAWN_ITERATIONS; iterations++)
      {
        if (chosenPositions.Count >= OIL_TO_GENERATE || positions.Count <= 0)
        {
          break;
        }

        int index = Random.Range(0, positions.Count);
        Vector2 candidatePos = positions[index];

        bool chosenPosIsValid = true;
        foreach (Vector2 pos in chosenPositions)
        {
          // A Vector2 converts to a Vector3 with z = 0, so this is the plain tile distance; oil
          // picks must be more than 12 tiles apart.
          if (Vector3.Distance(pos, candidatePos) <= MIN_OIL_SEPARATION_DISTANCE)
          {
            chosenPosIsValid = false;
            break;
          }
        }

        if (chosenPosIsValid)
        {
          chosenPositions.Add(candidatePos);
          positions.RemoveAt(index);
        }
      }

      // Replaced on each generation; the previous instances were children of detailParent and went
      // with RemoveExistingDetail.
      Oil = new List<GameObject>();
      foreach (Vector2 pos in chosenPositions)
      {
        // Placed at sea level rather than at terrain height.
        GameObject oilInstance = Instantiate(oilPrefab,
                                             new Vector3(pos.x * Constants.UNIT_SIZE, MapGenerator.SEA_LEVEL, pos.y * Constants.UNIT_SIZE),
                                             Quaternion.identity,
                                             detailParent.transform);

        Oil.Add(oilInstance);
      }
    }

    private void GenerateOre()
    {
      List<Vector2> positions = new List<Vector2>();

      for (int x = 0; x < 96; x += 3)
      {
        for (int z = 0; z < 96; z += 3)
        {
          float height = MapController.GetHeightAt(x, z);
          // Skips sea tiles and heights strictly between 19 and 26, so heights 19 and 26 qualify
          // but 20 does not.
          if (height <= MapGenerator.SEA_LEVEL || (height > LOW_ORE_SPAWN_LIMIT && height < HIGH_ORE_SPAWN_LIMIT))
          {
            continue;
          }

          if (MapController.IsAreaFlatEnough(x, z, ORE_PADDING))
          {
            positions.Add(new Vector2(x, z));
          }
        }
      }

      List<Vector2> chosenPositions = new List<Vector2>();
      int iterations = 0;
      for (; iterations < MAX_SPAWN_ITERATIONS; iterations++)
      {
        if (chosenPositions.Count >= ORE_TO_GENERATE || positions.Count <= 0)
        {
          break;
        }

        int index = Random.Range(0, positions.Count);
        Vector2 candidatePos = positions[index];

        bool chosenPosIsValid = true;
        foreach (Vector2 pos in chosenPositions)
        {
          // Ore picks must be more than 4 tiles apart.
          if (Vector3.Distance(pos, candidatePos) <= MIN_ORE_SEPARATION_DISTANCE)
          {
            chosenPosIsValid = false;
            break;
          }
        }

        if (chosenPosIsValid)
        {
          chosenPositions.Add(candidatePos);
          positions.RemoveAt(index);
        }
      }

      Ore = new List<GameObject>();
      foreach (Vector2 pos in chosenPositions)
      {
        float xPos = pos.x * Constants.UNIT_SIZE;
        float zPos = pos.y * Constants.UNIT_SIZE;

        // Turned by a random multiple of 90 degrees and set on the terrain height at its world
        // position.
        GameObject oreInstance = Instantiate(orePrefab,
                                             new Vector3(xPos, MapController.GetHeightAt(xPos, zPos), zPos),
                                             Quaternion.Euler(0f, Random.Range(0, 4) * 90f, 0f),
                                             detailParent.transform);

        Ore.Add(oreInstance);
      }
    }

    // Used when a slope is moved over but the user can still construct on top of it (oil/ore)
    public static bool HasResourcesAtPosition(Vector3 position, HarvestableResourceType resourceType, int tilePadding = 1)
    {
      // Oil selects the oil list; any other type uses ore.
      List<GameObject> resources = resourceType == HarvestableResourceType.Oil ? Oil : Ore;

      foreach (GameObject resource in resources)
      {
        // Matches a resource within UNIT_SIZE × tilePadding − 1 world units, returning on the
        // first match.
        if (Vector3.Distance(resource.transform.position, position) <= Constants.UNIT_SIZE * tilePadding - 1)
        {
          return true;
        }
      }

      return false;
    }

    // for when a building has been placed on top to get a direct reference to the resource
    public static GameObject GetResourcePlacedOn(Vector3 position, HarvestableResourceType resourceType)
    {
      List<GameObject> resources = resourceType == HarvestableResourceType.Oil ? Oil : Ore;

      foreach (GameObject resource in resources)
      {
        // Fixed radius of 3 world units; the first match in list order is returned, otherwise
        // null.
        if (Vector3.Distance(resource.transform.position, position) <= 3f)
        {
          return resource;
        }
      }

      return null;
    }

    private void CreateTrees()
    {
      if (trees == null)
      {
        trees = new Dictionary<GridReference, GameObject>();
      }

      // The old tree objects went with detailParent's children, so only the dictionary entries
      // need dropping.
      trees.Clear();

      // Half a tile in x and z, so each tree stands at the centre of its tile rather than on a
      // corner.
      Vector3 offset = Vector3.one * .5f * Constants.UNIT_SIZE;
      offset.y = 0;

      Vector3 position = Vector3.zero;

      // Covers tiles 1 to 95, so tile 0 on either axis never gets a tree.
      for (int x = 1; x < 96; x++)
      {
        for (int z = 1; z < 96; z++)
        {
          float height = MapController.GetHeightAt(x, z);

          position.Set(x * Constants.UNIT_SIZE, height, z * Constants.UNIT_SIZE);
          position += offset;

          // A tile with height 20 to 25 inclusive that IsFlat reports flat at its centre gets a
          // tree with probability 0.4.
          if (height >= TREE_MIN_SPAWN_HEIGHT && height <= TREE_MAX_SPAWN_HEIGHT && MapController.IsFlat(position) && Random.value <= TREE_GENERATION_CHANCE)
          {
            GameObject tree = Instantiate(treePrefab, detailParent.transform);
            tree.transform.position = position;
            // Up to 22.5 degrees of yaw either way and a uniform scale of 0.8–1.2 vary each tree.
            tree.transform.rotation = Quaternion.Euler(0, Random.Range(-TREE_ROTATION_VARIANCE, TREE_ROTATION_VARIANCE), 0);
            tree.transform.localScale = Vector3.one * Random.Range(0.8f, 1.2f);

            // The dictionary was cleared and each tile is visited once, so Add never meets a
            // duplicate key.
            trees.Add(new GridReference(x, z), tree);
          }
        }
      }
    }

    private void ClearTreesOnBuildingPlacement(BuildingPlacedEvent e)
    {
      // Only buildings that can be placed on the ground clear trees.
      if (!e.Target.CanPlaceOnGround)
      {
        return;
      }

      Vector2 origin = MapController.GetBuildingMapXZ(e.Target);
      int width = e.Target.Size.Width;
      int length = e.Target.Size.Length;

      // Rounding snaps the origin to a tile, e.g. 10.6 becomes 11, and the loops then cover width
      // × length tiles from there.
      origin.x = Mathf.RoundToInt(origin.x);
      origin.y = Mathf.RoundToInt(origin.y);

      // One key object is reused for every lookup; it is never stored in the dictionary, so
      // changing its fields does not disturb existing entries.
      GridReference gridRef = new GridReference();
      for (int x = (int)origin.x; x < origin.x + width; x++)
      {
        for (int z = (int)origin.y; z < origin.y + length; z++)
        {
          gridRef.X = x;
          gridRef.Z = z;

          if (trees.ContainsKey(gridRef) && trees[gridRef].activeSelf)
          {
            trees[gridRef].SetActive(false);
          }

        }
      }
    }

    private void RestoreTreeVisibility()
    {
      // Shows every tree that building placement hid.
      foreach (GameObject tree in trees.Values)
      {
        if (!tree.activeSelf)
        {
          tree.SetActive(true);
        }
      }
    }

    /// <summary>
    /// Tile key for the trees dictionary, equal when X and Z match.
    /// </summary>
    public class GridReference
    {
      public int X;
      public int Z;

      public GridReference() { }
      public GridReference(int x, int z)
      {
        X = x;
        Z = z;
      }

      public override bool Equals(object obj)
      {
        GridReference other = obj as GridReference;

        if (other == null)
        {
          return false;
        }

        return other.X == X && other.Z == Z;
      }

      public override int GetHashCode()
      {
        // Mixes X and Z so swapped coordinates differ: (2, 3) gives (13 × 7 + 2) × 7 + 3 = 654,
        // while (3, 2) gives 660.
        int hash = 13;
        hash = (hash * 7) + X.GetHashCode();
        hash = (hash * 7) + Z.GetHashCode();

        return hash;
      }
    }
  }

}
