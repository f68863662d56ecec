namespace Meldelin
{
    /// <summary>
    /// Base component for this game's world and manager scripts; it adds nothing to
    /// CBGGameObject.
    /// </summary>
    public class LANBEVIAGameObject : CBGGameObject
    {
    }
}
