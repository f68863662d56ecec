// Stand-in for the Steamworks.NET package's SteamManager component (global namespace): starts the Steam stand-in in
// Awake, runs its callbacks each Update, and shuts it down when destroyed.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>True once an Awake has started the Steam API, until a SteamManager is destroyed.</summary>
    public static bool Initialized { get; private set; }

    private void Awake()
    {
        Initialized = SteamAPI.Init();
        if (!Initialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI.Init() failed.");
        }
    }

    private void Update()
    {
        if (Initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
        }
    }

    public override string ToString()
    {
        return Initialized && SteamClient.Running ? "Steam running (user " + SteamUser.GetSteamID() + ")" : "Steam not running";
    }
}
