/*
 * Builds and removes local copies of networked objects from server messages. A Spawn message
 * instantiates the registry's client prefab at the sent pose and tags it with a
 * ClientNetObjectLink. A Despawn message destroys the copy for that id. Copies are tracked by net
 * id in a static dictionary, and the static handlers use the single instance's registry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class NetworkSpawnClient : MonoBehaviour
    {
        public static NetworkSpawnClient Instance { get; private set; }

        [Header("Assign registry asset")]
        [SerializeField] private NetworkSpawnRegistry registry;

        private static readonly Dictionary<uint, GameObject> instances = new();

        private void Awake()
        {
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
        }

        [MessageHandler((ushort)ObjServerToClientId.SpawnObject)]
        private static void OnSpawn(Message m)
        {
            // Fields are read in the order net id, prefab id, position, rotation, which must match
            // how the server writes them.
            uint netId = m.GetUInt();
            ushort prefabId = m.GetUShort();
            Vector3 pos = m.GetVector3();
            Quaternion rot = m.GetQuaternion();

            if (Instance.registry.TryGetClientPrefab(prefabId, out var prefab))
            {
                var go = Object.Instantiate(prefab, pos, rot);
                go.name = $"[CLI] NetObj {netId} (id {prefabId})";

                var link = go.GetComponent<ClientNetObjectLink>();
                if (link == null) link = go.AddComponent<ClientNetObjectLink>();
                link.Init(netId, prefabId);

                instances[netId] = go;
            }
            else
            {
                Debug.LogError($"[NetworkSpawnClient] Missing client prefab for {prefabId}");
            }
        }

        [MessageHandler((ushort)ObjServerToClientId.DespawnObject)]
        private static void OnDespawn(Message m)
        {
            uint netId = m.GetUInt();
            if (instances.TryGetValue(netId, out var go))
            {
                // Unity's null check skips objects already destroyed elsewhere, and the stale
                // entry is still removed.
                if (go) Object.Destroy(go);
                instances.Remove(netId);
            }
        }

        [MessageHandler((ushort)ObjServerToClientId.SnapshotDone)]
        private static void OnSnapshotDone(Message m)
        {
        }
    }
}
