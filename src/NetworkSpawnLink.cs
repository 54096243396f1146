/*
 * Stores the network id and prefab id of a server-side object; the other server scripts treat a
 * NetId of 0 as not yet assigned.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Server-side only. Attach to an instantiated networked object
    /// so it knows its network ID (unique) and prefab ID.
    /// </summary>
    public class NetworkSpawnLink : MonoBehaviour
    {
        public uint NetId { get; private set; }
        public ushort PrefabId { get; private set; }

        public void Init(uint netId, ushort prefabId)
        {
            NetId = netId;
            PrefabId = prefabId;
        }
    }
}
