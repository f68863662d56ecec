/*
 * Keeps the in-game HUD in step with game state. Every frame it copies resources, wave, lives and
 * towers built into text, while event handlers enable the speed buttons and show the wave-complete
 * banner. The banner is instantiated from a prefab in Awake and parked 600 units above its place.
 * When a wave finishes during play it slides into view, and it slides back and deactivates after
 * four seconds or when a game starts. Both tweens run on unscaled time, so game speed does not
 * change them.
 */
using DG.Tweening;

namespace IslandDefence
{
    public class HUD : Meldelin.CBGUIComponent
    {
        protected const float WAVE_COMPLETE_SCREEN_TIME = 4;
        private static string towerCapTemplate;

        public TMPro.TextMeshProUGUI ResourceText;
        public TMPro.TextMeshProUGUI WaveText;
        public TMPro.TextMeshProUGUI LivesText;
        public TMPro.TextMeshProUGUI TowerCapText;

        public UnityEngine.UI.Button PlayButton;
        public UnityEngine.UI.Button SpeedUpButton;

        protected UnityEngine.GameObject waveCompleteScreen;

        private void Awake()
        {
            Meldelin.EventSystem.Subscribe<GameSpeedChangedEvent>(OnGameSpeedChanged, gameObject);
            Meldelin.EventSystem.Subscribe<StartGameEvent>(OnStartGame, gameObject);
            Meldelin.EventSystem.Subscribe<WaveFinishedEvent>(OnWaveFinished, gameObject);

            towerCapTemplate = "{0} / {1}";

            waveCompleteScreen = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>("Prefabs/UI/Wave Complete Screen"), transform);
            UnityEngine.RectTransform rect = waveCompleteScreen.GetComponent<UnityEngine.RectTransform>();
            // Show tweens this position to 0 and Hide tweens it back to 600.
            rect.localPosition = UnityEngine.Vector3.up * 600;
            // The banner is already at 600, so this only runs the slide-out and leaves it
            // deactivated.
            HideWaveCompleteScreen();
        }

        private void Start()
        {
            PlayButton.onClick.AddListener(() =>
            {
                Meldelin.EventSystem.Publish(new GameSpeedChangedEvent(1));
            });
            SpeedUpButton.onClick.AddListener(() =>
            {
                Meldelin.EventSystem.Publish(new GameSpeedChangedEvent(GameSpeedManager.FAST_SPEED));
            });

            // Starts in the normal-speed state: Play, which selects speed 1, is off and speed-up
            // is on.
            PlayButton.interactable = false;
            SpeedUpButton.interactable = true;
        }

        private void Update()
        {
            ResourceText.text = Player.Resources.ToString();
            // Adds one to CurrentWaveNumber and never shows less than 1, so 0 shows 1 and -1 or
            // lower also shows 1.
            WaveText.text = UnityEngine.Mathf.Max(EnemySpawnManager.CurrentWaveNumber + 1, 1).ToString();
            LivesText.text = EnemySpawnManager.LivesRemaining.ToString();
            // Shows towers built against a fixed cap of 20, for example "7 / 20".
            TowerCapText.text = string.Format(towerCapTemplate, ConstructionManager.TowersBuilt, 20);
        }

        private void OnGameSpeedChanged(GameSpeedChangedEvent e)
        {
            // Each button is disabled while its own speed is active, so only the other can be
            // pressed; for a speed matching neither, both are enabled.
            PlayButton.interactable = e.Speed != 1;
            SpeedUpButton.interactable = e.Speed != GameSpeedManager.FAST_SPEED;
        }

        private void OnStartGame(StartGameEvent e)
        {
            // Shows 250 at once instead of waiting for the next Update to read Player.Resources.
            ResourceText.text = 250.ToString();
            HideWaveCompleteScreen();
        }

        private void OnWaveFinished(WaveFinishedEvent e)
        {
            // A wave that finishes while Player.IsPlaying is false shows no banner.
            if (Player.IsPlaying)
            {
                ShowWaveCompleteScreen();
            }
        }

        private void ShowWaveCompleteScreen()
        {
            // The credit bonus is the per-wave credits scaled by the current theme's modifier and
            // rounded; for example, 100 and 1.25 would give 125.
            int creditBonus = UnityEngine.Mathf.RoundToInt(Constants.CREDITS_PER_WAVE * Constants.CREDIT_DIFFICULTY_MODIFIER[PlayerSettings.CurrentTheme]);
            // Labels are found by child name on every showing, so the prefab must keep children
            // named Completion Bonus, Resource Bonus, Total Bonus and Score Text.
            waveCompleteScreen.transform.Find("Completion Bonus").GetComponentInChildren<TMPro.TextMeshProUGUI>().text = creditBonus.ToString();
            int resourceBonus = 0;
            // Adds each placed harvester's difficulty-adjusted yield; with no harvesters the bonus
            // stays 0.
            foreach (ResourceHarvester h in ConstructionManager.PlacedHarvesters)
            {
                resourceBonus += h.DifficultyModifiedResourcesPerWave;
            }
            waveCompleteScreen.transform.Find("Resource Bonus").GetComponentInChildren<TMPro.TextMeshProUGUI>().text = resourceBonus.ToString();
            waveCompleteScreen.transform.Find("Total Bonus").GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "+" + (resourceBonus + creditBonus).ToString();
            waveCompleteScreen.transform.Find("Score Text").GetComponent<TMPro.TextMeshProUGUI>().text = Player.PlayerScore.ToString();
            // Schedules the slide-out four seconds after the banner appears.
            Meldelin.Timer.CreateTimer(gameObject, WAVE_COMPLETE_SCREEN_TIME, HideWaveCompleteScreen, null, true, true, false, false, true);
            UnityEngine.RectTransform rect = waveCompleteScreen.GetComponent<UnityEngine.RectTransform>();
            rect.DOLocalMoveY(0, 0.5f, true).SetUpdate(true);
            waveCompleteScreen.SetActive(true);
        }

        private void HideWaveCompleteScreen()
        {
            UnityEngine.RectTransform rect = waveCompleteScreen.GetComponent<UnityEngine.RectTransform>();
            // The object is deactivated only after the half-second slide-out completes.
            rect.DOLocalMoveY(600, 0.5f, true).SetUpdate(true).onComplete = () =>
            {
                waveCompleteScreen.SetActive(false);
            };
        }
    }
}
