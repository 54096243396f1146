/*
 * While the server runs, spawns one networked object of a set prefab id at a random point in a box
 * on a fixed interval, and can despawn each one after a set lifetime. Update starts the spawn
 * coroutine once the server is up and stops it when the server goes away. Spawned net ids are kept
 * in a list that timed despawns remove them from, and the alive limit counts that list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class AutoSpawnerEvery2s : MonoBehaviour
    {
        [Header("Spawn Settings")]
        [Tooltip("Unique ushort ID defined in your NetworkSpawnRegistry entries.")]
        public ushort prefabId = 100;
        [Tooltip("Seconds between spawns (default 2.0).")]
        public float intervalSeconds = 2.0f;
        [Tooltip("Delay before the first spawn.")]
        public float startDelaySeconds = 0f;

        [Tooltip("If > 0, auto-despawn each spawn after this many seconds.")]
        public float lifetimeSeconds = 0f;

        [Header("Limits"), Tooltip("If > 0, will not exceed this many alive spawns at once.")]
        public int maxAlive = 0;
        [Tooltip("If > 0, total number of spawns before stopping.")]
        public int maxTotal = 0;

        [Header("Spawn Area (Optional)"), Tooltip("Size of the box area used for random positions (X,Z used). Y is fixed by spawnY.")]
        public Vector3 boxSize = new Vector3(10f, 0f, 10f);
        [Tooltip("Center of the spawn area. If null, uses this transform.")]
        public Transform areaCenter;
        [Tooltip("Fixed Y height for spawned objects.")]
        public float spawnY = 1f;

        [Header("Rotation"), Tooltip("If true, spawns with a random yaw (Y-axis).")]
        public bool randomYawOnly = true;
        [Tooltip("If true (and randomYawOnly is false), spawns with a fully random rotation.")]
        public bool randomFullRotation = false;

        /// <summary>
        /// Handle of the running SpawnLoop; Update treats null as the signal to try starting again.
        /// </summary>
        private Coroutine _loop;
        /// <summary>
        /// Ids leave this list only through DespawnAfter, so when lifetimeSeconds is 0 they stay
        /// for the component's lifetime.
        /// </summary>
        private readonly List<uint> _aliveNetIds = new List<uint>();
        /// <summary>
        /// Counts successful spawns only and is never reset, so maxTotal also applies across loop
        /// restarts.
        /// </summary>
        private int _totalSpawned = 0;

        private void OnEnable()
        {
            TryStartLoop();
        }

        private void OnDisable()
        {
            StopLoop();
        }

        private void Update()
        {
            // In case server comes up after this component enabled, just retry.
            if (_loop == null)
                TryStartLoop();

            // Optional: stop when server disappears
            if (_loop != null && !IsServerRunning())
                StopLoop();
        }

        private void TryStartLoop()
        {
            if (_loop != null) return;
            if (!IsServerRunning()) return;

            _loop = StartCoroutine(SpawnLoop());
        }

        private void StopLoop()
        {
            if (_loop != null)
            {
                StopCoroutine(_loop);
                _loop = null;
            }
        }

        private bool IsServerRunning()
        {
            return NetworkManager.Singleton != null
                && NetworkManager.Singleton.Server != null
                && NetworkManager.Singleton.Server.IsRunning;
        }

        private IEnumerator SpawnLoop()
        {
            if (startDelaySeconds > 0f)
                yield return new WaitForSeconds(startDelaySeconds);

            // The wait is created once. An interval of 0 or less falls back to 2 seconds, and
            // changes to intervalSeconds only apply after the loop restarts.
            var wait = new WaitForSeconds(intervalSeconds > 0f ? intervalSeconds : 2f);

            while (IsServerRunning())
            {
                // At a limit, the loop keeps polling at the same interval instead of exiting, so
                // an alive slot freed later is used on a later tick.
                if (!CanSpawnAnother())
                {
                    yield return wait;
                    continue;
                }

                SpawnOne();

                yield return wait;
            }
        }

        /// <summary>
        /// Example: with maxAlive 3 and 3 tracked ids, this returns false until a DespawnAfter
        /// removes one. maxTotal is checked first.
        /// </summary>
        private bool CanSpawnAnother()
        {
            if (maxTotal > 0 && _totalSpawned >= maxTotal)
                return false;

            // prune any despawned ids
            if (maxAlive > 0)
                PruneAliveMissing();

            if (maxAlive > 0 && _aliveNetIds.Count >= maxAlive)
                return false;

            return true;
        }

        private void SpawnOne()
        {
            Vector3 pos = GetRandomSpawnPosition();
            Quaternion rot = GetSpawnRotation();

            if (NetworkSpawnServer.Instance == null)
            {
                Debug.LogWarning("[AutoSpawnerEvery2s] NetworkSpawnServer.Instance is null; cannot spawn.");
                return;
            }

            uint netId = NetworkSpawnServer.Instance.Spawn(prefabId, pos, rot);
            // A returned id of 0 counts as no spawn and is neither tracked nor counted.
            if (netId == 0)
                return;

            _aliveNetIds.Add(netId);
            _totalSpawned++;

            // Each spawn gets its own timer coroutine, separate from _loop, so StopLoop does not
            // cancel it.
            if (lifetimeSeconds > 0f)
                StartCoroutine(DespawnAfter(netId, lifetimeSeconds));
        }

        private IEnumerator DespawnAfter(uint netId, float seconds)
        {
            yield return new WaitForSeconds(seconds);

            // The id leaves the alive list even when no spawn server exists to despawn it.
            if (NetworkSpawnServer.Instance != null)
                NetworkSpawnServer.Instance.Despawn(netId);

            // remove from alive list (best-effort)
            _aliveNetIds.Remove(netId);
        }

        private void PruneAliveMissing()
        {
            // Soft cleanup: only invalid (zero) ids are dropped here;
            // tracked ids otherwise stay until their timed despawn.
            for (int i = _aliveNetIds.Count - 1; i >= 0; i--)
            {
                if (_aliveNetIds[i] == 0) _aliveNetIds.RemoveAt(i);
            }
        }

        private Vector3 GetRandomSpawnPosition()
        {
            Transform center = areaCenter != null ? areaCenter : transform;
            Vector3 c = center.position;

            // Example: boxSize (10, 0, 10) around (0, 0, 0) gives x and z in [-5, 5] with y at
            // spawnY. A negative size collapses that axis to the center.
            float halfX = Mathf.Max(0f, boxSize.x * 0.5f);
            float halfZ = Mathf.Max(0f, boxSize.z * 0.5f);

            float rx = Random.Range(-halfX, halfX);
            float rz = Random.Range(-halfZ, halfZ);

            return new Vector3(c.x + rx, spawnY, c.z + rz);
        }

        private Quaternion GetSpawnRotation()
        {
            // randomYawOnly takes precedence. With both flags off, the spawn gets no rotation.
            if (randomYawOnly)
                return Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);

            if (randomFullRotation)
                return Random.rotation;

            return Quaternion.identity;
        }
    }
}
