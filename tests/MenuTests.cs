/*
 * End-to-end menu and map tests that launch the Play program through PlayRun with a script of
 * commands. After then reads what each command printed, counting repeats of the same command by
 * occurrence. Each run passes AssertClean first, so a thrown exception or logged error fails the
 * test before any text is compared. The assertions match the printed shapes, such as a name, a bar
 * and a component state, as plain text or regular expressions.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace IslandDefence.Tests
{
    /// <summary>
    /// The start, the menus and the map, each played through the start program as a player would.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void StartShowsATipThenReadyThenTheMainMenuWithMusic()
        {
            // The first show runs before the three-second wait, so it must still see the loading
            // screen with its tip and Ready text. The second show, after the wait, must see only
            // the main menu.
            PlayRun run = new PlayRun().Run("show\nwait 3\nshow\nworld Sound\n").AssertClean();

            string loading = run.After("show");
            Assert.Contains("Loading Screen", loading);
            Assert.Contains("Text \"Ready!\"", loading);
            Assert.Contains("Welcome, Commander!", loading);
            string menu = run.After("show", 2);
            Assert.DoesNotContain("Loading Screen", menu);
            Assert.Contains("New Game | Button interactable=true", menu);
            Assert.Contains("Exit | Button interactable=true", menu);
            // The menu music must already be playing its looping track.
            Assert.Matches("Menu Music .*MenuTheme_LOOP playing", run.After("world Sound"));
        }

        [Fact]
        public void MainMenuReachesEveryScreenAndComesBackThenExitsAfterConfirming()
        {
            // Each show Menu comes after opening one screen. The back key, a Back button or
            // Panel/Back returns to the main menu before the next screen opens.
            PlayRun run = new PlayRun().Run(string.Join("\n",
                "wait 3", "click Options", "show Menu", "press Pause Menu", "click Guide", "show Menu", "click Panel/Back",
                "click Credits", "show Menu", "click Back", "click Leaderboard", "wait 0.5",
                "click Leaderboard Screen/Back", "click New Game", "click New Game Menu/Back", "show Menu",
                "click Exit", "show Modal(Clone)/Modal", "click Cancel Button", "click Exit", "click Confirm Button",
                "show")).AssertClean();

            Assert.Contains("Options Menu(Clone)", run.After("show Menu"));
            Assert.Contains("Guide Menu(Clone)", run.After("show Menu", 2));
            Assert.Contains("Credits Screen(Clone)", run.After("show Menu", 3));
            Assert.Contains("Main Menu(Clone)", run.After("show Menu", 4));
            Assert.Contains("Are you sure you want to exit?", run.After("show Modal(Clone)/Modal"));
            // The second click Exit is the one followed by confirming, and its output names the
            // full clicked path.
            Assert.Contains("clicked Canvas/Menu/Main Menu(Clone)/Exit", run.After("click Exit", 2));
            Assert.EndsWith("The game quit.", run.Output.Trim());
            // The program quits on the confirm, so the trailing show command is never echoed.
            Assert.DoesNotContain("> show\n", run.Output);
        }

        [Fact]
        public void NewGameShowsCodesRebuildsTypedMapsCyclesThemesAndStarts()
        {
            PlayRun run = new PlayRun().Run(string.Join("\n",
                "wait 3", "click New Game", "show Map Code Input", "click Generate New Map Button", "show Map Code Input",
                "type Map Code Input 112", "world Map", "world Path Lines", "click Generate New Map Button",
                "type Map Code Input 112", "world Map", "world Path Lines", "click Theme Left Button", "show Theme Panel", "click Theme Left Button",
                "show Theme Panel", "click Theme Left Button", "show Theme Panel", "click Back", "click New Game",
                "click Start Button", "frames 1", "show HUD")).AssertClean();

            string first = run.After("show Map Code Input"), second = run.After("show Map Code Input", 2);
            // The shown code may be negative, and Generate New Map must replace it.
            Assert.Matches("InputField \"-?\\d+\"", first);
            Assert.NotEqual(first, second);
            // Typing 112 before and after generating another map must give identical map and path
            // listings, so the map depends only on its code.
            Assert.Equal(run.After("world Map"), run.After("world Map", 2));
            Assert.Equal(run.After("world Path Lines"), run.After("world Path Lines", 2));
            // Three clicks of the left arrow step the theme from its default to Hard, then Normal,
            // then Easy.
            Assert.Contains("Text \"Hard\"", run.After("show Theme Panel"));
            Assert.Contains("Text \"Normal\"", run.After("show Theme Panel", 2));
            Assert.Contains("Text \"Easy\"", run.After("show Theme Panel", 3));
            string hud = run.After("show HUD");
            // A started game is expected to open with 250 credits and 20 lives.
            Assert.Contains("Resource Text | Text \"250\"", hud);
            Assert.Contains("Lives Text | Text \"20\"", hud);
        }

        [Fact]
        public void TheMapHasItsDetailRoutesAndDriftingCloudsThatFadeUnderThePointer()
        {
            const string setup = "wait 3\nclick New Game\ntype Map Code Input 112\n";
            // One run lists the whole world and checks the map detail, the route renderers and the
            // spawn markers. The ground route must have at least one position.
            PlayRun look = new PlayRun().Run(setup + "world\n").AssertClean();
            string world = look.After("world");
            foreach (string part in new[] { "Land ", "Sea ", "Whale Group(Clone)", "Oil(Clone)", "Ore(Clone)",
                "Tree(Clone)", "Bird Group(Clone)", "Ground Path Renderer(Clone)", "Air Path Renderer(Clone)",
                "Spawn Marker Ground(Clone)", "Spawn Marker Air(Clone)" })
            {
                Assert.Contains(part, world);
            }
            Assert.Matches("Ground Path Renderer\\(Clone\\).*LineRenderer [1-9]\\d* positions", world);

            // The biggest cloud piece, and the ground spot behind it as the camera looks down at it.
            Match cloud = Regex.Matches(world, "Cloud Piece\\(Clone\\) \\(([-\\d.]+), ([-\\d.]+), ([-\\d.]+)\\) scale \\(([\\d.]+)")
                .OrderByDescending(m => Number(m.Groups[4].Value)).First();
            // Groups 1 to 3 are the piece's position and group 4 is the x of its scale, which the
            // pieces were ranked by.
            float x = Number(cloud.Groups[1].Value), y = Number(cloud.Groups[2].Value), z = Number(cloud.Groups[3].Value);
            // For a cloud at height 54 this gives 30, so the pointer goes to (x + 30, z + 30).
            float behind = (y - 14f) * 0.75f;
            // The pointer run repeats the same setup in a new process with the same seed, so the
            // clouds are expected to start where the first run found them. Then 30 frames pass
            // under the pointer.
            PlayRun fade = new PlayRun().Run(setup + System.FormattableString.Invariant($"point {x + behind} {z + behind}\n")
                + "frames 30\nworld Cloud Parent\n").AssertClean();

            string clouds = fade.After("world Cloud Parent");
            // The cloud parent's x must have grown, which shows the drift.
            Assert.True(Number(Regex.Match(clouds, "Cloud Parent \\(([-\\d.]+)").Groups[1].Value)
                > Number(Regex.Match(world, "Cloud Parent \\(([-\\d.]+)").Groups[1].Value));
            // No piece may sit within 3 units of x + 2 and within 1 unit of z while keeping 90
            // percent of the original scale. So the piece under the pointer must have shrunk or
            // gone.
            Assert.DoesNotContain(Regex.Matches(clouds, "Cloud Piece\\(Clone\\) \\(([-\\d.]+), [-\\d.]+, ([-\\d.]+)\\) scale \\(([\\d.]+)"),
                m => System.Math.Abs(Number(m.Groups[1].Value) - x - 2f) < 3f && System.Math.Abs(Number(m.Groups[2].Value) - z) < 1f
                    && Number(m.Groups[3].Value) >= Number(cloud.Groups[4].Value) * 0.9f);
        }

        [Fact]
        public void LeaderboardPagesTabsOwnRowAndCopiesASeed()
        {
            var run = new PlayRun();
            // Creates 31 entries with falling scores, P00 at 10000 down to P30 at 7000. They are
            // expected to fill three pages of 15, holding ranks 1 to 31.
            var easy = Enumerable.Range(0, 31).Select(i => new
            {
                id = 1000 + i, name = "P" + i.ToString("00"), score = 10000 - i * 100, details = new[] { 40 - i, 5000 + i }
            });
            // The user's own entry sits only on the Medium board, which the Normal tab shows. Its
            // second detail, 4242, is what the copy button is expected to put into the map code.
            var normal = new[] { new { id = 76561190000000001, name = "Me", score = 777, details = new[] { 7, 4242 } } };
            // The file goes into the run's data folder before the program starts, so the program
            // picks it up as its leaderboard data.
            File.WriteAllText(Path.Combine(run.DataDir, "steam.json"), JsonSerializer.Serialize(new
            {
                user = new { id = 76561190000000001, name = "Me" },
                leaderboards = new System.Collections.Generic.Dictionary<string, object>
                {
                    ["Easy Highscores"] = easy, ["Medium Highscores"] = normal
                }
            }));
            run.Run(string.Join("\n", "wait 3", "click Leaderboard", "wait 0.5", "show Rows", "show Player Row",
                "click Next Page Button", "wait 0.5", "show Rows", "show Player Row", "click Next Page Button", "wait 0.5", "show Leaderboard Screen",
                "click Normal Tab", "wait 0.5", "show Leaderboard Screen", "click Row 1/Copy Button", "click Leaderboard Screen/Back",
                "click New Game", "show Map Code Input")).AssertClean();

            string first = run.After("show Rows");
            Assert.Contains("Rank | Text \"1\"", first);
            Assert.Contains("Rank | Text \"15\"", first);
            Assert.DoesNotContain("Rank | Text \"16\"", first);
            // Me is absent from the Easy board, yet it still fills the player row on both pages.
            Assert.Contains("Name | Text \"Me\"", run.After("show Player Row"));
            string second = run.After("show Rows", 2);
            Assert.Contains("Rank | Text \"16\"", second);
            Assert.Contains("Rank | Text \"30\"", second);
            Assert.DoesNotContain("Rank | Text \"15\"", second);
            Assert.Contains("Name | Text \"Me\"", run.After("show Player Row", 2));
            string last = run.After("show Leaderboard Screen");
            Assert.Contains("Name | Text \"P30\"", last);
            // The third page holds only P30, and there is no page after it.
            Assert.Contains("Next Page Button | Button interactable=false", last);
            string normalTab = run.After("show Leaderboard Screen", 2);
            Assert.Contains("Leaderboard - Normal", normalTab);
            Assert.Matches("Player Row\\s+Rank \\| Text \"1\"", normalTab);
            Assert.Contains("InputField \"4242\"", run.After("show Map Code Input"));
        }

        [Fact]
        public void OptionsAreAppliedAndKeptForTheNextStart()
        {
            var run = new PlayRun();
            // The set commands change the options controls directly. Quality 0 for water and
            // clouds is expected to give the plain sea material and remove every cloud piece.
            run.Run(string.Join("\n", "wait 3", "click Options", "set Resolution Select 0", "set Water Quality Select 0",
                "set Shadow Select 1", "set Cloud Quality Select 0", "set VSync Toggle false", "set Fullscreen Toggle false",
                "set Edge Scrolling Toggle false", "set Music Slider 3", "set Sound Effects Slider 6",
                "world Sea 0 Tropical", "world Cloud Parent")).AssertClean();
            Assert.Contains("material Sea Tropical |", run.After("world Sea 0 Tropical"));
            Assert.DoesNotContain("Cloud Piece", run.After("world Cloud Parent"));

            // A second run on the same PlayRun shares its data folder, so the options saved in the
            // first run must show again. Raising water quality to 1 here switches the sea to its
            // High material.
            run.Run("wait 3\nclick Options\nshow Panel\nset Water Quality Select 1\nworld Sea 0 Tropical\n").AssertClean();
            Assert.Contains("material Sea Tropical High", run.After("world Sea 0 Tropical"));
            string panel = run.After("show Panel");
            Assert.Contains("Resolution Select | Dropdown value=0", panel);
            Assert.Contains("Water Quality Select | Dropdown value=0", panel);
            Assert.Contains("Shadow Select | Dropdown value=1", panel);
            Assert.Contains("Cloud Quality Select | Dropdown value=0", panel);
            Assert.Contains("VSync Toggle | Toggle isOn=false", panel);
            Assert.Contains("Fullscreen Toggle | Toggle isOn=false", panel);
            Assert.Contains("Edge Scrolling Toggle | Toggle isOn=false", panel);
            Assert.Contains("Music Slider | Slider value=3", panel);
            Assert.Contains("Sound Effects Slider | Slider value=6", panel);
        }

        [Fact]
        public void GuideTabsAnimateEnemiesAndPlayVideosAndCreditsShow()
        {
            PlayRun run = new PlayRun().Run(string.Join("\n", "wait 3", "click Guide", "show Guide Menu",
                "click Enemies Tab", "show Enemies Content", "wait 3", "show Enemies Content", "click Towers Tab",
                "click Building Video Button", "wait 1", "show Towers Content", "click Panel/Back", "click Credits",
                "show Credits Screen")).AssertClean();

            string gameplay = run.After("show Guide Menu");
            Assert.Contains("Gameplay Tab | Button interactable=false", gameplay);
            Assert.Contains("Gameplay Content", gameplay);
            // The enemies content must change over three seconds, which shows it is animated.
            Assert.NotEqual(run.After("show Enemies Content"), run.After("show Enemies Content", 2));
            Assert.Matches("VideoPlayer .*playing", run.After("show Towers Content"));
            Assert.Contains("Thank you for playing!", run.After("show Credits Screen"));
        }

        private static float Number(string text)
        {
            // Invariant culture makes the dot in printed numbers parse the same on every locale.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
