/*
 * Pans, rotates and zooms the view. This object is parented to a ground-level anchor that moves
 * and turns, and zoom changes the main camera's orthographic size. Initialise must run first: it
 * builds the anchor, audio listener and sea ambience and subscribes to reset events, and until
 * then LateUpdate does nothing. Each LateUpdate eases toward the movement, rotation and zoom
 * targets, places the listener and faces the anchor.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IslandDefence
{
    public class CameraController : Meldelin.LANBEVIAGameObject
    {
        protected static readonly string HORIZONTAL_AXIS_NAME = "Horizontal";
        protected static readonly string VERTICAL_AXIS_NAME = "Vertical";

        protected static readonly string ROTATE_AXIS_NAME = "Rotate Camera";
        protected static readonly string ZOOM_AXIS_NAME = "Zoom Camera";
        protected static readonly string ZOOM_KEYS_AXIS_NAME = "Zoom Camera Keys";

        private const float ORTHO_SPEED_MOD = 0.8f;
        /// <summary>
        /// Distance in pixels from a screen edge within which the mouse triggers edge scrolling.
        /// </summary>
        private const int EDGE_SCROLL_PADDING = 2;
        /// <summary>
        /// Listener height runs from LISTENER_MIN_Y when fully zoomed in to LISTENER_MAX_Y when
        /// fully zoomed out, but never goes below the terrain.
        /// </summary>
        private const float LISTENER_MIN_Y = 20f;
        private const float LISTENER_MAX_Y = 200f;
        private const float KEYBOARD_ZOOM_MOD = 200f;

        public float MoveAcceleration;
        public float MoveSpeed;
        public float VerticalMoveSpeedModifier;

        [Space]
        public float ZoomSpeed;
        public float MinOrtho;
        public float MaxOrtho;
        
        [Space]
        public float RotateSpeed;

        [Space]
        public Vector3 InitialOffset;
        public float InitialRotationOffset;

        /// <summary>
        /// The anchor's x and z are clamped to 0..MaxBounds every frame.
        /// </summary>
        public float MaxBounds;

        private Transform audioListenerTransform;
        private Transform cameraAnchor;

        private float currentRotation;
        private float rotateTo;
        private float zoomTo;

        /// <summary>
        /// Eased input: x holds the horizontal axis and z the vertical axis, each lerped toward the
        /// raw input.
        /// </summary>
        private Vector3 moveLerp = Vector3.zero;

        private bool initialised;

        public void Initialise()
        {
            initialised = true;

            cameraAnchor = new GameObject("Camera Anchor").transform;
            transform.parent = cameraAnchor;
            // The new anchor sits at the origin, so InitialOffset becomes the local offset, and
            // moving the anchor below carries this object with it.
            transform.position = InitialOffset;
            transform.rotation = Quaternion.Euler(0f, InitialRotationOffset, 0f);

            audioListenerTransform = new GameObject("Audio Listener", typeof(AudioListener)).transform;
            audioListenerTransform.SetParent(cameraAnchor);

            currentRotation = rotateTo = 0f;
            Camera.main.orthographicSize = zoomTo = MaxOrtho;

            cameraAnchor.position = new Vector3(192f, 0f, 192f);

            CreateSeaAmbience();
            
            Meldelin.EventSystem.Subscribe<ResetCameraEvent>(OnCameraReset, this);
        }

        private void LateUpdate()
        {
            if (!initialised)
            {
                return;
            }

            HandleMovement();
            HandleRotation();
            HandleZoom();
            UpdateAudioListenerPosition();
            transform.LookAt(cameraAnchor, Vector3.up);
        }

        private void HandleMovement()
        {
            // Movement uses unscaled time, so without this check panning would continue while the
            // game is paused at time scale zero.
            if (Mathf.Approximately(0f, Time.timeScale))
            {
                return;
            }

            float x = 0f;
            float y = 0f;

            if (Player.IsPlaying)
            {
                x = Input.GetAxisRaw(HORIZONTAL_AXIS_NAME);
                y = Input.GetAxisRaw(VERTICAL_AXIS_NAME);

                // Edge scrolling overrides the keyboard axes on whichever side the mouse touches.
                if (PlayerSettings.EdgeScrolling)
                {
                    Vector2 mousePos = Input.mousePosition;
                    if (mousePos.x < EDGE_SCROLL_PADDING)
                    {
                        x = -1f;
                    }
                    if (mousePos.x > Screen.width - EDGE_SCROLL_PADDING)
                    {
                        x = 1f;
                    }
                    if (mousePos.y < EDGE_SCROLL_PADDING)
                    {
                        y = -1f;
                    }
                    if (mousePos.y > Screen.height - EDGE_SCROLL_PADDING)
                    {
                        y = 1f;
                    }
                }
            }

            // Pans faster when zoomed out. At orthographic size equal to MinOrtho the factor is 1;
            // with MinOrtho 10 and size 30 it is 0.8^(1-3) = 0.8^-2, about 1.56.
            float speedModifier = Mathf.Pow(ORTHO_SPEED_MOD, 1 - Camera.main.orthographicSize / MinOrtho);

            moveLerp.x = Mathf.Lerp(moveLerp.x, x, Time.unscaledDeltaTime * MoveAcceleration);
            moveLerp.z = Mathf.Lerp(moveLerp.z, y, Time.unscaledDeltaTime * MoveAcceleration);

            Vector3 forwardMotion = Vector3.forward;
            forwardMotion.z *= moveLerp.z * VerticalMoveSpeedModifier;
            Vector3 horizontalMotion = Vector3.right;
            horizontalMotion.x *= moveLerp.x;
            Vector3 combinedMotion = forwardMotion + horizontalMotion;
            // Turns the motion by this object's yaw so that input follows the view direction.
            combinedMotion = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f) * combinedMotion;
            
            cameraAnchor.position += combinedMotion * Time.unscaledDeltaTime * MoveSpeed * speedModifier;
            cameraAnchor.position = new Vector3(Mathf.Clamp(cameraAnchor.position.x, 0f, MaxBounds),
                0f,
                Mathf.Clamp(cameraAnchor.position.z, 0f, MaxBounds));
        }

        private void HandleRotation()
        {
            if (Player.IsPlaying && Input.GetButtonDown(ROTATE_AXIS_NAME))
            {
                // Each press moves the target 90 degrees in the direction of the axis; the angle
                // is never wrapped.
                rotateTo += Input.GetAxis(ROTATE_AXIS_NAME) * 90f;
            }

            if (!Mathf.Approximately(rotateTo, currentRotation))
            {
                currentRotation = Mathf.Lerp(currentRotation, rotateTo,
                    Time.unscaledDeltaTime * RotateSpeed);
                cameraAnchor.rotation = Quaternion.Euler(0f, currentRotation, 0f);
            }
        }

        private void HandleZoom()
        {
            float zoom = 0f;
            // This is Unity's UI event system, not the Meldelin one used for subscriptions, so
            // zoom is ignored while the pointer is over UI.
            if (Player.IsPlaying && !EventSystem.current.IsPointerOverGameObject())
            {
                if (Input.GetButton(ZOOM_KEYS_AXIS_NAME))
                {
                    zoom = Input.GetAxis(ZOOM_KEYS_AXIS_NAME) * KEYBOARD_ZOOM_MOD;
                }
                else
                {
                    zoom = Input.GetAxis(ZOOM_AXIS_NAME);
                }
            }

            // The target moves at zoom units per second. Holding a zoom key with axis 1 shifts it
            // by 200 per second, and it is clamped to MinOrtho..MaxOrtho.
            zoomTo = Mathf.Clamp(zoomTo + zoom * Time.unscaledDeltaTime, MinOrtho, MaxOrtho);
            if (!Mathf.Approximately(zoomTo, Camera.main.orthographicSize))
            {
                Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, zoomTo,
                    Time.unscaledDeltaTime * ZoomSpeed);
            }
        }

        private void OnCameraReset(ResetCameraEvent e)
        {
            zoomTo = MaxOrtho;
            // Only position and zoom are reset; the rotation target is left as it is.
            cameraAnchor.DOMove(new Vector3(192f, 0f, 192f), 0.75f).SetEase(Ease.OutQuad);
        }

        private void UpdateAudioListenerPosition()
        {
            float scale = MaxOrtho - MinOrtho;
            // 0 when fully zoomed in, 1 when fully out. With MinOrtho 10, MaxOrtho 50 and size 30
            // this is 0.5, which puts the listener at y 110.
            float zoomLerp = (Camera.main.orthographicSize - MinOrtho) / scale;
            // The listener sits a tenth of the way from the anchor toward the camera.
            Vector3 updatedListenerPosition = Vector3.Lerp(cameraAnchor.position, Camera.main.transform.position, 0.1f);
            float h = MapController.GetHeightAt(updatedListenerPosition.x, updatedListenerPosition.z);
            updatedListenerPosition.y = Mathf.Max(Mathf.Lerp(LISTENER_MIN_Y, LISTENER_MAX_Y, zoomLerp), h);
            audioListenerTransform.position = updatedListenerPosition;
            audioListenerTransform.forward = Camera.main.transform.forward * -1f;
        }

        private void CreateSeaAmbience()
        {
            AudioSource waves = SoundEffectManager.CreateLoopAudioSource(SoundEffectName.OceanAmbience);
            // Parented at the anchor's origin, so the sea sound follows panning.
            waves.transform.SetParent(cameraAnchor);
            waves.transform.localPosition = Vector3.zero;
            waves.Play();
            waves.volume = 0.4f;
            waves.minDistance = 40f;
            waves.maxDistance = 70f;
        }
    }
}
