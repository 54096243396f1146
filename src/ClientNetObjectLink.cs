/*
 * Client-side record of the network id and prefab id that a spawned copy stands for, filled in by
 * the client spawn handler.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class ClientNetObjectLink : MonoBehaviour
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
