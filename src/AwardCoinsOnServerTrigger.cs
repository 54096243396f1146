/*
 * Trigger action run on the server through ServerTriggerRelay: it credits the entering player's
 * wallet, broadcasts the new balance, and despawns the coin object.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class AwardCoinsOnServerTrigger : MonoBehaviour, IServerTriggerAction
    {
        public int coinAmount = 1;

        public void OnServerTriggerEnter(Collider other, NetworkSpawnLink link)
        {
            // Searching parents lets a collider on a child of the player count as that player.
            // Colliders with no ServerPlayer above them are ignored entirely.
            var player = other.GetComponentInParent<ServerPlayer>();
            if (player == null)
                return;

            var wallet = player.GetComponent<ServerPlayerCoins>();
            if (wallet != null)
            {
                wallet.AddCoins(coinAmount);
                ServerCoinsService.Instance?.BroadcastPublicCoinUpdate(wallet.ConnectionId, wallet.ConnectionUserName, wallet.Current);
            }

            // Consume the coin after awarding
            if (link != null && link.NetId != 0)
                NetworkSpawnServer.Instance?.Despawn(link.NetId);
        }

        public void OnServerTriggerExit(Collider other, NetworkSpawnLink link) { /* no-op */ }
    }
}
