/*
 * Server-side record of networked spawns. Spawn assigns the next id, stores the prefab and pose,
 * can instantiate a server copy, and tells every client to spawn the object. Despawn drops the
 * record, broadcasts the removal and destroys any server copy. On a client connect or a client
 * request, the stored records are replayed to that one client, followed by an optional completion
 * marker. A static instance and ready flag let other scripts find it and wait for it.
 */
using System.Collections.Generic;
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class NetworkSpawnServer : MonoBehaviour
    {
        [Header("Registry (single source of truth for IDs & prefabs)")]
        [Tooltip("ScriptableObject that maps prefabId -> (clientPrefab, serverPrefab)")]
        [SerializeField] private NetworkSpawnRegistry registry;

        [Header("Options")]
        [Tooltip("Instantiate the server-side prefab too (for physics/AI).")]
        [SerializeField] private bool alsoSpawnOnServer = true;
        [Tooltip("Send a SnapshotDone marker after sending all spawns on client connect.")]
        [SerializeField] private bool sendSnapshotDoneMarker = true;

        /// <summary>
        /// Holds the pose at spawn time only. Nothing here updates it later, so snapshots place
        /// objects where they first appeared.
        /// </summary>
        private struct SpawnState
        {
            public uint netId;
            public ushort prefabId;
            public Vector3 pos;
            public Quaternion rot;
        }

        public static NetworkSpawnServer Instance { get; private set; }
        public static bool IsReady { get; private set; }

        /// <summary>
        /// Ids start at 1, so 0 can signal failure from Spawn.
        /// </summary>
        private uint _nextNetId = 1;
        private readonly Dictionary<uint, SpawnState> _states = new();
        private readonly Dictionary<uint, GameObject> _serverInstances = new();

        private void Awake()
        {
            // A second instance destroys its whole game object and keeps the first one.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
        }

        private void OnEnable()
        {
            // The connect handler is subscribed only if the server exists at enable time, while
            // IsReady is set either way.
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.Server != null)
                NetworkManager.Singleton.Server.ClientConnected += OnClientConnected;

            IsReady = true;
        }

        private void OnDisable()
        {
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.Server != null)
                NetworkManager.Singleton.Server.ClientConnected -= OnClientConnected;
        
            IsReady = false;
        }

        // ---- Public API ----

        public uint Spawn(ushort prefabId, Vector3 position, Quaternion rotation)
        {
            // On failure, no id is consumed and nothing is recorded.
            if (NetworkManager.Singleton == null || NetworkManager.Singleton.Server == null)
            {
                Debug.LogError("[NetworkSpawnServer] No NetworkManager/Server present!");
                return 0;
            }

            // Post-increment: the first call returns 1 and leaves 2 for the next call.
            var netId = _nextNetId++;
            var st = new SpawnState { netId = netId, prefabId = prefabId, pos = position, rot = rotation };
            _states[netId] = st;

            // Optionally instantiate on server
            if (alsoSpawnOnServer && registry != null && registry.TryGetServerPrefab(prefabId, out var serverPrefab) && serverPrefab != null)
            {
                // A server copy needs the option on, a registry, and a non-null server prefab.
                // Otherwise the object exists only on clients but is still tracked.
                var sgo = UnityEngine.Object.Instantiate(serverPrefab, position, rotation);
                sgo.name = $"[SRV] NetObj {netId} (id {prefabId})";
                _serverInstances[netId] = sgo;

                var link = sgo.GetComponent<NetworkSpawnLink>();
                if (link != null) link.Init(netId, prefabId);
            }

            // Broadcast to all clients
            var msg = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.SpawnObject);
            // Fields are written in the same order as in SendSnapshot, so clients read both kinds
            // of message alike.
            msg.AddUInt(netId);
            msg.AddUShort(prefabId);
            msg.AddVector3(position);
            msg.AddQuaternion(rotation);

            NetworkManager.Singleton.Server.SendToAll(msg, true);
            return netId;
        }

        public void Despawn(uint netId)
        {
            if (NetworkManager.Singleton == null || NetworkManager.Singleton.Server == null)
            {
                Debug.LogError("[NetworkSpawnServer] No NetworkManager/Server present!");
                return;
            }
            
            // The despawn broadcast goes out only for recorded ids, so an unknown or repeated id
            // sends nothing. A leftover server copy is still destroyed.
            if (_states.Remove(netId))
            {
                var msg = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.DespawnObject);
                msg.AddUInt(netId);
                NetworkManager.Singleton.Server.SendToAll(msg, true);
            }

            if (_serverInstances.TryGetValue(netId, out var go))
            {
                if (go) Destroy(go);
                _serverInstances.Remove(netId);
            }
        }

        [ContextMenu("Despawn ALL")]
        public void DespawnAll()
        {
            // Keys are copied first because Despawn removes entries from _states while this loop
            // runs.
            foreach (var k in new List<uint>(_states.Keys))
                Despawn(k);
        }

        // ---- Context menu tests ----
        [ContextMenu("Spawn Test (prefabId=100)")]
        private void SpawnTest()
        {
            ushort prefabId = 100;
            // Random x and z lie in the range -5 to 5, at height 1.
            var pos = new Vector3(Random.Range(-5f, 5f), 1f, Random.Range(-5f, 5f));
            Spawn(prefabId, pos, Quaternion.identity);
        }

        // ---- Snapshot on connect ----

        public void SendSnapshot(ushort toClientId)
        {
            foreach (var kv in _states)
            {
                var st = kv.Value;
                var msg = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.SpawnObject);
                msg.AddUInt(st.netId);
                msg.AddUShort(st.prefabId);
                msg.AddVector3(st.pos);
                msg.AddQuaternion(st.rot);

                NetworkManager.Singleton.Server.Send(msg, toClientId, true);
            }

            // Sent after all spawn messages, so a client receiving it has already been sent every
            // recorded object.
            if (sendSnapshotDoneMarker)
            {
                var mark = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.SnapshotDone);
                NetworkManager.Singleton.Server.Send(mark, toClientId, true);
            }
        }

        private void OnClientConnected(object sender, ServerConnectedEventArgs e)
        {
            SendSnapshot(e.Client.Id);
        }

        /// <summary>
        /// The handler is static and goes through Instance, so a request that arrives with no
        /// instance is ignored.
        /// </summary>
        [MessageHandler((ushort)ObjClientToServerId.RequestSpawnSnapshot)]
        private static void OnRequestSnapshot(ushort fromClientId, Message e)
        {
            if (Instance != null)
                Instance.SendSnapshot(fromClientId);
        }
    }
}
