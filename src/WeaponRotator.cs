/*
 * Turns a turret toward Target, both axes at RotationSpeed degrees per second: yaw about the world
 * vertical, and pitch locally within limits. It sets InPosition when both axes are within
 * IN_RANGE_ANGLE_LIMIT of the aim. With no target and IdleAnimate on, an idle timer moves a hidden
 * idle point to random spots around the turret, which the turret slowly tracks; aiming at that
 * point never counts as in position. Weapon sets Target and reads InPosition every frame.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    public class WeaponRotator : LANBEVIAGameObject
    {
        /// <summary>
        /// Degrees of error still counted as aimed.
        /// </summary>
        public const float IN_RANGE_ANGLE_LIMIT = 5f;
        /// <summary>
        /// Idle waits are drawn between this and MAX_IDLE_TIME.
        /// </summary>
        public const float MIN_IDLE_TIME = 3f;
        public const float MAX_IDLE_TIME = 5f;

        /// <summary>
        /// Degrees per second, applied through MoveTowards on Euler angles.
        /// </summary>
        public float RotationSpeed;

        /// <summary>
        /// Limits on local pitch in signed degrees, because pitch is normalised to that form before
        /// clamping.
        /// </summary>
        public float MaxPitchAngle;
        public float MinPitchAngle;

        public Transform YawAxis;
        public Transform PitchAxis;

        public bool InPosition { get; protected set; }

        public Transform Target { get; set; }

        /// <summary>
        /// Read only in Awake, so changing it later has no effect.
        /// </summary>
        public bool IdleAnimate = true;
        protected Timer idleTimer;
        protected Transform idleTarget;

        // MonoBehaviour functions
        private void Awake()
        {
            if(IdleAnimate)
            {
                // Only created when IdleAnimate is set; without them the turret holds still
                // when it has no target.
                idleTimer = Timer.CreateTimer(this.gameObject, MIN_IDLE_TIME, OnIdleTimerFinished, null, true);
                // Parented to the rotator's parent so that yawing does not carry the point around.
                // It starts 10 units straight ahead.
                idleTarget = new GameObject("Idle Target").transform;
                idleTarget.SetParent(this.transform.parent);
                idleTarget.position = this.transform.position + this.transform.forward * 10f;
            }
        }

        private void Update()
        {
            if(Target == null || YawAxis == null)
            {
                // With no target the turret keeps turning toward the idle point while the timer
                // runs, and only holds still and reports not aimed once it stops (at once when it
                // does not idle-animate).
                if(idleTimer == null || !idleTimer.IsTiming)
                {
                    // Each restart draws a fresh wait between 3 and 5.
                    if (idleTimer != null) RestartIdleTimer();

                    InPosition = false;
                    return;
                }
            }

            // Parking the idle point on the target means that, once the target is lost, the turret
            // keeps facing its last position until the idle timer next fires.
            if (Target != null && idleTimer != null)
            {
                idleTimer.StopTimer();
                idleTarget.position = Target.position;
            }

            UpdateYaw();
            UpdatePitch();
            UpdateInPosition();
        }

        // protected functions

        private void UpdateYaw()
        {
            if (YawAxis == null) return;

            // Reached with no Target only while the idle timer runs, so idleTarget exists then.
            var target = Target;
            if (target == null) target = idleTarget;

            Vector3 yaw = YawAxis.rotation.eulerAngles;
            // The direction is taken from the rotator's own position, not from the yaw axis.
            Vector3 lookAtRot = Quaternion.LookRotation(target.position - this.transform.position, Vector3.up).eulerAngles;

            // Turns the short way round: yaw 350 and goal 10 differ by 340, so the goal becomes
            // 370 and the turret turns 20 degrees through 360.
            if (Mathf.Abs(lookAtRot.y - yaw.y) > 180f)
            {
                if (lookAtRot.y > yaw.y)
                {
                    lookAtRot.y -= 360f;
                }
                else
                {
                    lookAtRot.y += 360f;
                }
            }

            // Only world yaw is kept, so the yaw axis never tilts.
            YawAxis.rotation = Quaternion.Euler(0f, Mathf.MoveTowards(yaw.y, lookAtRot.y, Time.deltaTime * RotationSpeed), 0f);
        }

        private void UpdatePitch()
        {
            if (PitchAxis == null) return;

            var target = Target;
            if (target == null) target = idleTarget;

            Vector3 localRot = PitchAxis.localRotation.eulerAngles;
            // Compares the axis's local pitch with a look angle taken in world space.
            Vector3 lookAtRot = Quaternion.LookRotation(target.position - this.transform.position, Vector3.up).eulerAngles;

            if (Mathf.Abs(lookAtRot.x - localRot.x) > 180f)
            {
                if (lookAtRot.x > localRot.x)
                {
                    lookAtRot.x -= 360f;
                }
                else
                {
                    lookAtRot.x += 360f;
                }
            }

            float newLocalRot = Mathf.MoveTowards(localRot.x, lookAtRot.x, Time.deltaTime * RotationSpeed);
            // Converts to signed degrees so the clamp works; for example, 350 becomes -10.
            if (newLocalRot > 180f) newLocalRot -= 360f;

            newLocalRot = Mathf.Clamp(newLocalRot, MinPitchAngle, MaxPitchAngle);

            PitchAxis.localRotation = Quaternion.Euler(newLocalRot, 0f, 0f);
        }

        private void UpdateInPosition()
        {
            // Without a yaw axis the turret cannot aim.
            if (YawAxis == null)
            {
                InPosition = false;
                return;
            }

            var target = Target;
            if (target == null) target = idleTarget;

            var lookAtRot = Quaternion.LookRotation(target.position - this.transform.position, Vector3.up).eulerAngles;

            if (PitchAxis == null)
            {
                InPosition = Mathf.Abs(Mathf.DeltaAngle(YawAxis.localEulerAngles.y, lookAtRot.y)) <= IN_RANGE_ANGLE_LIMIT;
            }
            else
            {
                // Reads world pitch, which is compared with each limit both as read and minus 360,
                // so a limit of -10 matches a reading of 350.
                var pitchrot = PitchAxis.rotation.eulerAngles.x;

                // When pitch sits at a limit, a target beyond that limit still counts as aimed
                // once yaw lines up.
                bool pitchAtLimit = (Mathf.Approximately(MaxPitchAngle, pitchrot) || Mathf.Approximately(MinPitchAngle, pitchrot) 
                         || Mathf.Approximately(MaxPitchAngle, pitchrot - 360) || Mathf.Approximately(MinPitchAngle, pitchrot - 360));

                // Angles are compared the short way round, so 359 and 1 are 2 degrees apart.
                InPosition = Mathf.Abs(Mathf.DeltaAngle(YawAxis.localEulerAngles.y, lookAtRot.y)) <= IN_RANGE_ANGLE_LIMIT && (pitchAtLimit || Mathf.Abs(Mathf.DeltaAngle(PitchAxis.localEulerAngles.x, lookAtRot.x)) <= IN_RANGE_ANGLE_LIMIT);
            }

            // Aiming at the idle point never counts as in position.
            if (target == idleTarget) InPosition = false;
        }

        private void OnIdleTimerFinished()
        {
            if (Target == null)
            {
                // Picks a point 10 units away at a random angle in the turret's horizontal plane;
                // nothing changes while a Target exists.
                float theta = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                idleTarget.position = transform.position + new Vector3(Mathf.Cos(theta), 0f, Mathf.Sin(theta)) * 10f;
            }
        }

        private void RestartIdleTimer()
        {
            idleTimer.Timeout = Random.Range(MIN_IDLE_TIME, MAX_IDLE_TIME);
            idleTimer.StartTimer();
        }
    }
}
