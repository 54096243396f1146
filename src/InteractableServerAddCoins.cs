/*
 * Server interactable that, once the base checks pass, adds a fixed number of coins to the
 * player's wallet and then despawns its own network object.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class InteractableServerAddCoins : InteractableServerBase
    {
        [Header("Reward")]
        public int coinAmount = 1;

        [Header("Lifecycle"), Tooltip("Despawn this network object after a successful interaction.")]
        public bool despawnOnInteract = true;

        public override void OnInteract(ServerPlayer player)
        {
            if (!CanInteract(player))
                return;

            var wallet = player.GetComponent<ServerPlayerCoins>();
            if (wallet != null)
                wallet.AddCoins(coinAmount);

            // The despawn happens even when the player has no wallet component.
            if (despawnOnInteract && link != null && link.NetId != 0 && NetworkSpawnServer.Instance != null)
                NetworkSpawnServer.Instance.Despawn(link.NetId);
        }
    }
}
