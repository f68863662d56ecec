/*
 * Steps every Animatable through its paired sprite and score text once per second of real time,
 * wrapping to the first pair after the last. Start sets each to its first pair, and Update adds
 * unscaled time, so cycling goes on while game time is paused or sped up.
 */
namespace IslandDefence
{
    public class GuideMenuEnemyAnimator : Meldelin.CBGUIComponent
    {
        [System.Serializable]
        public class Animatable
        {
            public UnityEngine.UI.Image TargetImage;
            public TMPro.TextMeshProUGUI TargetText;
            public UnityEngine.Sprite[] Sprites;
            public string[] Scores;
            private int index;

            public void Initialise()
            {
                // Starts at -1 so that the Cycle call below lands on entry 0.
                index = -1;
                Cycle();
            }

            public void Cycle()
            {
                // Repeat wraps the index into 0..Length-1, so with three sprites 2 becomes 0;
                // Scores is read with the same index, so it needs at least as many entries as
                // Sprites.
                index = (int)UnityEngine.Mathf.Repeat(index + 1, Sprites.Length);
                TargetImage.sprite = Sprites[index];
                TargetText.text = Scores[index];
            }
        }

        private const float CYCLE_TIMEOUT = 1;
        public Animatable[] Animatables;
        private float timeout;

        private void Start()
        {
            foreach (Animatable animatable in Animatables)
            {
                animatable.Initialise();
            }
            timeout = 0;
        }

        private void Update()
        {
            timeout += UnityEngine.Time.unscaledDeltaTime;
            if (timeout >= CYCLE_TIMEOUT)
            {
                // Subtracting keeps the leftover time, so a frame that reaches 1.2 s leaves 0.2 s
                // toward the next cycle.
                timeout -= CYCLE_TIMEOUT;
                foreach (Animatable animatable in Animatables)
                {
                    animatable.Cycle();
                }
            }
        }
    }
}
