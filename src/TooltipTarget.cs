/*
 * Holds the text that TooltipManager shows while this object is hovered.
 */
#pragma warning disable 0414, 0649, 0108
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    public class TooltipTarget : LANBEVIAGameObject
    {
        public string Tooltip;
    }
}
#pragma warning restore 0414, 0649, 0108
