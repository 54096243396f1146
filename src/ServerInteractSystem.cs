/*
 * Keeps a static map from net id to server interactable. It runs an interaction for a requesting
 * player only when the server is running, the id is known, and the target's CanInteract allows it.
 * Interactables add themselves once their id is assigned and remove themselves on disable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Server-side interaction dispatcher.
    /// Interactables register/unregister here; clients request interactions and the server executes.
    /// </summary>
    public partial class ServerInteractSystem
    {
        // netId -> interactable
        private static readonly Dictionary<uint, InteractableServerBase> map = new();

        public static void Register(uint netId, InteractableServerBase interactable)
        {
            if (netId == 0 || interactable == null) return;
            // Registering an id that is already present replaces the earlier interactable.
            map[netId] = interactable;
        }

        public static void Unregister(uint netId, InteractableServerBase interactable)
        {
            if (netId == 0 || interactable == null) return;

            // Only remove if the same object is currently registered for that netId
            if (map.TryGetValue(netId, out var existing) && existing == interactable)
                map.Remove(netId);
        }

        /// <summary>
        /// SERVER ONLY: called from networking handler when a client requests interaction.
        /// </summary>
        public static bool TryInvokeServerInteract(uint netId, ServerPlayer player)
        {
            if (!IsServer()) return false;
            if (netId == 0 || player == null) return false;

            // The null test uses Unity's equality, so a destroyed component that was never
            // unregistered is also refused.
            if (!map.TryGetValue(netId, out var interactable) || interactable == null)
                return false;

            if (!interactable.CanInteract(player))
                return false;

            interactable.OnInteract(player);
            // True means OnInteract was called, not that it changed anything; subclasses can still
            // refuse inside it.
            return true;
        }

        private static bool IsServer()
        {
            var nm = NetworkManager.Singleton;
            return nm != null && nm.Server != null && nm.Server.IsRunning;
        }
    }
}
