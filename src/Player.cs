using UnityEngine;
using Meldelin;

namespace IslandDefence {

    public class Player : LANBEVIAGameObject {
        public static int PlayerScore { get; protected set; }
        /// <summary>
        /// How many resources does the player have.
        /// </summary>
        /// <value> Number of resources. </value>
        public static int Resources { get; protected set; }

        /// <summary>
        /// Is the player currently playing.
        /// </summary>
        /// <value>True if yes, false if no.</value>
        public static bool IsPlaying { get; protected set; }

        /// <summary>
        /// When running the game in editor, this number represents the last wave the player will play. Changing this number will
        /// override the hardcoded in code value and will take precedence.
        /// </summary>
        /// <value> Number of waves before final boss fight. </value>
        public static int WaveOverride {
            get; set;
        }

        void Awake() {
            // Subscribing to interested events
            EventSystem.Subscribe<StartGameEvent>(OnGameStarted, this);
            EventSystem.Subscribe<GameOverEvent>(OnGameOver, this);
            EventSystem.Subscribe<ClearEverythingEvent>(OnClearEverything, this);
            EventSystem.Subscribe<WaveFinishedEvent>(OnWaveComplete, this);
        }

        void OnGameStarted(StartGameEvent e) {
            // Starting a game tops credits up to 250 but never lowers them. A balance above that
            // carries over unless ClearEverythingEvent has reset it to zero.
            if (Resources < 250) {
                Resources = 250;
            }
            PlayerScore = 0;
            IsPlaying = true;
        }

        void OnGameOver(GameOverEvent e) {
            // Cleared before the high score is published, so payments or charges arriving after
            // game over are ignored.
            IsPlaying = false;
            EventSystem.Publish(new UpdateHighScoreEvent(EnemySpawnManager.CurrentWaveNumber, PlayerScore));
        }

        void OnClearEverything(ClearEverythingEvent e) {
            PlayerScore = 0;
            Resources = 0;
            IsPlaying = false;
        }

        void OnWaveComplete(WaveFinishedEvent e) {
            // The payout is rounded to the nearest whole credit. For example, 100 credits per wave
            // with a theme modifier of 1.5 pays 150. CurrentTheme must index within
            // CREDIT_DIFFICULTY_MODIFIER.
            AddResources(Mathf.RoundToInt(Constants.CREDITS_PER_WAVE * Constants.CREDIT_DIFFICULTY_MODIFIER[PlayerSettings.CurrentTheme]));
        }

        /// <summary>
        /// Checks if the player can afford to pay the requested amount.
        /// </summary>
        /// <param name="amount"> The amount to be checked against. </param>
        /// <returns> True if yes, false if not. </returns>
        public static bool CanAfford(int amount) {
            return amount <= Resources;
        }

        /// <summary>
        /// Adds an amount of resources to the player.
        /// </summary>
        /// <param name="amount"> The amount of resources to be added. </param>
        public static void AddResources(int amount) {
            // Credits only change while a game is running, and amounts added before start or after
            // game over are dropped.
            if (IsPlaying) {
                Resources += amount;
            }
        }

        /// <summary>
        /// Removes an amount of resources from the player, should one exist.
        /// </summary>
        /// <param name="amount"> The amount to be removed. </param>
        public static void RemoveResources(int amount) {
            // Sometimes certain items can still try to remove items after the game has ended,  skip if this happens 
            if (!IsPlaying) {
                return;
            }
            // Protect against taking more money than was available
            if (amount > Resources ) {
                // Overdrafts throw instead of clamping and leave the balance unchanged, so callers
                // should check CanAfford first.
                throw new UnityException("Tried to remove more resources than were available: " + amount + ", available: " + Resources);
            }

            Resources -= amount;
        }

        public static void AddScore(int amount) {
            // Scaled by the theme modifier and rounded, so 10 points at a modifier of 1.5 adds 15.
            // Unlike credits, score is added even when no game is running.
            PlayerScore += Mathf.RoundToInt(amount * Constants.SCORE_MODIFIERS[PlayerSettings.CurrentTheme]);
        }
    }
}
