/*
 * Empty event; on receipt, the last placed path blocker sells itself with a full refund.
 */
using UnityEngine;

namespace IslandDefence
{
    public class RemoveLastPathBlockerEvent : Meldelin.Event
    {
        
    }
}
