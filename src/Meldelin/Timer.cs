using UnityEngine;
using UnityEngine.Events;

namespace Meldelin
{
    /// <summary>
    /// Called each frame a timer runs with the seconds elapsed and the elapsed share of the
    /// timeout (0 to 1).
    /// </summary>
    public delegate void UpdateCallback(float elapsed, float normalised);

    /// <summary>
    /// Component that counts up to Timeout in game time (or real time), reporting progress each
    /// frame and calling a completion callback when the time is reached.
    /// </summary>
    public class Timer : MonoBehaviour
    {
        /// <summary>
        /// Seconds from start to completion. A change applies to the running count.
        /// </summary>
        public float Timeout { get; set; }

        /// <summary>
        /// True while the timer is counting.
        /// </summary>
        public bool IsTiming { get; protected set; }

        /// <summary>
        /// Time.frameCount of the frame the timer last completed, or -1 if it never has.
        /// </summary>
        public int TimerFinishedFrame { get; protected set; } = -1;

        protected UnityAction onComplete;
        protected UpdateCallback onUpdate;
        protected bool destroyOnComplete;
        protected bool repeating;
        protected bool destroyOwnerOnComplete;
        protected bool unscaledTime;
        protected float elapsed;

        /// <summary>
        /// Adds a timer component to owner and returns it.
        /// </summary>
        /// <param name="owner">The GameObject the timer is added to.</param>
        /// <param name="timeout">Seconds until completion.</param>
        /// <param name="onComplete">Called each time the timeout is reached.</param>
        /// <param name="onUpdate">Called every frame the timer runs, with elapsed and normalised time.</param>
        /// <param name="startImmediately">Start counting now; otherwise wait for StartTimer.</param>
        /// <param name="destroyOnComplete">Destroy this timer component once it completes.</param>
        /// <param name="repeating">Start again from zero after each completion.</param>
        /// <param name="destroyOwnerOnComplete">Destroy the owner GameObject once the timer completes.</param>
        /// <param name="unscaledTime">Count real time (Time.unscaledDeltaTime), unaffected by game speed.</param>
        public static Timer CreateTimer(GameObject owner, float timeout, UnityAction onComplete, UpdateCallback onUpdate = null,
                                        bool startImmediately = true, bool destroyOnComplete = false, bool repeating = false,
                                        bool destroyOwnerOnComplete = false, bool unscaledTime = false)
        {
            Timer timer = owner.AddComponent<Timer>();
            timer.Timeout = timeout;
            timer.onComplete = onComplete;
            timer.onUpdate = onUpdate;
            timer.destroyOnComplete = destroyOnComplete;
            timer.repeating = repeating;
            timer.destroyOwnerOnComplete = destroyOwnerOnComplete;
            timer.unscaledTime = unscaledTime;

            if (startImmediately)
            {
                timer.StartTimer();
            }

            return timer;
        }

        /// <summary>
        /// Starts counting from zero. With doNotRestartIfRunning a timer that is already running
        /// keeps its count.
        /// </summary>
        public void StartTimer(bool doNotRestartIfRunning = false)
        {
            if (IsTiming && doNotRestartIfRunning)
            {
                return;
            }

            elapsed = 0f;
            IsTiming = true;
        }

        /// <summary>
        /// Stops counting; nothing more is called until the timer is started again.
        /// </summary>
        public void StopTimer()
        {
            IsTiming = false;
        }

        private void Update()
        {
            if (!IsTiming)
            {
                return;
            }

            elapsed += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            // The reported time never passes the timeout, so the normalised value stays within
            // 0 to 1 even when the last frame overshoots.
            float reported = Mathf.Min(elapsed, Timeout);
            if (onUpdate != null)
            {
                onUpdate(reported, Timeout > 0f ? reported / Timeout : 1f);
            }

            // onUpdate may have stopped or restarted the timer.
            if (!IsTiming || elapsed < Timeout)
            {
                return;
            }

            // The timer counts as finished (or already restarted, when repeating) before
            // onComplete runs, so the callback can restart it with StartTimer and read
            // TimerFinishedFrame.
            TimerFinishedFrame = Time.frameCount;
            if (repeating)
            {
                elapsed = 0f;
            }
            else
            {
                IsTiming = false;
            }

            if (onComplete != null)
            {
                onComplete();
            }

            // A timer restarted by its own callback is kept.
            if (IsTiming)
            {
                return;
            }

            if (destroyOwnerOnComplete)
            {
                Destroy(gameObject);
            }
            else if (destroyOnComplete)
            {
                Destroy(this);
            }
        }
    }
}
