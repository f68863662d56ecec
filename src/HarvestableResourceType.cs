/*
 * Two kinds of harvestable resource, oil and ore, numbered 0 and 1.
 */
namespace IslandDefence
{
    public enum HarvestableResourceType
    {
        Oil,
        Ore
    }
}
