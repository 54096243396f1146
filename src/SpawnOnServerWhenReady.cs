using System.Collections;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Attach to a simple "spawner point" object. When the server is ready AND NetworkSpawnServer.Instance is available,
    /// it will perform a single Spawn call using its prefabId and this transform as the position (optionally randomized).
    /// No external table wiring. Use multiple spawner points to create multiple objects.
    /// </summary>
    public class SpawnOnServerWhenReady : MonoBehaviour
    {
        [Header("What to spawn")]
        public ushort prefabId = 500;

        [Header("Where/How")]
        public bool useRandomYaw = false;
        public float extraDelayAfterReady = 0f;

        [Header("Polling")]
        public float checkInterval = 0.1f;

        private bool _spawned;
        private Coroutine _waitRoutine;

        private void OnEnable()
        {
            if (!_spawned)
                _waitRoutine = StartCoroutine(WaitAndSpawn());
        }

        private void OnDisable()
        {
            if (_waitRoutine != null) StopCoroutine(_waitRoutine);
            _waitRoutine = null;
        }

        private IEnumerator WaitAndSpawn()
        {
            while (!IsServerRunning() || !NetworkSpawnServer.IsReady)
                yield return new WaitForSeconds(checkInterval <= 0 ? 0.1f : checkInterval);

            if (extraDelayAfterReady > 0)
                yield return new WaitForSeconds(extraDelayAfterReady);

            // Wait for the spawner singleton
            while (NetworkSpawnServer.Instance == null)
                yield return null;

            if (!_spawned)
            {
                var rot = useRandomYaw ? Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) : transform.rotation;
                NetworkSpawnServer.Instance.Spawn(prefabId, transform.position, rot);
                _spawned = true;
            }

            _waitRoutine = null;
        }

        private bool IsServerRunning()
        {   
            if (NetworkManager.Singleton == null) return false;
            if (NetworkManager.Singleton.Server == null) return false;
            return NetworkManager.Singleton.Server.IsRunning;
        }
    }
}
