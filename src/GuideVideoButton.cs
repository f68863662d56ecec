/*
 * Plays its own clip on a shared VideoPlayer, showing its raw image when its button is clicked. It
 * hides that image whenever a GuideVideoStartedEvent arrives.
 */
namespace IslandDefence
{
    public class GuideVideoButton : Meldelin.CBGGameObject
    {
        public UnityEngine.Video.VideoPlayer Player;
        public UnityEngine.Video.VideoClip Clip;
        public UnityEngine.UI.RawImage Target;
        public UnityEngine.UI.Button Button;

        private void Start()
        {
            Button.onClick.AddListener(StartPlaying);
            Meldelin.EventSystem.Subscribe<GuideVideoStartedEvent>(OnGuideVideoStarted, this);
            Target.gameObject.SetActive(false);
        }

        private void StartPlaying()
        {
            // Announces the start so that subscribed buttons hide their images.
            Meldelin.EventSystem.Publish(new GuideVideoStartedEvent());
            Target.gameObject.SetActive(true);
            UnityEngine.RenderTexture renderTexture = Player.targetTexture;
            // Release frees the texture's GPU memory and drops the frame it held; Unity recreates
            // the texture the next time it is used.
            renderTexture.Release();
            Player.targetTexture = renderTexture;
            Player.Stop();
            Player.clip = Clip;
            Player.Play();
        }

        private void OnGuideVideoStarted(GuideVideoStartedEvent e)
        {
            Target.gameObject.SetActive(false);
        }
    }
}
