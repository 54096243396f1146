/*
 * Trigger action that despawns its own network object when the relay reports an enter, by default
 * only for the first enter that qualifies.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class DespawnOnServerTrigger : MonoBehaviour, IServerTriggerAction
    {
        [Tooltip("If true, only despawn the first time; subsequent enters ignored.")]
        public bool onlyOnce = true;
        private bool _consumed;

        public void OnServerTriggerEnter(Collider other, NetworkSpawnLink link)
        {
            Debug.Log("[Pass C] OnTriggerEnter: " + other.name);

            if (_consumed && onlyOnce) return;
            if (link == null || link.NetId == 0) return;

            if (NetworkSpawnServer.Instance != null)
                NetworkSpawnServer.Instance.Despawn(link.NetId);

            // An enter before a NetId is assigned returns earlier, so it does not use up the
            // single allowed despawn.
            _consumed = true;
        }

        public void OnServerTriggerExit(Collider other, NetworkSpawnLink link) { /* no-op */ }
    }
}
