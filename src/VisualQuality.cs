namespace IslandDefence.Graphy
{
    /// <summary>
    /// Quality levels of a visual setting, matching the option indexes of the quality dropdowns
    /// (clouds: Off, Shadow Only, On).
    /// </summary>
    public static class VisualQuality
    {
        public const int Off = 0;
        public const int Low = 1;
        public const int High = 2;
    }
}
