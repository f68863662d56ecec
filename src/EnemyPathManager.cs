/*
 * Builds the single ground route that every enemy follows and keeps it current. When
 * MapGeneratedEvent arrives, each spawn start position from the four map sides becomes a node,
 * NavMesh paths are computed between node pairs, and the longest complete one is kept in the
 * static SelectedGroundPath. Its last corner fixes the ground and air exits, and the air start is
 * the map-edge midpoint farthest from that exit. A timer set up in Awake calls UpdatePath, which
 * plans again between the same end points and swaps the path in only when its corners change,
 * passing it to enemies through EnemySpawnManager. Update turns the null or non-null state of the
 * path into GameReadyStateChangedEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Meldelin;
using System;

namespace IslandDefence
{
    public class EnemyPathManager : LANBEVIAGameObject
    {
        private const float SPAWN_ORB_HUM_VOLUME = 0.5f;
        private const float PATH_RECALCULATION_TIMEOUT = 0.1f;

        /// <summary>
        /// Last value of CanStartGame seen by Update, so the ready event is sent only on a change,
        /// starting from false.
        /// </summary>
        protected static bool couldStartGameLastFrame = false;
        public static bool CanStartGame
        {
            get
            {
                return SelectedGroundPath != null;
            }
        }

        /// <summary>
        /// Shared and static: EnemySpawnManager reads it to place and steer enemies. It is null
        /// until a complete path is found and is reset to null at the start of each generation.
        /// </summary>
        public static NavMeshPath SelectedGroundPath { get; protected set; }

        public static Vector3 AirSpawnStart { get; protected set; }
        public static Vector3 GroundExitPoint { get; protected set; }
        public static Vector3 AirExitPoint { get; protected set; }

        /// <summary>
        /// Nodes built by GenerateBestPaths; only non-null while that method runs.
        /// </summary>
        public static List<EnemyPath> paths { get; protected set; }

        protected static List<Vector2> spawnsLeft;
        protected static List<Vector2> spawnsRight;
        protected static List<Vector2> spawnsFront;
        protected static List<Vector2> spawnsBack;

        protected static GameObject pathSelectorPrefab;
        protected static GameObject pathLinePrefab;

        protected static GameObject pathSelectorParent;

        /// <summary>
        /// Set when a recalculation came back incomplete; while set, UpdatePath skips the corner
        /// comparison and adopts the next complete path it gets.
        /// </summary>
        private static bool failedPathing;

        protected void Awake()
        {
            pathSelectorPrefab = Resources.Load<GameObject>("Prefabs/Path Selector");
            pathLinePrefab = Resources.Load<GameObject>("Effects/Path Line");

            EventSystem.Subscribe<MapGeneratedEvent>(OnMapGenerated, this);
            // Schedules UpdatePath(false) through Timer with the 0.1 s PATH_RECALCULATION_TIMEOUT,
            // so the ground path is checked again as the NavMesh changes.
            Timer.CreateTimer(gameObject, PATH_RECALCULATION_TIMEOUT, () => UpdatePath(false), null, true, false, true, false, true);
            NavMesh.pathfindingIterationsPerFrame = 250; // How many iterations NavMesh pathfinding gets per frame
        }

        protected void Update()
        {
            // A mismatch can only mean the state flipped, so negating the stored flag brings it in
            // line and the event carries the new value.
            if (couldStartGameLastFrame != CanStartGame)
            {
                couldStartGameLastFrame = !couldStartGameLastFrame;
                EventSystem.Publish(new GameReadyStateChangedEvent(couldStartGameLastFrame));
            }
        }

        protected void OnMapGenerated(MapGeneratedEvent e)
        {
            // Order matters: the hums must exist before they are moved, and the move reads the
            // exit points that GenerateBestPaths sets.
            GenerateBestPaths();
            CreateSpawnOrbHums();
            UpdateSpawnHumPositions();
        }

        protected void GenerateBestPaths()
        {
            // Cleared first so that CanStartGame is false and UpdatePath does nothing if no
            // complete path is found below.
            SelectedGroundPath = null;

            // Smoosh all spawns together
            List<Vector2> collectiveSpawns = MapController.GetSpawnStartPositions(MapController.MapSide.Left);
            collectiveSpawns.AddRange(MapController.GetSpawnStartPositions(MapController.MapSide.Right));
            collectiveSpawns.AddRange(MapController.GetSpawnStartPositions(MapController.MapSide.Front));
            collectiveSpawns.AddRange(MapController.GetSpawnStartPositions(MapController.MapSide.Back));

            // Create EnemyPaths around each spawn location
            paths = new List<EnemyPath>();
            // Spawns are 2D map positions; x and y become world x and z, all at sea level.
            foreach (var spawn in collectiveSpawns)
            {
                EnemyPath newPath = new EnemyPath();
                newPath.StartLocation = new Vector3(spawn.x, MapGenerator.SEA_LEVEL, spawn.y);
                newPath.Connections = new List<PathConnection>();
                paths.Add(newPath);
            }

            // Create connections between each path
            NavMeshPath longestPath = null;
            float longestPathDistance = 0f;
            foreach (var path1 in paths)
            {
                foreach (var path2 in paths)
                {
                    // Skip self paths, and paths that the path is already connected to
                    if (path1 == path2 || path2.IsConnectedTo(path1))
                    {
                        continue;
                    }

                    PathConnection newConnection = new PathConnection();
                    newConnection.To = path2;
                    NavMeshPath newPath = new NavMeshPath();
                    // Area mask 255 allows NavMesh areas 0 to 7. Partial or invalid results are
                    // dropped, so only routes that actually reach the other spawn count.
                    if (NavMesh.CalculatePath(path1.StartLocation, path2.StartLocation, 255, newPath) && newPath.status == NavMeshPathStatus.PathComplete)
                    {
                        newConnection.Path = newPath;
                        path1.Connections.Add(newConnection);
                    }

                    // Select the longest path
                    if (newConnection.Path != null)
                    {
                        // Longest is measured by walked length over the corners, not straight-line
                        // distance, so a winding route between close spawns can beat a direct one
                        // between far spawns.
                        float dist = CalculatePathLength(newConnection.Path);
                        if (dist > longestPathDistance)
                        {
                            longestPath = newConnection.Path;
                            longestPathDistance = dist;
                        }
                    }
                }
            }

            // select ground path
            if (longestPath != null)
            {
                SelectedGroundPath = longestPath;

                // Set spawns of human orbs
                float mapSize = 384f;
                float halfMapSize = mapSize / 2f;
                float orbYPos = MapGenerator.SEA_LEVEL;
                Vector3[] edgeSpawnPoints = new Vector3[]
                {
                    new Vector3(halfMapSize, orbYPos, 0f),
                    new Vector3(halfMapSize, orbYPos, mapSize),
                    new Vector3(0f, orbYPos, halfMapSize),
                    new Vector3(mapSize, orbYPos, halfMapSize),
                };

                Vector3 bestSpawnSpot = edgeSpawnPoints[0];
                // Starts at zero so the first point at any distance replaces the default; the
                // default only stands if every point sits on the exit.
                float bestSpawnSpotDistance = 0f;
                GroundExitPoint = SelectedGroundPath.corners[SelectedGroundPath.corners.Length - 1];

                // Picks the midpoint farthest from the ground exit. For an exit at x 300, z 200,
                // the distances are about 227, 213, 300 and 84, so (0, 192) wins.
                foreach (var point in edgeSpawnPoints)
                {
                    float distance = Vector3.Distance(point, GroundExitPoint);

                    if (distance > bestSpawnSpotDistance)
                    {
                        bestSpawnSpot = point;
                        bestSpawnSpotDistance = distance;
                    }
                }

                // The air points are the ground points lifted by Enemy.FLYING_UNIT_GROUND_OFFSET,
                // and the air exit sits directly above the ground exit.
                AirSpawnStart = bestSpawnSpot + Vector3.up * Enemy.FLYING_UNIT_GROUND_OFFSET;
                AirExitPoint = GroundExitPoint + Vector3.up * Enemy.FLYING_UNIT_GROUND_OFFSET;
            }

            // Published even when no path was found, so listeners must check SelectedGroundPath
            // for null.
            EventSystem.Publish(new NavPathUpdatedEvent());

            paths = null;
        }

        /// <summary>
        /// Sums the straight segments between consecutive corners; a path with zero or one corner
        /// has length 0. Corners (0,0,0), (3,0,4) and (3,0,10) give 5 + 6 = 11.
        /// </summary>
        protected static float CalculatePathLength(NavMeshPath path)
        {
            float lengthSoFar = 0f;

            Vector3[] cachedCorners = new Vector3[path.corners.Length];
            path.GetCornersNonAlloc(cachedCorners);

            for (int i = 0; i < cachedCorners.Length - 1; i++)
            {
                lengthSoFar += Vector3.Distance(cachedCorners[i], cachedCorners[i + 1]);
            }

            return lengthSoFar;
        }

        public static void UpdatePath(bool forcedByPathBlocker = false)
        {
            // There is nothing to plan again before a ground path has been chosen, and this check
            // also keeps RecalculatePath from reading a null path.
            if (SelectedGroundPath != null)
            {
                NavMeshPath newPath = RecalculatePath();

                // Check if path should update (if any waypoint positions changed or the amount of waypoints changed).
                bool shouldUpdatePath = false;
                Vector3[] oldCorners = SelectedGroundPath.corners;
                Vector3[] newCorners = newPath.corners;

                // Player placed a tower that blocked off a valid path
                if (newPath.status != NavMeshPathStatus.PathComplete)
                {
                    // The current path stays selected while the route is broken; failedPathing
                    // makes the next complete result replace it.
                    EventSystem.Publish(new RemoveLastPathBlockerEvent());
                    failedPathing = true;
                }

                if (!failedPathing)
                {
                    // A different corner count, or any corner that moved more than 1 unit, counts
                    // as a changed route; smaller shifts keep the old path.
                    if (newCorners.Length != oldCorners.Length)
                    {
                        shouldUpdatePath = true;
                    }
                    else
                    {
                        for (int i = 0; i < newCorners.Length; i++)
                        {
                            if (Vector3.Distance(newCorners[i], oldCorners[i]) > 1f)
                            {
                                shouldUpdatePath = true;
                                break;
                            }
                        }
                    }
                }

                // && binds tighter than ||, so this reads shouldUpdatePath || ((failedPathing ||
                // forcedByPathBlocker) && complete). A changed route is taken directly, while
                // recovery after a failure or a forced call needs a complete path, even if its
                // corners match.
                if (shouldUpdatePath || (failedPathing || forcedByPathBlocker) && newPath.status == NavMeshPathStatus.PathComplete)
                {
                    SelectedGroundPath = newPath;
                    // Enemies already on the map are switched to the new path before listeners
                    // hear of it.
                    EnemySpawnManager.UpdateEnemyPaths();
                    EventSystem.Publish(new NavPathUpdatedEvent());

                    failedPathing = false;
                }
            }
        }

        public static NavMeshPath GetGroundPath()
        {
            return SelectedGroundPath;
        }

        /// <summary>
        /// Precondition: SelectedGroundPath is non-null and has at least one corner. It plans again
        /// between the current first and last corners, so the end points never move. The result may
        /// be partial or invalid, and the caller checks its status.
        /// </summary>
        public static NavMeshPath RecalculatePath()
        {
            NavMeshPath existingPath = SelectedGroundPath;
            NavMeshPath newPath = new NavMeshPath();
            Vector3[] corners = existingPath.corners;

            NavMesh.CalculatePath(corners[0], corners[corners.Length - 1], 255, newPath);

            return newPath;
        }

        protected static AudioSource[] spawnOrbHums;
        /// <summary>
        /// The four sources become children of this object and start playing at once; their index
        /// order is what UpdateSpawnHumPositions relies on.
        /// </summary>
        protected void CreateSpawnOrbHums()
        {
            // Only need to create if its the first time we've loaded into the menu
            // We consistently use the same spawn orbs throughout the game, therefore we don't need to create new ones
            if (spawnOrbHums != null)
            {
                return;
            }

            spawnOrbHums = new AudioSource[4];
            for (int i = 0; i < spawnOrbHums.Length; i++)
            {
                spawnOrbHums[i] = SoundEffectManager.CreateLoopAudioSource(SoundEffectName.SpawnOrbHum);
                spawnOrbHums[i].Play();
                spawnOrbHums[i].transform.SetParent(this.transform);
            }
        }

        /// <summary>
        /// Hums are placed by index: 0 at the air start, 1 at the air exit, 2 at the ground exit
        /// and 3 at the first corner of the ground path.
        /// </summary>
        protected void UpdateSpawnHumPositions()
        {
            // GenerateBestPaths leaves SelectedGroundPath null when no complete path is found; the
            // hums then stay where they were.
            if (spawnOrbHums != null && spawnOrbHums.Length > 0 && spawnOrbHums[0] != null && SelectedGroundPath != null)
            {
                spawnOrbHums[0].transform.position = AirSpawnStart;
                spawnOrbHums[1].transform.position = AirExitPoint;
                spawnOrbHums[2].transform.position = GroundExitPoint;
                spawnOrbHums[3].transform.position = SelectedGroundPath.corners[0];
            }
        }

        /// <summary>
        /// A spawn node in GenerateBestPaths: its start position and the complete NavMesh paths
        /// found from it to other nodes.
        /// </summary>
        public class EnemyPath
        {
            public Vector3 StartLocation;
            public List<PathConnection> Connections;

            public bool IsConnectedTo(EnemyPath other)
            {
                // Linear search for a connection whose target is other; a node with no list yet
                // counts as unconnected.
                return Connections != null && Connections.Find(c => c.To == other) != null;
            }
        }

        /// <summary>
        /// A directed edge between nodes; GenerateBestPaths stores one on a node only when Path is
        /// complete.
        /// </summary>
        public class PathConnection
        {
            public EnemyPath To;
            public NavMeshPath Path;
        }
    }
}
