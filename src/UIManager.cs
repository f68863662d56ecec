/*
 * Builds the game's menus, HUD, pause menu and game-over screen from prefabs and switches them on
 * and off as buttons are pressed or game events arrive. The windows live in static fields, so the
 * static pause helpers and the Steam overlay callback can reach them, and every button lambda
 * reads those fields when clicked rather than when it is set up. Awake finds the parent transforms
 * and subscribes to events before OnEnable instantiates the windows, while the options menu is
 * built only when PlayerSettingsLoadedEvent arrives. Pressing the Pause Menu button goes back
 * through GoBackCallback, a one-shot action that each forward button replaces with its own reverse
 * step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Meldelin;
using TMPro;
using Steamworks;

namespace IslandDefence
{
    /* 
     * UI Manager to handle all in-game UI interactions
     */
    public class UIManager : CBGUIComponent
    {
        #region WINDOW REFERENCES

        /// <summary>
        /// Static window references shared by the instance setup methods, the static pause helpers
        /// and the Steam overlay callback; each stays null until its Setup method has instantiated
        /// the prefab.
        /// </summary>
        protected static GameObject MainMenu;
        protected static GameObject NewGameMenu;
        protected static GameObject GuideMenu;
        protected static GameObject LeaderboardMenu;
        protected static GameObject OptionsMenu;
        protected static GameObject CommandCenterPlacementMenu;
        protected static GameObject HUD;
        protected static GameObject GameOverScreen;
        protected static GameObject PauseMenu;
        protected static GameObject CreditsMenu;

        /// <summary>
        /// Unlike the other windows, this one is not instantiated: Awake takes it from an existing
        /// "Loading Screen" child of this object.
        /// </summary>
        protected static GameObject LoadingScreen;

        /// <summary>
        /// Parent transforms found by name in Awake; the Setup methods instantiate most windows
        /// under MENU_PARENT, so Awake must run before OnEnable, as Unity's call order ensures.
        /// </summary>
        public static Transform MENU_PARENT;
        public static Transform IN_GAME_PARENT;
        /// <summary>
        /// Kept in a static field so the Steam overlay registration stays alive; Update creates it
        /// once, the first frame that Steam reports as initialized.
        /// </summary>
        protected static Callback<GameOverlayActivated_t> gameOverlayActivatedEvent;

        #endregion

        #region CONSTANTS

        /// <summary>
        /// Durations in seconds for the chained game-over timers in OnGameOver.
        /// </summary>
        protected const float SCORE_COUNTUP_TIME = 2f;
        protected const float WAVE_COUNTUP_TIME = 1f;
        protected const float ANIMATION_OFFSET_TIME = 2f;

        #endregion

        #region CALLBACKS

        /// <summary>
        /// One-shot back action run by Update when the Pause Menu button is pressed;
        /// OnGoBackCallback clears it after invoking, and buttons that navigate back themselves
        /// also set it to null so a later press does not repeat the step.
        /// </summary>
        public static UnityAction GoBackCallback { protected get; set; }

        #endregion

        /// <summary>
        /// Parents and the loading screen are looked up by child name, so renaming those children
        /// in the scene breaks these lookups.
        /// </summary>
        private void Awake()
        {
            IN_GAME_PARENT = transform.Find("In-Game");
            MENU_PARENT = transform.Find("Menu");

            LoadingScreen = transform.Find("Loading Screen").gameObject;

            EventSystem.Subscribe<StartGameEvent>(OnStartGame, this, false);
            EventSystem.Subscribe<GameOverEvent>(OnGameOver, this, false);
            EventSystem.Subscribe<ThemeUpdatedEvent>(OnThemeUpdated, this, false);
            EventSystem.Subscribe<MapGeneratedEvent>(OnMapGenerated, this, false);
            EventSystem.Subscribe<ClearEverythingEvent>(OnClearEverything, this, false);

            // The options menu depends on loaded settings, so it is built from
            // OnPlayerSettingsLoaded rather than alongside the other windows in OnEnable.
            EventSystem.Subscribe<PlayerSettingsLoadedEvent>(OnPlayerSettingsLoaded, this, false);
            EventSystem.Subscribe<GameReadyStateChangedEvent>(OnGameReadyStateChanged, this, false);
        }

        // Update is called once per frame
        void Update()
        {
            // Steam may finish initializing after this object wakes, so registration is retried
            // every frame until the callback exists.
            if(gameOverlayActivatedEvent == null && SteamManager.Initialized)
            {
                gameOverlayActivatedEvent = Callback<GameOverlayActivated_t>.Create(OnSteamOverlayOpened);
            }

            // The pause toggle runs before the back action on the same press. Example: with the
            // options menu opened from the pause menu, HandlePauseButtonPress does nothing because
            // the options menu is active, then the GoBackCallback step switches back to the pause
            // menu.
            if(Input.GetButtonDown("Pause Menu"))
            {
                HandlePauseButtonPress();
            }

            // In the main menus Player.IsPlaying is false, so HandlePauseButtonPress returns early
            // and only this back action responds to the button.
            if(GoBackCallback != null && Input.GetButtonDown("Pause Menu"))
            {
                OnGoBackCallback();
            }

            // Closes a pause menu left open once play has stopped; ClosePauseMenu also publishes a
            // game speed of 1.
            if(!Player.IsPlaying && PauseMenu.activeSelf)
            {
                ClosePauseMenu();
            }
        }

        /// <summary>
        /// Windows are created here rather than in Awake, after MENU_PARENT and the event
        /// subscriptions are in place. The main menu is the only window not hidden after setup, so
        /// it is the first screen shown.
        /// </summary>
        private void OnEnable()
        {
            SetupMainMenu();
            SetupNewGameMenu();
            SetupGuideMenu();
            SetupHUD();
            SetupLeaderboard();
            SetupGameOverScreen();
            SetupPauseMenu();
            SetupCreditsMenu();
        }

        /// <summary>
        /// The action is cleared after it runs, so a second press has nothing to invoke until a
        /// forward button sets a new one.
        /// </summary>
        private void OnGoBackCallback()
        {
            GoBackCallback.Invoke();
            GoBackCallback = null;
        }

        public static void ShowLoadingScreen()
        {
            LoadingScreen.SetActive(true);
        }

        /// <summary>
        /// Hiding is delegated to the LoadingScreen component instead of a direct SetActive(false),
        /// leaving that component to decide when the object goes inactive.
        /// </summary>
        public static void HideLoadingScreen()
        {
            LoadingScreen.GetComponent<LoadingScreen>().Hide();
        }

        #region WINDOW SETUP

        /// <summary>
        /// Each main menu button hides the main menu, shows its target window, plays a press sound
        /// and stores a GoBackCallback that reverses the same switch with a back sound.
        /// </summary>
        private void SetupMainMenu()
        {
            MainMenu = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Main Menu"), MENU_PARENT);

            MainMenu.transform.Find("New Game").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(MainMenu, NewGameMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                // Going back from New Game also publishes ClearEverythingEvent, so whatever the
                // new-game screen set up is cleared before the main menu returns.
                GoBackCallback = () =>
                {
                    EventSystem.Publish<ClearEverythingEvent>(new ClearEverythingEvent());
                    SwitchMenus(NewGameMenu, MainMenu);
                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                    GoBackCallback = null;
                };
            });

            MainMenu.transform.Find("Options").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(MainMenu, OptionsMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                GoBackCallback = () =>
                {
                    SwitchMenus(OptionsMenu, MainMenu);
                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                };
            });

            MainMenu.transform.Find("Guide").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(MainMenu, GuideMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                GoBackCallback = () =>
                {
                    SwitchMenus(GuideMenu, MainMenu);
                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                };
            });

            MainMenu.transform.Find("Leaderboard").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(MainMenu, LeaderboardMenu);
                // The leaderboard controller is told it has been reopened on every visit, not only
                // the first.
                LeaderboardMenu.GetComponent<LeaderboardPageController>().OnReopened();
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                GoBackCallback = () =>
                {
                    SwitchMenus(LeaderboardMenu, MainMenu);
                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                };
            });

            MainMenu.transform.Find("Credits").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(MainMenu, CreditsMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                GoBackCallback = () =>
                {
                    SwitchMenus(CreditsMenu, MainMenu);
                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                };
            });

            // Exit asks for confirmation through a modal; only the "Yes" action shuts Steam down
            // and quits.
            MainMenu.transform.Find("Exit").GetComponent<Button>().onClick.AddListener(() =>
            {
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                
                ModalController.ShowModal("Are you sure you want to exit?", "Yes", () =>
                {
                    if(SteamManager.Initialized)
                    {
                        SteamAPI.Shutdown();
                    }

                    // On the first exit the first-time key is stored as 1 before quitting; both
                    // branches then quit.
                    if(PlayerPrefs.GetInt(Constants.FIRST_TIME_KEY, 0) == 0)
                    {
                        PlayerPrefs.SetInt(Constants.FIRST_TIME_KEY, 1);
                        Application.Quit();
                    }
                    else
                    {
                        Application.Quit();
                    }
                },
                "No");
            });
        }

        /// <summary>
        /// The Back button does the same work as the GoBackCallback set by the main menu's New Game
        /// button, then clears that callback so the Pause Menu button does not repeat it.
        /// </summary>
        private void SetupNewGameMenu()
        {
            NewGameMenu = Instantiate(Resources.Load<GameObject>("Prefabs/UI/New Game Menu"), MENU_PARENT);

            NewGameMenu.transform.Find("Back").GetComponent<Button>().onClick.AddListener(() =>
            {
                EventSystem.Publish<ClearEverythingEvent>(new ClearEverythingEvent());
                SwitchMenus(NewGameMenu, MainMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                GoBackCallback = null;
            });

            NewGameMenu.transform.Find("Generate New Map Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                MapController.GenerateNewMap(true);
            });

            // Starting publishes StartGameEvent, which this class's OnStartGame also receives to
            // hide this menu and show the HUD, and clears the back action because gameplay has
            // begun.
            NewGameMenu.transform.Find("Start Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                EventSystem.Publish<StartGameEvent>(new StartGameEvent());
                EventSystem.Publish<FadeInGameMusicEvent>(new FadeInGameMusicEvent());
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonStart, Vector3.zero, true);
                GoBackCallback = null;
            });

            // The theme buttons only publish a step of -1 or +1; the displayed name is refreshed
            // when ThemeUpdatedEvent comes back through OnThemeUpdated.
            NewGameMenu.transform.Find("Theme Left Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                EventSystem.Publish<CycleThemeEvent>(new CycleThemeEvent(-1));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });

            NewGameMenu.transform.Find("Theme Right Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                EventSystem.Publish<CycleThemeEvent>(new CycleThemeEvent(1));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });

            // The name is set once here so the label is correct before any theme change event
            // arrives.
            UpdateThemeName();
            NewGameMenu.SetActive(false);
        }

        private void UpdateThemeName()
        {
            // PlayerSettings.CurrentTheme is used directly as an index, so it must lie within
            // THEME_DIFFICULTY_NAMES.
            NewGameMenu.transform.Find("Theme Panel").Find("Theme Name Text").GetComponent<TextMeshProUGUI>().text = Constants.THEME_DIFFICULTY_NAMES[PlayerSettings.CurrentTheme];
        }

        private void SetupLeaderboard()
        {
            LeaderboardMenu = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Leaderboard Screen"), MENU_PARENT);
            // The leaderboard's back button is wired through its controller instead of a named
            // child lookup.
            LeaderboardMenu.GetComponent<LeaderboardPageController>().BindBackButtonEvent(() =>
            {
                SwitchMenus(LeaderboardMenu, MainMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
            });
            LeaderboardMenu.SetActive(false);
        }

        /// <summary>
        /// Built from OnPlayerSettingsLoaded. Each control below is given its saved value before
        /// its listener is added; because setting a Dropdown, Toggle or Slider value raises
        /// onValueChanged, this order keeps the initial values from publishing events or playing
        /// sounds.
        /// </summary>
        private void SetupOptionsMenu()
        {
            OptionsMenu = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Options Menu"), MENU_PARENT);

            OptionsMenu.transform.Find("Panel").Find("Back").GetComponent<Button>().onClick.AddListener(() =>
            {
                // The options menu serves both the main menu and the pause menu, so Back picks its
                // destination from Player.IsPlaying when clicked.
                SwitchMenus(OptionsMenu, Player.IsPlaying ? PauseMenu : MainMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                GoBackCallback = null;
            });
            OptionsMenu.SetActive(false);

            SetupResolutionSelect();
            SetupWaterQualitySelect();
            SetupShadowSelect();
            SetupVSyncSelect();
            SetupFullscreenToggle();
            SetupEdgeScrollToggle();
            SetupMusicSlider();
            SetupSoundEffectsSlider();
            SetupCloudSelect();
        }

        /// <summary>
        /// Fills the dropdown from Screen.resolutions in order, so an option index is also an index
        /// into that array, which the listener relies on.
        /// </summary>
        private void SetupResolutionSelect()
        {
            Dropdown resolutionOptions = OptionsMenu.transform.Find("Panel").Find("Resolution Select").GetComponent<Dropdown>();
            resolutionOptions.ClearOptions();

            System.Collections.Generic.List<string> optionsList = new System.Collections.Generic.List<string>();

            int preferredResolutionIndex = 0;
            int optionIndex = 0;

            foreach(var resolution in Screen.resolutions)
            {
                // Each label reads refresh rate, then size, for example "60hz - 1920x1080".
                optionsList.Add($"{resolution.refreshRate}hz - {resolution.width}x{resolution.height}");

                // If none of the listed modes matches width, height and refresh rate, the
                // selection stays at 0; if several match, the last one wins.
                if(Screen.currentResolution.width == resolution.width && Screen.currentResolution.height == resolution.height && Screen.currentResolution.refreshRate == resolution.refreshRate)
                {
                    preferredResolutionIndex = optionIndex;
                } 

                optionIndex++;
            }

            resolutionOptions.AddOptions(optionsList);
            resolutionOptions.value = preferredResolutionIndex;
            // The starting index is published directly because assigning value above happens
            // before any listener exists.
            EventSystem.Publish<ResolutionChangedEvent>(new ResolutionChangedEvent(preferredResolutionIndex));

            resolutionOptions.onValueChanged.AddListener((int optionSelected) =>
            {
                Resolution selectedRes = Screen.resolutions[optionSelected];
                // The fullscreen flag comes from PlayerSettings rather than from the dropdown, so
                // changing resolution keeps the current fullscreen mode.
                Screen.SetResolution(selectedRes.width, selectedRes.height, PlayerSettings.Fullscreen, selectedRes.refreshRate);

                // ResolutionChangedEvent is sent from a 0.01 s timer instead of straight after
                // SetResolution, so listeners run after this handler has returned.
                Timer.CreateTimer(gameObject, 0.01f, () =>
                {
                    EventSystem.Publish<ResolutionChangedEvent>(new ResolutionChangedEvent(optionSelected));
                });

                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });
        }

        private void SetupWaterQualitySelect()
        {
            Dropdown waterQualityOptions = OptionsMenu.transform.Find("Panel").Find("Water Quality Select").GetComponent<Dropdown>();
            waterQualityOptions.ClearOptions();

            waterQualityOptions.AddOptions(new System.Collections.Generic.List<string>
            {
                "Low",
                "High",
            });

            // Option indices map to "Low" = 0 and "High" = 1; with no saved preference it starts
            // on High.
            waterQualityOptions.value = PlayerPrefs.GetInt(Constants.PREFERRED_WATER_KEY, 1);

            waterQualityOptions.onValueChanged.AddListener((int newVal) =>
            {
                EventSystem.Publish<WaterQualityChangedEvent>(new WaterQualityChangedEvent(newVal));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });
        }

        private void SetupShadowSelect()
        {
            Dropdown shadowQualityOptions = OptionsMenu.transform.Find("Panel").Find("Shadow Select").GetComponent<Dropdown>();
            shadowQualityOptions.ClearOptions();

            shadowQualityOptions.AddOptions(new System.Collections.Generic.List<string>
            {
                "Off",
                "Low",
                "Medium",
                "High"
            });

            // Indices run Off = 0 to High = 3; with no saved preference it starts on Medium.
            shadowQualityOptions.value = PlayerPrefs.GetInt(Constants.PREFERRED_SHADOW_KEY, 2);

            shadowQualityOptions.onValueChanged.AddListener((int newVal) =>
            {
                EventSystem.Publish<ShadowQualityChangedEvent>(new ShadowQualityChangedEvent(newVal));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });
        }

        private void SetupCloudSelect()
        {
            Dropdown cloudQualityOptions = OptionsMenu.transform.Find("Panel").Find("Cloud Quality Select").GetComponent<Dropdown>();
            cloudQualityOptions.ClearOptions();

            cloudQualityOptions.AddOptions(new System.Collections.Generic.List<string>
            {
                "Off",
                "Shadow Only",
                "On"
            });

            // Indices are Off = 0, Shadow Only = 1, On = 2; with no saved preference clouds start
            // On.
            cloudQualityOptions.value = PlayerPrefs.GetInt(Constants.PREFERRED_CLOUD_KEY, 2);

            cloudQualityOptions.onValueChanged.AddListener((int newVal) =>
            {
                EventSystem.Publish<CloudQualityChangedEvent>(new CloudQualityChangedEvent(newVal));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });
        }

        private void SetupVSyncSelect()
        {
            Toggle vSyncToggle = OptionsMenu.transform.Find("Panel").Find("VSync Toggle").GetComponent<Toggle>();
            // A saved 1, or no saved value, turns the toggle on; any other stored value turns it
            // off.
            vSyncToggle.isOn = (PlayerPrefs.GetInt(Constants.PREFERRED_VSYNC_KEY, 1) == 1);

            vSyncToggle.onValueChanged.AddListener((newVal) =>
            {
                EventSystem.Publish<VSyncChangedEvent>(new VSyncChangedEvent(newVal));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });
        }

        private void SetupFullscreenToggle()
        {
            Toggle fullscreenToggle = OptionsMenu.transform.Find("Panel").Find("Fullscreen Toggle").GetComponent<Toggle>();
            fullscreenToggle.isOn = PlayerSettings.Fullscreen;

            fullscreenToggle.onValueChanged.AddListener((newVal) =>
            {
                EventSystem.Publish<FullscreenChangedEvent>(new FullscreenChangedEvent(newVal));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });
        }

        private void SetupEdgeScrollToggle()
        {
            Toggle edgeScrollToggle = OptionsMenu.transform.Find("Panel").Find("Edge Scrolling Toggle").GetComponent<Toggle>();
            edgeScrollToggle.isOn = PlayerSettings.EdgeScrolling;

            edgeScrollToggle.onValueChanged.AddListener((newVal) =>
            {
                EventSystem.Publish<EdgeScrollingUpdatedEvent>(new EdgeScrollingUpdatedEvent(newVal));
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            });
        }

        private void SetupMusicSlider()
        {
            Slider musicSlider = OptionsMenu.transform.Find("Panel").Find("Music Slider").GetComponent<Slider>();
            // Stored volume is a fraction scaled to the slider's range and rounded. Example: with
            // maxValue 10 and a volume of 0.73, the slider starts at 7.
            musicSlider.value = Mathf.Round(PlayerSettings.MusicVolume * musicSlider.maxValue);

            musicSlider.onValueChanged.AddListener((newVal) =>
            {
                // The listener sends normalizedValue, not the raw slider value: with minValue 0
                // and maxValue 10, a slider at 7 publishes 0.7.
                EventSystem.Publish<MusicVolumeChangedEvent>(new MusicVolumeChangedEvent(musicSlider.normalizedValue));
                SoundEffectManager.PlaySound(SoundEffectName.UISliderMove, Vector3.zero, true);
            });
        }

        private void SetupSoundEffectsSlider()
        {
            Slider soundEffectsSlider = OptionsMenu.transform.Find("Panel").Find("Sound Effects Slider").GetComponent<Slider>();
            // Same scaling as the music slider: fraction times maxValue, rounded to the nearest
            // step.
            soundEffectsSlider.value = Mathf.Round(PlayerSettings.SoundEffectVolume * soundEffectsSlider.maxValue);

            soundEffectsSlider.onValueChanged.AddListener((newVal) =>
            {
                EventSystem.Publish<SoundEffectVolumeChangedEvent>(new SoundEffectVolumeChangedEvent(soundEffectsSlider.normalizedValue));
                SoundEffectManager.PlaySound(SoundEffectName.UISliderMove, Vector3.zero, true);
            });
        }

        /// <summary>
        /// The guide's own Back button returns to the main menu but leaves GoBackCallback as it
        /// was.
        /// </summary>
        private void SetupGuideMenu()
        {
            GuideMenu = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Guide Menu"), MENU_PARENT);

            GuideMenu.transform.Find("Panel").Find("Back").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(GuideMenu, MainMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
            });

            GuideMenu.SetActive(false);
        }

        private void SetupCreditsMenu()
        {
            CreditsMenu = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Credits Screen"), MENU_PARENT);

            CreditsMenu.transform.Find("Back").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(CreditsMenu, MainMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
            });

            CreditsMenu.SetActive(false);
        }

        private void SetupHUD()
        {
            // The HUD stays hidden until OnStartGame shows it, and OnGameOver and the pause menu's
            // Main Menu action hide it again.
            HUD = Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD"), MENU_PARENT);
            HUD.SetActive(false);
        }

        private void SetupGameOverScreen()
        {
            // Both game-over buttons start non-interactable inside OnGameOver and are enabled only
            // at the end of its timer chain.
            GameOverScreen = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Game Over Menu"), MENU_PARENT);

            GameOverScreen.transform.Find("Retry Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                RetryFromGameOver();
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonStart, Vector3.zero, true);
            });

            GameOverScreen.transform.Find("Main Menu Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                ReturnToMainMenu();
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
            });

            GameOverScreen.SetActive(false);
        }

        /// <summary>
        /// Hides first, then shows, so passing the same object for both leaves it active.
        /// </summary>
        private void SwitchMenus(GameObject from, GameObject to)
        {
            from.SetActive(false);
            to.SetActive(true);
        }

        /// <summary>
        /// Parented to this object rather than MENU_PARENT. Resume and Options are immediate, while
        /// Restart and Main Menu go through a confirmation modal.
        /// </summary>
        private void SetupPauseMenu()
        {
            PauseMenu = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Pause Menu"), transform);

            PauseMenu.transform.Find("Resume Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                ClosePauseMenu();
                SoundEffectManager.PlaySound(SoundEffectName.Pause, Vector3.zero, true);
            });

            PauseMenu.transform.Find("Options Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchMenus(PauseMenu, OptionsMenu);
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                // Options opened from the pause menu store a back action to the pause menu, which
                // Update runs on the next Pause Menu press.
                GoBackCallback = () =>
                {
                    SwitchMenus(OptionsMenu, PauseMenu);
                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                };
            });

            PauseMenu.transform.Find("Restart Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                ModalController.ShowModal("If you restart the game, your current score will be saved and you will restart from Wave 1.", "Restart", () =>
                {
                    // The current wave and score are published as a possible high score before the
                    // clear events reset the game.
                    EventSystem.Publish<UpdateHighScoreEvent>(new UpdateHighScoreEvent(EnemySpawnManager.CurrentWaveNumber, Player.PlayerScore));

                    EventSystem.Publish<ClearEverythingEvent>(new ClearEverythingEvent());
                    EventSystem.Publish<ClearEverythingEvent>(new ClearEverythingEvent());

                    EventSystem.Publish<RestartInGameMusicEvent>(new RestartInGameMusicEvent());

                    ClosePauseMenu();

                    // StartGameEvent is sent from a 0.01 s timer, so it goes out after this
                    // confirm action has finished publishing the clear and music events and
                    // closing the pause menu.
                    Timer.CreateTimer(gameObject, 0.01f, () =>
                    {
                        EventSystem.Publish<StartGameEvent>(new StartGameEvent());
                    });

                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonStart, Vector3.zero, true);
                },
                "Cancel");
            });

            PauseMenu.transform.Find("Main Menu Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                ModalController.ShowModal("If you end the game now, your score will be saved, but all other progress will be lost.", "Confirm", () =>
                {
                    // Same high-score publication as Restart, but the game then returns to the
                    // main menu instead of starting again.
                    EventSystem.Publish<UpdateHighScoreEvent>(new UpdateHighScoreEvent(EnemySpawnManager.CurrentWaveNumber, Player.PlayerScore));

                    EventSystem.Publish<ClearEverythingEvent>(new ClearEverythingEvent());
                    EventSystem.Publish<StartMenuMusicEvent>(new StartMenuMusicEvent());

                    EventSystem.Publish<ResetCameraEvent>(new ResetCameraEvent());

                    // The HUD is hidden directly here, since the main menu is shown through
                    // SwitchMenus from the pause menu.
                    HUD.SetActive(false);
                    SwitchMenus(PauseMenu, MainMenu);

                    SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true);
                },
                "Cancel");
            });

            PauseMenu.SetActive(false);
        }

        /// <summary>
        /// Ignored outside gameplay or while a modal is open. With neither the pause nor the
        /// options menu showing, it sets the paused speed and opens the pause menu; with the pause
        /// menu showing, it closes it. When only the options menu is open, neither branch runs.
        /// </summary>
        private static void HandlePauseButtonPress()
        {
            if(!Player.IsPlaying || ModalController.ModalOpen)
            {
                return;
            }

            if(!PauseMenu.activeSelf && !OptionsMenu.activeSelf)
            {
                EventSystem.Publish<GameSpeedChangedEvent>(new GameSpeedChangedEvent(GameSpeedManager.PAUSED_SPEED));
                OpenPauseMenu();
            }
            else if (PauseMenu.activeSelf)
            {
                ClosePauseMenu();
                // ClosePauseMenu has already published a speed of 1, so this sends the same speed
                // again.
                EventSystem.Publish<GameSpeedChangedEvent>(new GameSpeedChangedEvent(1f));
            }
        }

        /// <summary>
        /// Only shows the window; callers publish the paused game speed themselves.
        /// </summary>
        private static void OpenPauseMenu()
        {
            PauseMenu.SetActive(true);
        }

        /// <summary>
        /// Always publishes a game speed of 1, even if the menu was already hidden, so every caller
        /// (game start, game over, clear-everything, resume) also resets the game speed.
        /// </summary>
        private static void ClosePauseMenu()
        {
            PauseMenu.SetActive(false);
            EventSystem.Publish<GameSpeedChangedEvent>(new GameSpeedChangedEvent(1f));
        }

        #endregion

        #region EVENT HOOKS

        /// <summary>
        /// Hides the new-game menu and shows the HUD, then publishes StartWaveEvent from a 0.01 s
        /// timer so the wave starts after this handler returns.
        /// </summary>
        private void OnStartGame(StartGameEvent e)
        {
            NewGameMenu.SetActive(false);
            HUD.SetActive(true);
            ClosePauseMenu();

            Timer.CreateTimer(gameObject, 0.01f, () =>
           {
               EventSystem.Publish<StartWaveEvent>(new StartWaveEvent());
           });
        }

        /// <summary>
        /// Shows the game-over screen and plays its animation from the start, then reveals results
        /// through chained timers. They are created in reverse order so each one can capture the
        /// next; only the last one created starts itself.
        /// </summary>
        private void OnGameOver(GameOverEvent e)
        {
            HUD.SetActive(false);
            ClosePauseMenu();
            GameOverScreen.SetActive(true);
            GameOverScreen.GetComponent<Animator>().Play(0);

            TextMeshProUGUI waveText = GameOverScreen.transform.Find("Wave Reached").GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI scoreText = GameOverScreen.transform.Find("Final Score").GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI mapText = GameOverScreen.transform.Find("Map ID").GetComponent<TextMeshProUGUI>();

            GameObject newRecordPanel = GameOverScreen.transform.Find("New Record Panel").gameObject;

            // Wave and score are blanked and the record panel hidden so values from a previous
            // game are not shown while the animation plays.
            waveText.text = string.Empty;
            scoreText.text = string.Empty;
            mapText.text = MapGenerator.Seed.ToString();
            newRecordPanel.SetActive(false);

            Button retryButton = GameOverScreen.transform.Find("Retry Button").GetComponent<Button>();
            Button mainMenuButton = GameOverScreen.transform.Find("Main Menu Button").GetComponent<Button>();

            mainMenuButton.interactable = false;
            retryButton.interactable = false;

            Timer buttonTimer = Timer.CreateTimer(gameObject, ANIMATION_OFFSET_TIME, () =>
            {
                retryButton.interactable = true;
                mainMenuButton.interactable = true;
            },
            null, false);

            // Counts the score up over 2 s, flooring the product of the score and nt, so it never
            // overshoots; the completion action writes the exact score. The record panel shows
            // when the score equals or beats the saved high score for the current theme.
            Timer scoreCountupTimer = Timer.CreateTimer(gameObject, SCORE_COUNTUP_TIME, () =>
           {
               scoreText.text = Player.PlayerScore.ToString();
               newRecordPanel.SetActive(Player.PlayerScore >= PlayerSettings.HighScores[PlayerSettings.CurrentTheme]);
               buttonTimer.StartTimer(true);
           },
           (t, nt) =>
           {
               scoreText.text = Mathf.FloorToInt(Player.PlayerScore * nt).ToString();
           },
           false);

            // Adds a 1 s pause between the end of the wave count and the start of the score count.
            Timer countupDelayTimer = Timer.CreateTimer(gameObject, 1f, () =>
           {
               scoreCountupTimer.StartTimer(true);
           },
           null, false);

            // Same count-up for the wave over 1 s. Example: at wave 12, the text reads 6 when nt
            // is 0.5.
            Timer waveCountupTimer = Timer.CreateTimer(gameObject, WAVE_COUNTUP_TIME, () =>
            {
                waveText.text = EnemySpawnManager.CurrentWaveNumber.ToString();
                countupDelayTimer.StartTimer(true);
            },
            (t, nt) =>
            {
                waveText.text = Mathf.FloorToInt(EnemySpawnManager.CurrentWaveNumber * nt).ToString();
            },
            false);

            // Starts the chain after the 2 s animation offset. From here the buttons unlock after
            // about 2 + 1 + 1 + 2 + 2 = 8 seconds.
            Timer.CreateTimer(gameObject, ANIMATION_OFFSET_TIME, () =>
            {
                waveCountupTimer.StartTimer(true);
            });
        }

        private void OnThemeUpdated(ThemeUpdatedEvent e)
        {
            UpdateThemeName();
        }

        private void OnGameReadyStateChanged(GameReadyStateChangedEvent e)
        {
            // A game can only start on a map with a complete enemy route.
            NewGameMenu.transform.Find("Start Button").GetComponent<Button>().interactable = e.CanStartGame;
        }

        private void OnMapGenerated(MapGeneratedEvent e)
        {
            // Keeps the map code field showing the seed of the map just generated.
            NewGameMenu.transform.Find("Map Code Input").GetComponent<TMP_InputField>().text = MapGenerator.Seed.ToString();
        }

        private void OnClearEverything(ClearEverythingEvent e)
        {
            // Clearing the game closes any open pause menu and restores a game speed of 1.
            ClosePauseMenu();
        }

        /// <summary>
        /// The only place the options menu is built, so it exists only after settings have been
        /// loaded.
        /// </summary>
        private void OnPlayerSettingsLoaded(PlayerSettingsLoadedEvent e)
        {
            SetupOptionsMenu();
        }

        #endregion

        #region BUTTON CALLBACKS

        /// <summary>
        /// Leaves the game-over screen for the main menu; unlike the pause menu's Main Menu action,
        /// it publishes no high-score update.
        /// </summary>
        private void ReturnToMainMenu()
        {
            EventSystem.Publish<ClearEverythingEvent>(new ClearEverythingEvent());
            EventSystem.Publish<StartMenuMusicEvent>(new StartMenuMusicEvent());

            EventSystem.Publish<ResetCameraEvent>(new ResetCameraEvent());
            SwitchMenus(GameOverScreen, MainMenu);
        }

        /// <summary>
        /// Unlike Restart in the pause menu, StartGameEvent is published directly, right after the
        /// clear and music events.
        /// </summary>
        private void RetryFromGameOver()
        {
            EventSystem.Publish<ClearEverythingEvent>(new ClearEverythingEvent());
            EventSystem.Publish<RestartInGameMusicEvent>(new RestartInGameMusicEvent());

            GameOverScreen.SetActive(false);

            EventSystem.Publish<StartGameEvent>(new StartGameEvent());
        }

        #endregion

        #region CALLBACKS

        /// <summary>
        /// Runs for every overlay callback without reading the event's fields. During play with the
        /// pause menu closed, it publishes the paused speed and then goes through
        /// HandlePauseButtonPress, which opens the pause menu unless the options menu or a modal is
        /// open.
        /// </summary>
        protected static void OnSteamOverlayOpened(GameOverlayActivated_t e)
        {
            if(Player.IsPlaying && !PauseMenu.activeSelf)
            {
                EventSystem.Publish<GameSpeedChangedEvent>(new GameSpeedChangedEvent(GameSpeedManager.PAUSED_SPEED));
                HandlePauseButtonPress();
            }
        }

        #endregion
    }
}
