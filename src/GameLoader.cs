using Meldelin;
using UnityEngine;

namespace IslandDefence
{
    /// <summary>
    /// Starts the game once the scene's managers are awake: restores the settings, generates the
    /// first map, sets up the camera and wave preview, starts the menu music and hides the loading
    /// screen.
    /// </summary>
    public class GameLoader : CBGGameObject
    {
        void Start()
        {
            PlayerSettings.OnGameLoaded();
            MapController.GenerateNewMap();
            Camera.main.GetComponent<CameraController>().Initialise();
            WavePreviewManager.Initialise();
            EventSystem.Publish(new StartMenuMusicEvent());
            UIManager.HideLoadingScreen();
        }
    }
}
