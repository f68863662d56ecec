using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Meldelin;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace IslandDefence.Tests
{
    /// <summary>
    /// Disruptors and path blockers on map 112: disruptors switch towers off; path blockers re-route the sea
    /// route, and one that would close it is removed and refunded. Buildings go through the ConstructionManager
    /// as a click places them.
    /// </summary>
    public class BlockerAndDisruptorTests : SceneTest
    {
        private static void StartPlaying()
        {
            BuildScene(112);
            EventSystem.Publish(new ClearEverythingEvent());
            EventSystem.Publish(new StartGameEvent());
        }

        /// <summary>Points at (x, z) and clicks, the camera just short of it so no shore hides it; returns what was placed.</summary>
        private static Building Build(string name, float x, float z)
        {
            Building placed = null;
            var listener = new GameObject("Listener");
            EventSystem.Subscribe<BuildingPlacedEvent>(e => placed = e.Target, listener);
            EventSystem.Publish(new StartConstructionEvent(Resources.Load<GameObject>("Prefabs/Buildings/" + name).GetComponent<Building>()));
            Transform view = Camera.main.transform;
            Vector3 from = view.position;
            Quaternion turn = view.rotation;
            var at = new Vector3(x, Mathf.Max(MapController.GetHeightAt(x, z), 14f), z);
            UnityEngine.EventSystems.EventSystem.PointerOverUI = false;
            for (int frame = 0; frame < 2; frame++)
            {
                view.rotation = turn;
                view.position = at - view.forward * 2f;
                Input.mousePosition = Camera.main.WorldToScreenPoint(at);
                if (frame == 1)
                {
                    Input.Press("Select");
                }
                Frames(1);
            }
            view.position = from;
            view.rotation = turn;
            Object.DestroyImmediate(listener);
            return placed;
        }

        /// <summary>A level-0 disruptor at the given point, sent on to the ground exit.</summary>
        private static Enemy SpawnDisruptor(Vector3 at)
        {
            Enemy enemy = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Enemies/Disruptor"), at, Quaternion.identity).GetComponent<Enemy>();
            var path = new NavMeshPath();
            NavMesh.CalculatePath(at, EnemyPathManager.GroundExitPoint, 255, path);
            enemy.SetPath(path);
            enemy.SetLevel(0);
            return enemy;
        }

        /// <summary>A working tower's weapon is on and its 'Disabled' icon hidden; a disrupted one the reverse.</summary>
        private static void AssertWorking(Tower tower, bool working)
        {
            var icon = (GameObject)typeof(TowerIcons).GetField("disabledIcon", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(tower.GetComponent<TowerIcons>());
            Assert.Equal(working, tower.Weapon.Active);
            Assert.Equal(working, tower.Disrupted == 0);
            Assert.Equal(!working, icon.activeSelf);
        }

        /// <summary>Whether the route's line runs through the inside of the 4-unit cell centred at c.</summary>
        private static bool Crosses(NavMeshPath path, Vector3 c)
        {
            Vector3[] p = path.corners;
            for (int i = 0; i < p.Length - 1; i++)
            {
                for (float d = 0f; d <= Vector3.Distance(p[i], p[i + 1]); d += 0.25f)
                {
                    Vector3 q = Vector3.MoveTowards(p[i], p[i + 1], d);
                    if (Mathf.Abs(q.x - c.x) < 2f && Mathf.Abs(q.z - c.z) < 2f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>A map cell whose four corners are all at or below sea level.</summary>
        private static bool SeaCell(int x, int z)
        {
            int cells = MapGenerator.CHUNKS_PER_ROW * MapGenerator.TILE_SIZE;
            bool sea = x >= 0 && z >= 0 && x + 1 < cells && z + 1 < cells;
            for (int k = 0; k < 4 && sea; k++)
            {
                sea = MapController.GetHeightAt(x + k % 2, z + k / 2) <= MapGenerator.SEA_LEVEL;
            }
            return sea;
        }

        /// <summary>The cells of the run of sea through a point, along x or z, whichever is more across the given way.</summary>
        private static List<Vector3> Crossing(Vector3 point, Vector3 way)
        {
            int cx = Mathf.FloorToInt(point.x / 4f), cz = Mathf.FloorToInt(point.z / 4f);
            int dx = Mathf.Abs(way.x) < Mathf.Abs(way.z) ? 1 : 0, dz = 1 - dx, from = 0, to = 0;
            while (SeaCell(cx + dx * (from - 1), cz + dz * (from - 1))) from--;
            while (SeaCell(cx + dx * (to + 1), cz + dz * (to + 1))) to++;
            return Enumerable.Range(from, to - from + 1).Select(k => new Vector3((cx + dx * k) * 4f + 2f, 14f, (cz + dz * k) * 4f + 2f)).ToList();
        }

        [Fact]
        public void ADisruptorSwitchesOffATowerInItsRangeUntilItHasGone()
        {
            StartPlaying();
            var tower = (Tower)Build("Gun Tower", 216, 132);
            Frames(3);
            AssertWorking(tower, true);

            // The nearest open sea to the tower: a disruptor there switches it off, until it has sailed on.
            Vector3 sea = Enumerable.Range(0, 96 * 96).Where(i => SeaCell(i % 96, i / 96))
                .Select(i => new Vector3(i % 96 * 4f + 2f, 14f, i / 96 * 4f + 2f))
                .OrderBy(c => Vector3.Distance(c, tower.transform.position)).First();
            Enemy passing = SpawnDisruptor(sea);
            Frames(2);
            AssertWorking(tower, false);
            for (int i = 0; i < 600 && passing != null && Vector3.Distance(passing.transform.position, tower.transform.position) < 40f; i++)
            {
                Frames(1);
            }
            Assert.True(passing == null || Vector3.Distance(passing.transform.position, tower.transform.position) >= 40f);
            Frames(4);
            AssertWorking(tower, true);

            // One destroyed in range stops disrupting too.
            Enemy killed = SpawnDisruptor(sea);
            Frames(2);
            AssertWorking(tower, false);
            killed.TakeDamage(10000f);
            Frames(4);
            Assert.True(killed == null);
            AssertWorking(tower, true);
            Assert.Equal(0, Debug.ExceptionCount + Debug.ErrorCount);
        }

        [Fact]
        public void APathBlockerOnTheRouteReroutesItAroundTheBlocker()
        {
            StartPlaying();
            NavMeshPath before = EnemyPathManager.SelectedGroundPath;
            Vector3[] corners = before.corners;
            int longest = Enumerable.Range(0, corners.Length - 1).OrderByDescending(i => Vector3.Distance(corners[i], corners[i + 1])).First();
            Vector3 middle = (corners[longest] + corners[longest + 1]) / 2f;

            Building blocker = Build("Path Blocker", middle.x, middle.z);
            Assert.NotNull(blocker);
            Assert.True(Crosses(before, blocker.transform.position));
            Frames(4);
            NavMeshPath after = EnemyPathManager.SelectedGroundPath;
            Assert.NotSame(before, after);
            Assert.Equal(NavMeshPathStatus.PathComplete, after.status);
            Assert.False(Crosses(after, blocker.transform.position));
            Assert.Equal(corners.Last(), after.corners.Last());
            Assert.Equal(0, Debug.ExceptionCount + Debug.ErrorCount);
        }

        [Fact]
        public void ABlockerThatWouldCloseTheRouteIsRemovedAndRefunded()
        {
            StartPlaying();
            Player.AddResources(1000);
            int credits = Player.Resources;
            // Across the sea a cell and a half in from the exit, so the exit point itself stays open.
            Vector3[] route = EnemyPathManager.SelectedGroundPath.corners;
            Vector3 exit = route[route.Length - 1], inland = Vector3.MoveTowards(exit, route[route.Length - 2], 6f);
            Assert.True(SeaCell(Mathf.FloorToInt(inland.x / 4f), Mathf.FloorToInt(inland.z / 4f)));
            List<Vector3> crossing = Crossing(inland, exit - inland);

            var kept = new List<Building>();
            Building last = null;
            foreach (Vector3 cell in crossing)
            {
                last = Build("Path Blocker", cell.x, cell.z);
                Assert.NotNull((object)last);
                Frames(4);
                if (last == null)
                {
                    break;
                }
                kept.Add(last);
            }
            // Every blocker but the one closing the gap stays; that one is gone and paid back in full.
            Assert.Equal(crossing.Count - 1, kept.Count);
            Assert.True(last == null);
            Assert.All(kept, b => Assert.True(b != null));
            Assert.Equal(credits - 40 * kept.Count, Player.Resources);
            Assert.Null(PathBlocker.lastModifiedPathBlocker);

            Frames(4);
            NavMeshPath after = EnemyPathManager.SelectedGroundPath;
            Assert.Equal(NavMeshPathStatus.PathComplete, after.status);
            Assert.Equal(route.Last(), after.corners.Last());
            Assert.True(Crosses(after, crossing[crossing.Count - 1]));
            Assert.Equal(0, Debug.ExceptionCount + Debug.ErrorCount);
        }
    }
}
