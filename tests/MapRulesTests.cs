/*
 * Scene tests on map code 112 for building bounds, sea spans, spawn placement and the chosen enemy
 * route. The world is 384 units across, with four world units to a map cell. The route test
 * recomputes every spawn-to-spawn NavMesh path and compares the longest complete one with the
 * route EnemyPathManager selected. A last test covers the leaderboard page when the Steam manager
 * is gone.
 */
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace IslandDefence.Tests
{
    public class MapRulesTests : SceneTest
    {
        [Fact]
        public void BuildingOffTheMapIsOutOfBounds()
        {
            BuildScene(112);
            // -8 lies left of 0 and 390 lies beyond 384, so both positions are refused.
            Assert.Equal("Out of bounds", MapController.CanBuildAt(new Vector3(-8f, 0f, 100f), 2, 2));
            Assert.Equal("Out of bounds", MapController.CanBuildAt(new Vector3(390f, 0f, 100f), 2, 2));
        }

        [Fact]
        public void ASeaSpanIsFreeUntilABuildingTakesOneOfItsCells()
        {
            BuildScene(112);
            // The route's start (65, 35) lies on the sea; the span is in map cells.
            MapController.MapSpan span = MapController.GetSeaSpan(65f, 35f, MapController.MapSpan.Axis.X);
            Assert.True(span.EndPos.x - span.StartPos.x >= 2f, span.ToString());
            Assert.True(MapController.CanBuildOnSpan(span, MapController.MapSpan.Axis.X));

            // Takes the middle cell of the span and turns it into a cell centre in world units by
            // multiplying by 4 and adding 2. For a span from 10 to 14 the cell is 12 and the world
            // x is 50.
            int cell = Mathf.RoundToInt((span.StartPos.x + span.EndPos.x) / 2f);
            var blocker = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Buildings/Path Blocker"),
                new Vector3(cell * 4f + 2f, 14f, span.StartPos.y * 4f + 2f), Quaternion.identity).GetComponent<Building>();
            // The span check is expected to see the blocker only after its placement event is
            // published.
            Meldelin.EventSystem.Publish(new BuildingPlacedEvent(blocker));
            Assert.False(MapController.CanBuildOnSpan(span, MapController.MapSpan.Axis.X));
        }

        [Fact]
        public void SpawnsSitOnSeaAtTheEdgesAndTheRouteIsTheLongestCompleteOne()
        {
            BuildScene(112);
            var spawns = new List<Vector2>();
            foreach (MapController.MapSide side in new[] { MapController.MapSide.Left, MapController.MapSide.Right,
                MapController.MapSide.Front, MapController.MapSide.Back })
            {
                foreach (Vector2 spawn in MapController.GetSpawnStartPositions(side))
                {
                    // Measures the distance from the spawn to its own side: x for Left, y for
                    // Front, and 384 minus the coordinate for Right and Back. Each distance must
                    // be 1.5.
                    float edge = side == MapController.MapSide.Left ? spawn.x : side == MapController.MapSide.Right ? 384f - spawn.x
                        : side == MapController.MapSide.Front ? spawn.y : 384f - spawn.y;
                    Assert.Equal(1.5f, edge, 3);
                    // The height is sampled at the position clamped into 0 to 380, and it must be
                    // at or below sea level.
                    Assert.True(MapController.GetHeightAt(Mathf.Clamp(spawn.x, 0f, 380f), Mathf.Clamp(spawn.y, 0f, 380f)) <= MapGenerator.SEA_LEVEL);
                    spawns.Add(spawn);
                }
            }
            Assert.True(spawns.Count >= 2);

            // Each pair is tried one way, and the other way only when the first is not complete.
            float longest = 0f;
            for (int i = 0; i < spawns.Count; i++)
            {
                for (int j = i + 1; j < spawns.Count; j++)
                {
                    float length = Complete(spawns[i], spawns[j]) ?? Complete(spawns[j], spawns[i]) ?? 0f;
                    longest = Mathf.Max(longest, length);
                }
            }
            // The selected ground route must match the longest complete length to two decimal
            // places.
            Assert.Equal(longest, Length(EnemyPathManager.SelectedGroundPath.corners), 2);
        }

        private static float? Complete(Vector2 from, Vector2 to)
        {
            var path = new NavMeshPath();
            // Area mask 255 allows the first eight NavMesh areas. A partial or failed path yields
            // null, so the caller can try the reverse direction.
            bool found = NavMesh.CalculatePath(new Vector3(from.x, 14f, from.y), new Vector3(to.x, 14f, to.y), 255, path);
            return found && path.status == NavMeshPathStatus.PathComplete ? Length(path.corners) : (float?)null;
        }

        private static float Length(Vector3[] corners)
        {
            float length = 0f;
            // Sums the straight segments between consecutive corners; fewer than two corners give
            // 0.
            for (int i = 0; i + 1 < corners.Length; i++)
            {
                length += Vector3.Distance(corners[i], corners[i + 1]);
            }
            return length;
        }

        [Fact]
        public void TheLeaderboardShowsAnErrorWhenSteamIsNotRunning()
        {
            BuildScene(112);
            Object.DestroyImmediate(GameObject.Find("SteamManager"));
            Assert.False(SteamManager.Initialized);

            Click("Canvas/Menu/Main Menu(Clone)/Leaderboard");

            var page = Object.FindObjectOfType<LeaderboardPageController>();
            Assert.True(page.ErrorMessage.activeSelf);
            Assert.Equal("-", page.PlayerRow.Rank.text);
            // Showing the error is expected to log exactly one Debug error.
            Assert.Equal(1, Debug.ErrorCount);
        }
    }
}
