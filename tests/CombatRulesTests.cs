/*
 * Play rules are checked on a full scene of map 112: the tower cap, upgrade and sell prices,
 * target priorities, splash falloff, overlapping slows and harvester income by theme. Each test
 * first calls StartPlaying, then places buildings with Build, which moves the cursor, clicks, and
 * reads the result from a BuildingPlacedEvent. Enemies come from Spawn, which puts them on the
 * first leg of the route and gives them a NavMesh path to the ground exit. TowerSpots scans the
 * map lazily for free land cells, and the tests take spots from it in scan order.
 */
using System.Collections.Generic;
using System.Linq;
using Meldelin;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace IslandDefence.Tests
{
    /// <summary>
    /// Combat and economy rules on map 112, whose sea route runs (65,14,35) -> (213,14,157) -> (313,14,207).
    /// Buildings go through the ConstructionManager as a click places them.
    /// </summary>
    public class CombatRulesTests : SceneTest
    {
        /// <summary>
        /// These are the route's first two corners. Spawn and SpotByTheRoute measure distances back
        /// from RouteB toward RouteA.
        /// </summary>
        private static readonly Vector3 RouteA = new Vector3(65f, 14f, 35f), RouteB = new Vector3(213f, 14f, 157f);

        private static void StartPlaying(int extraCredits)
        {
            BuildScene(112);
            EventSystem.Publish(new ClearEverythingEvent());
            EventSystem.Publish(new StartGameEvent());
            // Extra credits land on top of the starting funds. With none added the start is 250,
            // since 150 is left after a tower whose total paid is 100.
            Player.AddResources(extraCredits);
        }

        /// <summary>Starts construction, points at (x, z) and clicks; returns what was placed, or null.</summary>
        private static Building Build(string name, float x, float z)
        {
            // This stays null when no BuildingPlacedEvent arrives, so a refused placement returns
            // null. The tower-cap test relies on that.
            Building placed = null;
            var listener = new GameObject("Listener");
            EventSystem.Subscribe<BuildingPlacedEvent>(e => placed = e.Target, listener);
            EventSystem.Publish(new StartConstructionEvent(Resources.Load<GameObject>("Prefabs/Buildings/" + name).GetComponent<Building>()));
            // The aim height is never below y 14, the route's height, so a point over sea is aimed
            // at that level and not at the seabed.
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, Mathf.Max(MapController.GetHeightAt(x, z), 14f), z));
            // With the pointer marked as off the UI, the click reaches the world.
            UnityEngine.EventSystems.EventSystem.PointerOverUI = false;
            // One frame passes with the cursor in place before the press, then a second frame
            // handles the press itself.
            Frames(1);
            Input.Press("Select");
            Frames(1);
            Object.DestroyImmediate(listener);
            return placed;
        }

        /// <summary>An enemy on the route, the given distance before its corner (213,157), sent on to the exit.</summary>
        private static Enemy Spawn(string name, int level, float beforeCorner)
        {
            // The spawn point is the corner moved back along the unit vector toward RouteA. For
            // example, beforeCorner 2 stands 2 units up the first leg, so a smaller value is
            // nearer the exit along the route.
            Vector3 at = RouteB + (RouteA - RouteB).normalized * beforeCorner;
            Enemy enemy = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Enemies/" + name), at, Quaternion.identity).GetComponent<Enemy>();
            var path = new NavMeshPath();
            NavMesh.CalculatePath(at, EnemyPathManager.GroundExitPoint, 255, path);
            enemy.SetPath(path);
            // The level is set after the path. By the tests' figures a level-0 Tank has 90 health,
            // level 2 has 252 and level 4 has 630.
            enemy.SetLevel(level);
            return enemy;
        }

        /// <summary>Land cells a tower may take, found as they are asked for.</summary>
        private static IEnumerable<Vector3> TowerSpots()
        {
            // The grid runs over x and z from 12 to 368 in steps of 4. Spots come out x-major, so
            // lower x comes first.
            for (int x = 12; x < 372; x += 4)
            {
                for (int z = 12; z < 372; z += 4)
                {
                    var at = new Vector3(x, MapController.GetHeightAt((float)x, (float)z), z);
                    // A spot must be above sea level and have a free 2x2 footprint, where a null
                    // from CanBuildAt means no obstacle. It must also have no ore within 2, which
                    // keeps ore deposits for the mining laser.
                    if (at.y > MapGenerator.SEA_LEVEL && MapController.CanBuildAt(at, 2, 2) == null
                        && !DetailGenerator.HasResourcesAtPosition(at, HarvestableResourceType.Ore, 2))
                    {
                        // The spots are yielded lazily, so callers can stop early. The cap test
                        // keeps the same enumerator to get the 21st spot.
                        yield return at;
                    }
                }
            }
        }

        /// <summary>
        /// The free land spot nearest the route 11 units before its corner (213,157), where the
        /// targeting test's enemies stand; deposits are placed at random, so a fixed spot may be taken.
        /// </summary>
        private static Vector3 SpotByTheRoute()
        {
            // This is the point 11 units before the corner, between the targeting test's enemies
            // at 2 and 20.
            Vector3 middle = RouteB + (RouteA - RouteB).normalized * 11f;
            // Distance is measured on the horizontal plane only. OrderBy is stable, so on a tie
            // the spot scanned first wins.
            return TowerSpots().OrderBy(p => Vector2.Distance(new Vector2(p.x, p.z), new Vector2(middle.x, middle.z))).First();
        }

        /// <summary>A free deposit (deposits are placed at random on each generation of a map).</summary>
        private static Vector3 FreeDeposit(List<GameObject> deposits)
        {
            // This takes the first deposit whose 2x2 footprint is buildable. First throws
            // InvalidOperationException if none is free.
            return deposits.Select(d => d.transform.position).First(p => MapController.CanBuildAt(p, 2, 2) == null);
        }

        [Fact]
        public void TheTwentyFirstTowerIsRefusedUntilOneIsSold()
        {
            StartPlaying(2500);
            var towers = new List<Building>();
            IEnumerator<Vector3> spots = TowerSpots().GetEnumerator();
            // A spot where placement fails returns null and is skipped, so the loop runs until
            // exactly 20 towers stand or spots run out.
            while (towers.Count < 20 && spots.MoveNext())
            {
                if (Build("Gun Tower", spots.Current.x, spots.Current.z) is Building tower)
                {
                    towers.Add(tower);
                }
            }
            Assert.Equal(20, ConstructionManager.TowersBuilt);
            int credits = Player.Resources;

            // A refused tower must be refused for the cap, not for lack of a spot, so a fresh
            // valid spot is taken from the same scan.
            Assert.True(spots.MoveNext());
            Vector3 spot = spots.Current;
            Assert.Null(Build("Gun Tower", spot.x, spot.z));
            // The refusal shows the "Tower limit reached" text, and 409 checks that no credits
            // were taken.
            Assert.Contains(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.text == "Tower limit reached" && t.gameObject.activeInHierarchy);
            Assert.Equal(20, ConstructionManager.TowersBuilt);
            Assert.Equal(credits, Player.Resources);

            // Harvesters are not towers: the cap does not hold them back.
            EventSystem.Publish(new CancelConstructionEvent());
            // This passes only if a placement that is not a tower ignores the cap while 20 towers
            // stand.
            Vector3 ore = FreeDeposit(DetailGenerator.Ore);
            Assert.NotNull(Build("Mining Laser", ore.x, ore.z));

            // Selling one frees a slot, and the count drops once a frame has passed. The refused
            // spot is then accepted.
            towers[0].Sell();
            Frames(1);
            Assert.Equal(19, ConstructionManager.TowersBuilt);
            Assert.NotNull(Build("Gun Tower", spot.x, spot.z));
            Assert.Equal(20, ConstructionManager.TowersBuilt);
        }

        [Fact]
        public void UpgradesPayTheNextLevelAndSellingRefundsThreeQuartersOfAllPaid()
        {
            StartPlaying(0);
            Vector3 spot = SpotByTheRoute();
            var tower = (Tower)Build("Gun Tower", spot.x, spot.z);
            // 250 minus the tower's price of 100 leaves 150.
            Assert.Equal(150, Player.Resources);
            // The sell amount is ceil(100 × 0.75) = 75. With true it reports the total paid
            // instead.
            Assert.Equal(75, tower.GetSellAmount());
            Assert.Equal(100, tower.GetSellAmount(true));

            Assert.True(tower.CanUpgrade);
            // Level 1 costs 75, so 150 drops to 75.
            tower.Upgrade();
            Assert.Equal(1, tower.CurrentUpgradeLevel);
            Assert.Equal(75, Player.Resources);
            Assert.Equal(5f, tower.Weapon.Damage);
            Assert.Equal(132, tower.GetSellAmount()); // ceil(175 * 0.75)

            // The next level costs 150: refused, nothing paid.
            Assert.False(tower.CanUpgrade);
            // With 75 credits and a price of 150 the upgrade does nothing: level and credits are
            // unchanged.
            tower.Upgrade();
            Assert.Equal(1, tower.CurrentUpgradeLevel);
            Assert.Equal(75, Player.Resources);

            Player.AddResources(1000);
            tower.Upgrade();
            tower.Upgrade();
            // Levels 2 and 3 cost 150 and 250 out of 1075, leaving 675.
            Assert.Equal(1075 - 150 - 250, Player.Resources);
            // The last level: no further upgrade, whatever the credits.
            Assert.False(tower.CanUpgrade);
            tower.Upgrade();
            Assert.Equal(3, tower.CurrentUpgradeLevel);
            Assert.Equal(675, Player.Resources);
            // The total paid is 100 + 75 + 150 + 250 = 575.
            Assert.Equal(575, tower.GetSellAmount(true));

            tower.Sell();
            Assert.Equal(675 + 432, Player.Resources); // ceil(575 * 0.75)

            Vector3 ore = FreeDeposit(DetailGenerator.Ore);
            Building laser = Build("Mining Laser", ore.x, ore.z);
            // The mining laser costs 150.
            Assert.Equal(1107 - 150, Player.Resources);
            laser.Sell();
            Assert.Equal(1107 - 150 + 113, Player.Resources); // ceil(150 * 0.75)
        }

        [Fact]
        public void EachTargetPriorityPicksItsEnemyAmongThoseInRange()
        {
            StartPlaying(0);
            Vector3 spot = SpotByTheRoute();
            var tower = (Tower)Build("Gun Tower", spot.x, spot.z);
            // The enemies stand 2, 8, 14 and 20 units before the corner. The one at 2 is nearest
            // the exit and so is First; the one at 20 is Last.
            Enemy nearestExit = Spawn("Tank", 0, 2f);      // 90 health
            Enemy strongest = Spawn("Dreadnought", 0, 8f); // 450
            Enemy weakest = Spawn("Scout", 0, 14f);        // 16
            Enemy farthest = Spawn("Tank", 2, 20f);        // 252
            // A fixed 1/60 step keeps the enemies nearly where they were spawned, so all stay in
            // range while the modes are tried.
            Frames(3, 1f / 60f);

            var expected = new Dictionary<Detector.TargettingMode, Enemy>
            {
                { Detector.TargettingMode.First, nearestExit },
                { Detector.TargettingMode.Last, farthest },
                { Detector.TargettingMode.Strong, strongest },
                { Detector.TargettingMode.Weak, weakest }
            };
            foreach (var pair in expected)
            {
                tower.Weapon.TargetMode = pair.Key;
                // Three frames let the weapon retarget before its rotator's target is compared.
                Frames(3, 1f / 60f);
                Assert.True(pair.Value.transform == tower.Weapon.WeaponRotator.Target, pair.Key + " aimed at " + tower.Weapon.WeaponRotator.Target);
            }
        }

        [Fact]
        public void SplashFromAMortarShellFallsOffLinearlyFromTheImpact()
        {
            StartPlaying(1000);
            var mortar = (Tower)Build("Mortar Tower", 216, 132);
            mortar.Upgrade();
            mortar.Upgrade();
            // This takes three upgrades from 1000 credits.
            mortar.Upgrade(); // 52 damage, splash 3 cells = 12 units
            // The target is a level-4 Tank with 630 health, 40 before the corner. The others stand
            // 5, 10, 13 and 30 behind it.
            Enemy target = Spawn("Tank", 4, 40f);
            // Behind it: two inside the splash, one just beyond it (its box still inside), one far off.
            Enemy[] others = { Spawn("Tank", 4, 45f), Spawn("Tank", 4, 50f), Spawn("Tank", 4, 53f), Spawn("Tank", 4, 70f) };

            Ammo shell = null;
            // The loop waits up to 300 frames for the tower to fire a shell.
            for (int i = 0; i < 300 && shell == null; i++)
            {
                Frames(1);
                shell = Object.FindObjectOfType<Ammo>();
            }
            Assert.NotNull(shell);
            // The shell dies where the last frame left it; enemies move after Update.
            Vector3 impact = Vector3.zero;
            var at = new Dictionary<Enemy, Vector3>();
            // The impact and the enemies' positions are recorded before each frame. When the shell
            // is gone, the last record holds the positions from the frame it exploded.
            while (shell != null)
            {
                impact = shell.transform.position;
                foreach (Enemy e in others)
                {
                    at[e] = e.transform.position;
                }
                Frames(1);
            }

            float radius = 12f;
            foreach (Enemy e in others)
            {
                float distance = Vector3.Distance(impact, at[e]);
                // Splash is 52 × (12 − d) / 12. For example, d = 5 gives about 30.33, so about
                // 599.67 health is left; at d ≥ 12 there is none.
                float expected = distance < radius ? 52f * (radius - distance) / radius : 0f;
                Assert.True(Mathf.Abs(630f - expected - e.Health) < 0.01f, "an enemy " + distance + " from the impact has " + e.Health);
            }
            // This checks the order: nearer enemies lose more, and the one 30 away is untouched.
            Assert.True(others[0].Health < others[1].Health && others[1].Health < others[3].Health);
            // The enemy hit directly takes the shell's damage once; splash skips it.
            Assert.Equal(630f - 52f, target.Health, 2);
        }

        [Fact]
        public void ImmediateHitSplashFallsOffFromTheEnemyHitAndNeverHeals()
        {
            StartPlaying(0);
            Vector3 spot = SpotByTheRoute();
            var tower = (Tower)Build("Gun Tower", spot.x, spot.z);
            // The splash radius is in cells, so 1 is a 4-unit radius.
            tower.Weapon.SplashRadius = 1f; // a 4-unit sweep
            tower.Weapon.TargetMode = Detector.TargettingMode.First;
            Enemy target = Spawn("Tank", 0, 12f);
            Enemy near = Spawn("Tank", 0, 14f);     // 2 behind it: inside the splash
            Enemy beyond = Spawn("Tank", 0, 16.8f); // 4.8 behind: past it, its box still inside the sweep
            // The loop runs up to 120 frames until the first shot lands on the target.
            for (int i = 0; i < 120 && target.Health == 90f; i++)
            {
                Frames(1, 1f / 60f);
            }

            // A level-0 gun shot deals 3.
            Assert.Equal(90f - 3f, target.Health, 2);
            // At 2 units from the enemy hit, splash is 3 × (4 − 2) / 4 = 1.5, leaving 88.5.
            Assert.Equal(90f - 3f * (4f - 2f) / 4f, near.Health, 1);
            // At 4.8 units the formula would give 3 × (4 − 4.8) / 4 = −0.6, which would heal. Its
            // health must stay exactly 90.
            Assert.Equal(90f, beyond.Health);
        }

        [Fact]
        public void OverlappingTemporalSlowsTheStrongestWinsUntilHalfASecondAfterTheLast()
        {
            StartPlaying(1500);
            var strong = (Tower)Build("Temporal Tower", 216, 132);
            strong.Upgrade();
            strong.Upgrade();
            // The slow factor is 0.4 and the range 32. The second tower's factor is 0.5.
            strong.Upgrade(); // 0.4, range 32
            var weak = (Tower)Build("Temporal Tower", 192, 112);
            weak.Upgrade();
            weak.Upgrade(); // 0.5, range 28
            // The tank is 31 before the corner, inside the range of both towers.
            Enemy tank = Spawn("Tank", 0, 31f);
            NavMeshAgent agent = tank.GetComponent<NavMeshAgent>();

            Frames(3);
            // The base speed is 6. The stronger slow, with the lower factor, wins: 6 × 0.4 = 2.4.
            Assert.Equal(6f * 0.4f, agent.speed, 4);

            strong.Sell();
            Frames(2);
            // Once the strong tower is gone the weaker slow applies: 3.
            Assert.Equal(6f * 0.5f, agent.speed, 4);

            weak.Sell();
            Frames(10);
            // The slow is kept for a while after its last source is sold, so the speed is still 3
            // ten frames later and back to 6 after ten more.
            Assert.Equal(6f * 0.5f, agent.speed, 4);
            Frames(10);
            Assert.Equal(6f, agent.speed, 4);
        }

        [Fact]
        public void HarvestersPayTheirWaveIncomeScaledByTheTheme()
        {
            // This gives 450 credits, enough for both harvesters.
            StartPlaying(200);
            Vector3 ore = FreeDeposit(DetailGenerator.Ore), oil = FreeDeposit(DetailGenerator.Oil);
            Assert.NotNull(Build("Mining Laser", ore.x, ore.z)); // 30 a wave
            Assert.NotNull(Build("Oil Platform", oil.x, oil.z)); // 40 a wave
            // A preview is subscribed too, but pays nothing until placed.
            EventSystem.Publish(new StartConstructionEvent(Resources.Load<GameObject>("Prefabs/Buildings/Mining Laser").GetComponent<Building>()));

            var income = new List<int>();
            for (int theme = 0; theme < 3; theme++)
            {
                // CycleThemeEvent takes an offset, so publishing theme minus the current theme
                // moves straight to the wanted theme.
                EventSystem.Publish(new CycleThemeEvent(theme - PlayerSettings.CurrentTheme));
                Assert.Equal(theme, PlayerSettings.CurrentTheme);
                int before = Player.Resources;
                EventSystem.Publish(new WaveFinishedEvent());
                // By the figures below, harvester income is scaled by 1.5, 1 and 0.75 for themes 0
                // to 2: for example, 30 × 0.75 = 22.5.
                income.Add(Player.Resources - before);
            }
            // Wave bonus 150 / 100 / 75, plus 45 + 60, 30 + 40, 22 (22.5 rounded to even) + 30.
            Assert.Equal(new[] { 255, 170, 127 }, income);
        }
    }
}
