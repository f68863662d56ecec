// Stand-in for the Unity engine's particle system (UnityEngine.ParticleSystem and its modules): a clock that
// emits for its duration (or forever when looping), lets the last particles live out their lifetime after a
// stop, then runs the stop action. No particles are simulated.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemStopAction
    {
        None = 0,
        Disable = 1,
        Destroy = 2,
        Callback = 3
    }

    public sealed class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> running = new List<ParticleSystem>();

        [SerializeField]
        private bool playOnAwake = true;
        [SerializeField]
        private float duration = 5f;
        [SerializeField]
        private bool loop = true;
        [SerializeField]
        private float startLifetime = 5f;
        [SerializeField]
        private ParticleSystemStopAction stopAction = ParticleSystemStopAction.None;
        [SerializeField]
        private float rateOverTime = 10f;

        /// <summary>Emitting new particles.</summary>
        [NonSerialized]
        private bool emitting;
        /// <summary>Emitting, or particles still alive after emission ended.</summary>
        [NonSerialized]
        private bool alive;
        /// <summary>Stop was called: no longer counts as playing while the last particles fade.</summary>
        [NonSerialized]
        private bool stopCalled;
        /// <summary>Seconds since Play.</summary>
        [NonSerialized]
        private float time;
        /// <summary>Seconds the last particles still live after emission ended.</summary>
        [NonSerialized]
        private float fadeLeft;
        /// <summary>Stopped while its object was being activated, before its own OnEnable: no play on awake.</summary>
        [NonSerialized]
        private bool skipAutoPlay;

        static ParticleSystem()
        {
            Host.Register(FramePhase.Clocks, Step);
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get { return system.duration; }
                set { system.duration = value; }
            }

            public bool loop
            {
                get { return system.loop; }
                set { system.loop = value; }
            }

            public float startLifetime
            {
                get { return system.startLifetime; }
                set { system.startLifetime = value; }
            }

            public ParticleSystemStopAction stopAction
            {
                get { return system.stopAction; }
                set { system.stopAction = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>Particles a second (the engine's MinMaxCurve, used here only as a constant).</summary>
            public float rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.StartPlaying();
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.StopPlaying(stopBehavior);
            }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        private void StartPlaying()
        {
            if (destroyed || !gameObject.InScene || !gameObject.activeInHierarchy || emitting)
            {
                return;
            }
            emitting = true;
            alive = true;
            stopCalled = false;
            time = 0f;
            fadeLeft = 0f;
            if (!running.Contains(this))
            {
                running.Add(this);
            }
        }

        private void StopPlaying(ParticleSystemStopBehavior stopBehavior)
        {
            if (!alive)
            {
                // The engine starts a play-on-awake system before the scripts of the hierarchy wake, so a script
                // that stops it from its Awake keeps it from playing.
                if (playOnAwake && !enableCalled && !destroyed && gameObject.InScene && gameObject.activeInHierarchy)
                {
                    skipAutoPlay = true;
                }
                return;
            }
            stopCalled = true;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                Finish();
            }
            else if (emitting)
            {
                emitting = false;
                fadeLeft = startLifetime;
            }
        }

        /// <summary>The last particle is gone: the system is stopped and its stop action runs.</summary>
        private void Finish()
        {
            emitting = false;
            alive = false;
            running.Remove(this);
            switch (stopAction)
            {
                case ParticleSystemStopAction.Disable:
                    gameObject.SetActive(false);
                    break;
                case ParticleSystemStopAction.Destroy:
                    Destroy(gameObject);
                    break;
                case ParticleSystemStopAction.Callback:
                    Host.SendMessage(gameObject, "OnParticleSystemStopped");
                    break;
            }
        }

        /// <summary>Deactivation clears the system without running its stop action.</summary>
        private void Clear()
        {
            emitting = false;
            alive = false;
            stopCalled = false;
            running.Remove(this);
        }

        private void OnEnable()
        {
            if (playOnAwake && !skipAutoPlay)
            {
                StartPlaying();
            }
            skipAutoPlay = false;
        }

        private void OnDisable()
        {
            Clear();
        }

        /// <summary>The particle clock: game time, so a paused game freezes the particles.</summary>
        private static void Step()
        {
            float dt = Time.deltaTime;
            foreach (ParticleSystem system in running.ToArray())
            {
                if (system.destroyed || system.gameObject.destroyed || !system.alive)
                {
                    running.Remove(system);
                    continue;
                }
                if (system.emitting)
                {
                    system.time += dt;
                    if (!system.loop && system.time >= system.duration)
                    {
                        system.emitting = false;
                        system.fadeLeft = system.startLifetime - (system.time - system.duration);
                    }
                }
                else
                {
                    system.fadeLeft -= dt;
                }
                if (!system.emitting && system.fadeLeft <= 0f)
                {
                    system.Finish();
                }
            }
        }

        public override string ToString()
        {
            string state = !alive ? "stopped" : emitting ? "playing" : stopCalled ? "stopping" : "ending";
            return "ParticleSystem " + state + (alive && emitting ? " " + rateOverTime.ToString("0.##", CultureInfo.InvariantCulture) + "/s" : "");
        }
    }
}
