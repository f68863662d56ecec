/*
 * Draws the enemy routes as two scrolling line renderers, with marker objects at each end. Awake
 * builds the lines and markers, hides the lines and subscribes to game start and nav path updates.
 * Each of those events rebuilds both paths from EnemyPathManager.SelectedGroundPath and then shows
 * them. The ground line follows the nav path corners. The air line runs straight from the air
 * spawn to the last corner, adding a point wherever the terrain height changes. Update scrolls
 * both line textures every frame so the arrows appear to move.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IslandDefence
{
    public class PathVisualiser : Meldelin.LANBEVIAGameObject
    {
        /// <summary>
        /// Static, so every instance shares these, and each Awake replaces the ones set by an
        /// earlier instance.
        /// </summary>
        protected static GameObject airSpawnMarkerPrefab;
        protected static GameObject groundSpawnMarkerPrefab;

        protected static GameObject airSpawnEntranceMarker;
        protected static GameObject airSpawnExitMarker;

        protected static GameObject groundSpawnEntranceMarker;
        protected static GameObject groundSpawnExitMarker;

        private LineRenderer GroundLine;
        private LineRenderer AirLine;

        /// <summary>
        /// Texture offset units per second; the offset is Time.time times this, so at 3 seconds it
        /// is -6.
        /// </summary>
        public const float PATH_ARROW_SCROLL_SPEED = -2f;

        public const float GROUND_PATH_Y_OFFSET = 0.35f;

        private Vector2 textureScrollOffset = Vector2.zero;

        private void Awake()
        {
            GroundLine = Instantiate(Resources.Load<GameObject>("Effects/Ground Path Renderer")).GetComponent<LineRenderer>();
            AirLine = Instantiate(Resources.Load<GameObject>("Effects/Air Path Renderer")).GetComponent<LineRenderer>();

            airSpawnMarkerPrefab = Resources.Load<GameObject>("Prefabs/Effects/Spawn Marker Air");
            groundSpawnMarkerPrefab = Resources.Load<GameObject>("Prefabs/Effects/Spawn Marker Ground");

            airSpawnEntranceMarker = Instantiate(airSpawnMarkerPrefab);
            airSpawnExitMarker = Instantiate(airSpawnMarkerPrefab);
            groundSpawnEntranceMarker = Instantiate(groundSpawnMarkerPrefab);
            groundSpawnExitMarker = Instantiate(groundSpawnMarkerPrefab);

            GameObject parentLines = new GameObject("Path Lines");

            GroundLine.transform.parent = parentLines.transform;
            AirLine.transform.parent = parentLines.transform;

            //Have to do this due to the line renderer shader.
            AirLine.transform.rotation = Quaternion.Euler(90, 0, 0);
            // Copies the air line's rotation so both lines share the orientation the shader needs.
            GroundLine.transform.rotation = AirLine.transform.rotation;

            // Lines stay hidden until a game start or path update event has filled them with
            // positions.
            HidePaths();

            Meldelin.EventSystem.Subscribe<StartGameEvent>(OnGameStarted, this);
            Meldelin.EventSystem.Subscribe<NavPathUpdatedEvent>(OnNavPathUpdated, this);
        }

        private void Update()
        {
            // Computed from absolute time rather than accumulated, so the scroll does not depend
            // on frame rate.
            textureScrollOffset.Set(Time.time * PATH_ARROW_SCROLL_SPEED, 0);

            Material material = AirLine.material;
            material.SetTextureOffset("_MainTex", textureScrollOffset);
            AirLine.material = material;

            material = GroundLine.material;
            material.SetTextureOffset("_MainTex", textureScrollOffset);
            GroundLine.material = material;
        }

        private void OnGameStarted(StartGameEvent e)
        {
            UpdateAirPath();
            UpdateGroundPath();

            ShowPaths();
        }

        private void OnNavPathUpdated(NavPathUpdatedEvent e)
        {
            UpdateGroundPath();
            UpdateAirPath();

            ShowPaths();
        }

        private void UpdateAirPath()
        {
            UnityEngine.AI.NavMeshPath navPath = EnemyPathManager.SelectedGroundPath;

            if (navPath == null)
                return;

            List<Vector3> pathPoints = new List<Vector3>();

            float distance = 0;

            Vector3 start = EnemyPathManager.AirSpawnStart;

            // Only the final corner is used, so the air route ignores every intermediate ground
            // corner.
            Vector3 direction = (navPath.corners[navPath.corners.Length - 1] - start).normalized;

            Vector3 cursor = start;

            float totalDistance = Vector3.Distance(start, navPath.corners[navPath.corners.Length - 1]);

            // Heights are clamped to sea level so water counts as flat and adds no points.
            float height = Mathf.Max(MapController.GetHeightAt(cursor.x, cursor.z), MapGenerator.SEA_LEVEL);

            pathPoints.Add(start);

            // Steps of 4 units until the walked distance reaches the total; for a total of 10 the
            // cursor stops at 4, 8 and 12, so the last sample can overshoot the end by up to 4
            // units.
            while (distance < totalDistance)
            {
                cursor += direction * 4f;

                float cursorHeight = Mathf.Max(MapController.GetHeightAt(cursor.x, cursor.z), MapGenerator.SEA_LEVEL);

                // A point is added only where the clamped height differs from the last recorded
                // one, raised by the flying offset; flat stretches become a single straight
                // segment.
                if (!Mathf.Approximately(cursorHeight, height))
                {
                    height = cursorHeight;

                    pathPoints.Add(new Vector3(cursor.x, cursorHeight + Enemy.FLYING_UNIT_GROUND_OFFSET, cursor.z));
                }

                distance += 4f;
            }

            // The end point is always 16 units above the last corner, whatever the sampled heights
            // were.
            pathPoints.Add(navPath.corners[navPath.corners.Length - 1] + Vector3.up * 16.0f);

            AirLine.positionCount = pathPoints.Count;
            AirLine.SetPositions(pathPoints.ToArray());

            //Update path markers
            airSpawnEntranceMarker.transform.position = start;
            // The exit marker sits on that raised end point, not on the ground corner itself.
            airSpawnExitMarker.transform.position = pathPoints[pathPoints.Count - 1]; 
        }

        private void UpdateGroundPath()
        {
            UnityEngine.AI.NavMeshPath navPath = EnemyPathManager.SelectedGroundPath;

            if (navPath == null)
                return;

            // The count is set before the loop so that every SetPosition index is in range.
            GroundLine.positionCount = navPath.corners.Length;

            for (int pointIndex = 0; pointIndex < navPath.corners.Length; pointIndex++)
            {
                Vector3 pathPoint = navPath.corners[pointIndex];

                // Lifted slightly so the line is not drawn inside the terrain surface.
                GroundLine.SetPosition(pointIndex, new Vector3(pathPoint.x, pathPoint.y + GROUND_PATH_Y_OFFSET, pathPoint.z));
            }

            //Update path markers
            groundSpawnEntranceMarker.transform.position = GroundLine.GetPosition(0);
            groundSpawnExitMarker.transform.position = GroundLine.GetPosition(GroundLine.positionCount - 1);
        }

        private void HidePaths()
        {
            GroundLine.enabled = false;
            AirLine.enabled = false;
        }

        private void ShowPaths()
        {
            GroundLine.enabled = true;
            AirLine.enabled = true;
        }
    }
}
