/*
 * Server coin that turns its collider into a trigger. When a collider with the required tag
 * enters, the coin despawns itself through the network spawn server, so every client removes its
 * copy.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [RequireComponent(typeof(Collider))]
    public class CoinServerBehaviour : MonoBehaviour
    {
        [Tooltip("Only react to colliders with this tag (leave empty to allow any).")]
        public string requiredTag = "Player";

        private NetworkSpawnLink link;

        private void Awake()
        {
            // Make sure the collider is a trigger
            GetComponent<Collider>().isTrigger = true;

            // NetworkSpawnLink is usually added at spawn time by NetworkSpawnServer
            link = GetComponent<NetworkSpawnLink>();

            if (link == null)
                Debug.LogWarning("[CoinServerBehaviour] Missing NetworkSpawnLink on server coin prefab.");
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only care about the human player colliders
            if (!string.IsNullOrEmpty(requiredTag) && !other.CompareTag(requiredTag))
                return;

            // The link is read once in Awake. Init later sets NetId on that same component, so an
            // enter before Init finds 0 here and is only logged.
            if (link == null || link.NetId == 0)
            {
                Debug.LogWarning("[CoinServerBehaviour] No netId set yet; cannot despawn.");
                return;
            }

            // Despawn through the server framework so all clients remove it too
            if (NetworkSpawnServer.Instance != null)
                NetworkSpawnServer.Instance.Despawn(link.NetId);
        }
    }
}
