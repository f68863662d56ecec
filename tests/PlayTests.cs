/*
 * End-to-end play tests that each start a new Play process, open a new game on map 112 through
 * NEW_GAME, and then script pointing, pressing and waiting at fixed world spots. After returns the
 * print of a given occurrence of a command, so each assertion pairs a show, world or wait with its
 * place in the script. Small helpers parse credits, game time and camera anchor positions back
 * from that text, using InvariantCulture for decimals. The checked amounts follow from the
 * starting 250 credits and the costs the prints show.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IslandDefence.Tests
{
    /// <summary>
    /// Playing: building, selection, waves, combat, speed, game over, camera and music, each played
    /// through the start program on the map of code 112, whose sea route passes land at (214, 146).
    /// </summary>
    public class PlayTests
    {
        /// <summary>
        /// Waits out the loading screen, then starts a game on map 112; every test script runs
        /// after these commands.
        /// </summary>
        private const string NEW_GAME = "wait 3\nclick New Game\ntype Map Code Input 112\nclick Start Button\n";

        private static PlayRun Play(params string[] commands)
        {
            // Each call starts a new process with a new data folder and seed 1, so runs share no
            // saved state.
            return new PlayRun().Run(NEW_GAME + string.Join("\n", commands) + "\n");
        }

        [Fact]
        public void BuildingShowsWhyASpotIsRefusedThenPlacesAndPays()
        {
            // Tries spots in turn, with the tooltips below giving why each is refused: 150 100,
            // 180 104 and 228 72. At 214 146 the tower is placed while Multiplace is held, so the
            // tool stays active and the same spot then reports Already occupied.
            PlayRun run = Play("click Oil Platform", "point 150 100", "show Tooltip", "point 156 120", "show In-Game",
                "press Cancel", "click Gun Tower", "point 150 100", "show Tooltip", "point 180 104", "show Tooltip",
                "point 228 72", "show Tooltip", "point 214 146", "hold Multiplace", "press Select", "frames 1",
                "show Tooltip", "point 194 114", "press Select", "release Multiplace", "frames 1", "show HUD",
                "click Mining Laser", "click Path Blocker", "point 214 134", "show Tooltip", "press Cancel", "frames 1",
                "world Placed Player Buildings", "show In-Game").AssertClean();

            Assert.Contains("Must place on oil", run.After("show Tooltip"));
            Assert.DoesNotContain("Tooltip", run.After("show In-Game"));
            Assert.Contains("Must place on land", run.After("show Tooltip", 2));
            Assert.Contains("Area not flat", run.After("show Tooltip", 3));
            Assert.Contains("Cannot place on ore deposit", run.After("show Tooltip", 4));
            Assert.Contains("Already occupied", run.After("show Tooltip", 5));
            string hud = run.After("show HUD");
            // Two gun towers took 250 down to 50, so each costs 100.
            Assert.Contains("Resource Text | Text \"50\"", hud);
            Assert.Contains("Tower Cap Text | Text \"2 / 20\"", hud);
            // This tooltip comes from the Path Blocker at 214 134, which needs sea.
            Assert.Contains("Must place on sea", run.After("show Tooltip", 6));
            string placed = run.After("world Placed Player Buildings");
            // The two-space indent matches only direct children of the placed buildings. The
            // Mining Laser was never placed, because Path Blocker replaced its tool first.
            Assert.Equal(2, Regex.Matches(placed, "\n  Gun Tower ").Count);
            Assert.DoesNotContain("Mining Laser", placed);
            Assert.DoesNotContain("Tooltip", run.After("show In-Game", 2));
        }

        [Fact]
        public void ASelectedTowerShowsItsPanelUpgradesChangesPriorityAndSells()
        {
            // The first point and two frames hover the placed tower to light its outline, and
            // selecting it opens the info panel.
            PlayRun run = Play("click Gun Tower", "point 214 146", "press Select", "frames 1", "point 214 146", "frames 2",
                "world Gun Tower/Model", "press Select", "frames 1", "show Building Info Panel", "hover Upgrade Button",
                "show Bar 1", "leave Upgrade Button", "click Upgrade Button", "click Target Strongest Button",
                "set Prioritise Disruptors Toggle true", "frames 1", "show Building Info Panel", "show HUD/Resource Text",
                "point 214 146", "press Cancel", "frames 1", "show Canvas", "press Select", "click Sell Button", "frames 2",
                "show HUD/Resource Text", "world Placed Player Buildings",
                // Two towers: selecting the second keeps the first one's disruptor choice.
                "click Gun Tower", "point 214 146", "press Select", "click Gun Tower", "point 194 114", "press Select",
                "frames 1", "point 214 146", "press Select", "frames 1", "set Prioritise Disruptors Toggle true",
                "point 194 114", "press Select", "frames 1", "show Prioritise Disruptors Toggle", "point 214 146",
                "press Select", "frames 1", "show Prioritise Disruptors Toggle").AssertClean();

            Assert.Contains("outline on", run.After("world Gun Tower/Model"));
            string panel = run.After("show Building Info Panel");
            Assert.Contains("Title | Text \"Gun Tower\"", panel);
            Assert.Contains("Tier Icon | Image sprite=\"Tier 1\"", panel);
            // A tier 1 gun tower offers 75 back on sale and costs 75 to upgrade.
            Assert.Matches("Sell Button .*\\n\\s+Amount \\| Text \"\\+75\"", panel);
            Assert.Matches("Upgrade Button .*\\n\\s+Amount \\| Text \"75\"", panel);
            Assert.Matches("Upgrade Difference Bar \\| Image sprite=\"Upgrade Difference Bar\" fill=0\\.[1-9]", run.After("show Bar 1"));
            string upgraded = run.After("show Building Info Panel", 2);
            Assert.Contains("Tier Icon | Image sprite=\"Tier 2\"", upgraded);
            Assert.Contains("Target Strongest Button | Button interactable=false", upgraded);
            Assert.Contains("Target First Button | Button interactable=true", upgraded);
            Assert.Contains("Prioritise Disruptors Toggle | Toggle isOn=true", upgraded);
            // 250 minus 100 for the tower and 75 for the upgrade leaves 75.
            Assert.Contains("Text \"75\"", run.After("show HUD/Resource Text"));
            Assert.DoesNotContain("Building Info Panel", run.After("show Canvas"));
            // Selling the upgraded tower returns 132, taking the credits from 75 to 207.
            Assert.Contains("Text \"207\"", run.After("show HUD/Resource Text", 2));
            Assert.DoesNotContain("Gun Tower", run.After("world Placed Player Buildings"));
            // Each tower keeps its own disruptor choice: the second tower reads false, and going
            // back to the first shows the true set on it.
            Assert.Contains("isOn=false", run.After("show Prioritise Disruptors Toggle"));
            Assert.Contains("isOn=true", run.After("show Prioritise Disruptors Toggle", 2));
        }

        [Fact]
        public void AWaveIsPreviewedFoughtAndPaidThenTheNextFollows()
        {
            // Deposits are placed at random; the same script and seed give the same ones.
            Match ore = Regex.Match(Play("world Map Detail").After("world Map Detail"), "Ore\\(Clone\\) \\(([\\d.]+), [\\d.]+, ([\\d.]+)\\)");
            // The Mining Laser goes on the ore the first run printed. Speed-up then plays the
            // first wave until its enemies are on the map, and afterwards the tower is sold.
            var commands = new System.Collections.Generic.List<string>
            {
                "world Map Detail", "frames 1", "show Sprite Preview Parent/Icons", "click Gun Tower", "point 214 146", "press Select",
                "click Mining Laser", "point " + ore.Groups[1].Value + " " + ore.Groups[2].Value, "press Select",
                "click Speed Up Button", "wait 8", "world Enemies", "wait 4", "point 214 146", "press Select",
                "click Sell Button"
            };
            // Twenty-five one-second HUD snapshots, enough for the wave to end and the next one to
            // begin.
            for (int i = 0; i < 25; i++)
            {
                commands.Add("wait 1");
                commands.Add("show HUD");
            }
            PlayRun run = Play(commands.ToArray()).AssertClean();

            Assert.Contains("Amount | Text \"4\"", run.After("show Sprite Preview Parent/Icons"));
            // The preview count of 4 must match four Scouts on the map.
            Assert.Equal(4, Regex.Matches(run.After("world Enemies"), "Scout\\(Clone\\)").Count);
            string[] huds = Enumerable.Range(1, 25).Select(n => run.After("show HUD", n)).ToArray();
            string paid = huds.First(h => h.Contains("Wave Complete Screen"));
            Assert.Contains("Completion Bonus | Text \"150\"", paid);
            Assert.Contains("Resource Bonus | Text \"45\"", paid);
            Assert.Matches("Score Text \\| Text \"[1-9]\\d*\"", paid);
            int at = System.Array.IndexOf(huds, paid);
            // Credits one second after the payout must exceed those one second before by at least
            // the 150 and 45 bonuses; other income may add more.
            Assert.True(Credits(huds[at + 1]) >= Credits(huds[at - 1]) + 150 + 45, huds[at - 1] + huds[at + 1]);
            // With the tower sold, some enemies are expected to get through, so lives are below
            // 20.
            Assert.DoesNotContain("Lives Text | Text \"20\"", paid);
            Assert.Contains("Wave Text | Text \"2\"", huds.Last());
        }

        private static int Credits(string hud)
        {
            // Reads the number printed for Resource Text.
            return int.Parse(Regex.Match(hud, "Resource Text \\| Text \"(\\d+)\"").Groups[1].Value);
        }

        private static float GameTime(string waited)
        {
            // Reads the game time that a wait command prints.
            return float.Parse(Regex.Match(waited, "game time ([\\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void SpeedButtonsAndKeysPauseMenuDialogsAndTheOverlay()
        {
            // Measures each speed change as game time over one-second waits: speed-up, normal
            // speed, the Speed Up key, then the open pause menu.
            PlayRun run = Play("wait 1", "click Speed Up Button", "wait 1", "show HUD/Play Button", "press Normal Speed",
                "wait 1", "show HUD/Play Button", "press Speed Up", "show HUD/Speed Up Button", "press Pause Menu",
                "wait 1", "show Pause Menu", "click Pause Menu/Options Button", "show Menu", "press Pause Menu",
                "show Pause Menu", "click Pause Menu/Options Button", "click Options Menu/Panel/Back", "press Pause Menu",
                "wait 1", "show Pause Menu", "overlay", "show Pause Menu", "click Resume Button", "click Gun Tower",
                "point 214 146", "press Select", "wait 20", "press Pause Menu", "click Restart Button",
                "show Modal(Clone)/Modal", "click Confirm Button", "wait 6", "show HUD", "press Pause Menu",
                "click Pause Menu/Main Menu Button", "click Confirm Button", "wait 1", "show Menu").AssertClean();

            // One second at speed-up must advance game time by about 3.
            Assert.InRange(GameTime(run.After("wait 1", 2)) - GameTime(run.After("wait 1")), 2.5f, 3.5f);
            Assert.Contains("Play Button | Button interactable=true", run.After("show HUD/Play Button"));
            Assert.Contains("Play Button | Button interactable=false", run.After("show HUD/Play Button", 2));
            Assert.InRange(GameTime(run.After("wait 1", 3)) - GameTime(run.After("wait 1", 2)), 0.9f, 1.15f);
            Assert.Contains("Speed Up Button | Button interactable=false", run.After("show HUD/Speed Up Button"));
            // With the pause menu open, the clock must stay nearly still.
            Assert.InRange(GameTime(run.After("wait 1", 4)) - GameTime(run.After("wait 1", 3)), 0f, 0.5f);
            Assert.Contains("Resume Button | Button interactable=true", run.After("show Pause Menu"));
            Assert.Contains("Options Menu(Clone)", run.After("show Menu"));
            Assert.Contains("Resume Button", run.After("show Pause Menu", 2));
            // Leaving Options by its Back button and pressing Pause Menu closes the menu, and the
            // clock runs at normal speed again.
            Assert.InRange(GameTime(run.After("wait 1", 5)) - GameTime(run.After("wait 1", 4)), 0.9f, 1.1f);
            // With the menu closed the show finds nothing, and the overlay command is expected to
            // bring the pause menu back.
            Assert.Contains("no active object", run.After("show Pause Menu", 3));
            Assert.Contains("Resume Button", run.After("show Pause Menu", 4));
            Assert.Contains("will restart from Wave 1", run.After("show Modal(Clone)/Modal"));
            // Restarting after confirmation resets credits, tower count and wave number.
            string restarted = run.After("show HUD");
            Assert.Contains("Resource Text | Text \"250\"", restarted);
            Assert.Contains("Tower Cap Text | Text \"0 / 20\"", restarted);
            Assert.Contains("Wave Text | Text \"1\"", restarted);
            Assert.Contains("Main Menu(Clone)", run.After("show Menu", 2));
        }

        [Fact]
        public void GameOverCountsUpOffersRetryAndMainMenuAndRecordsTheScore()
        {
            // The tower holds the early waves for 25 s and is then sold, and the 65-second wait is
            // expected to end in game over.
            var commands = new System.Collections.Generic.List<string>
            {
                "click Gun Tower", "point 214 146", "press Select", "click Speed Up Button", "wait 25", "point 214 146",
                "press Select", "click Sell Button", "wait 65"
            };
            // Thirty-five snapshots at one-second steps catch the game over screen counting up.
            for (int i = 0; i < 35; i++)
            {
                commands.Add("wait 1");
                commands.Add("show Game Over Menu");
            }
            // Retry starts a new game that runs for 100 s at speed-up. Main Menu Button is then
            // clicked every second, so one click lands once that game's game over screen is up.
            commands.AddRange(new[] { "click Retry Button", "frames 1", "show HUD", "click Speed Up Button", "wait 100" });
            for (int i = 0; i < 20; i++)
            {
                commands.Add("wait 1");
                commands.Add("click Main Menu Button");
            }
            commands.AddRange(new[] { "click Leaderboard", "wait 1", "show Rows" });
            PlayRun run = Play(commands.ToArray()).AssertClean();

            // Splits on each show Game Over Menu echo, cuts each piece at the next command, and
            // keeps only those in which the menu was present.
            string[] screens = Regex.Split(run.Output, "> show Game Over Menu\n").Skip(1)
                .Select(s => s.Substring(0, s.IndexOf("\n> "))).Where(s => s.StartsWith("Game Over Menu")).ToArray();
            // An early screen must still show the wave blank, while the last one shows wave 3, a
            // nonzero score, map 112 and a new record.
            Assert.Contains(screens, s => s.Contains("Wave Reached | Text \"\""));
            string final = screens.Last();
            Assert.Contains("Wave Reached | Text \"3\"", final);
            string score = Regex.Match(final, "Final Score \\| Text \"([1-9]\\d*)\"").Groups[1].Value;
            Assert.NotEmpty(score);
            Assert.Contains("Map ID | Text \"112\"", final);
            Assert.Contains("New Record Panel", final);
            Assert.Contains("Retry Button | Button interactable=true", final);
            string retried = run.After("show HUD");
            Assert.Contains("Resource Text | Text \"250\"", retried);
            Assert.Contains("Wave Text | Text \"1\"", retried);
            Assert.Contains("clicked Canvas/Menu/Game Over Menu(Clone)/Main Menu Button", run.Output);
            string rows = run.After("show Rows");
            // The first game's score and map code 112 are expected on the leaderboard, and the
            // completion achievement in the saved steam.json.
            Assert.Contains("Seed | Text \"112\"", rows);
            Assert.Contains("Score | Text \"" + score + "\"", rows);
            string steam = System.IO.File.ReadAllText(System.IO.Path.Combine(run.DataDir, "steam.json"));
            Assert.Contains("ACH_COMPLETE_A_GAME", steam);
        }

        private static Vector3Text Anchor(string world)
        {
            // Takes x and z from the printed Camera Anchor position and skips y.
            Match m = Regex.Match(world, "Camera Anchor \\(([-\\d.]+), [-\\d.]+, ([-\\d.]+)\\)");
            return new Vector3Text(float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture),
                float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Holds only the x and z of a printed position.
        /// </summary>
        private struct Vector3Text
        {
            public readonly float X, Z;

            public Vector3Text(float x, float z)
            {
                X = x;
                Z = z;
            }
        }

        [Fact]
        public void TheCameraPansEdgeScrollsRotatesZoomsAndResets()
        {
            // Moving the mouse to x 1919 edge-scrolls, the Vertical axis pans, Rotate Camera
            // turns, and the zoom keys at -1 change the orthographic size. Returning to the main
            // menu resets the camera.
            PlayRun run = Play("world Camera Anchor", "mouse 1919 540", "wait 0.5", "mouse 960 540", "wait 1",
                "world Camera Anchor", "axis Vertical 1", "wait 0.5", "axis Vertical 0", "wait 1", "world Camera Anchor",
                "axis Rotate Camera 1", "press Rotate Camera", "wait 2", "world Camera Anchor", "hold Zoom Camera Keys",
                "axis Zoom Camera Keys -1", "wait 0.5", "release Zoom Camera Keys", "world Main Camera", "press Pause Menu",
                "click Pause Menu/Main Menu Button", "click Confirm Button", "wait 2", "world Camera Anchor").AssertClean();

            Vector3Text start = Anchor(run.After("world Camera Anchor")), scrolled = Anchor(run.After("world Camera Anchor", 2));
            Vector3Text panned = Anchor(run.After("world Camera Anchor", 3));
            // The anchor starts at the map centre, 192, with the camera offset by -300 on x and z
            // at (-108, 400, -108).
            Assert.Equal(192f, start.X);
            Assert.True(scrolled.X > start.X + 10f, run.After("world Camera Anchor", 2));
            Assert.True(panned.X > scrolled.X + 10f && panned.Z > scrolled.Z + 10f, run.After("world Camera Anchor", 3));
            Assert.Matches("Main Camera \\(-108.00, 400.00, -108.00\\)", run.After("world Camera Anchor"));
            // After rotating, the camera x must no longer be the anchor x minus 300, which shows
            // the offset turned.
            Assert.DoesNotMatch("Main Camera \\(" + (panned.X - 300f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                run.After("world Camera Anchor", 4));
            Match size = Regex.Match(run.After("world Main Camera"), "orthographic size ([\\d.]+)");
            // Half a second of zooming at -1 must leave the size between 40 and 190.
            Assert.InRange(float.Parse(size.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 40f, 190f);
            // Back at the main menu, the anchor returns to (192, 0, 192) and the size to 200.
            Assert.Contains("Camera Anchor (192.00, 0.00, 192.00)", run.After("world Camera Anchor", 5));
            Assert.Contains("orthographic size 200", run.After("world Camera Anchor", 5));
        }
    }
}
