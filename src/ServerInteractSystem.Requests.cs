/*
 * Gates clients' interact requests before passing each request's uint id and the sender's
 * ServerPlayer to TryInvokeServerInteract: requests from one client closer together than the
 * cooldown are dropped, as are those from a client with no live player.
 */
using System.Collections.Generic;
using UnityEngine;
using Riptide;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public partial class ServerInteractSystem : MonoBehaviour
    {
        [Header("Requests")]
        [Tooltip("Seconds a client waits between two interact requests.")]
        [SerializeField] private float perClientCooldown = 0.1f;

        private static float _perClientCooldown = 0.1f;
        private static readonly Dictionary<ushort, float> _nextAllowedTime = new();

        private void OnEnable()
        {
            // Static message handlers live; they read this component's cooldown.
            _perClientCooldown = perClientCooldown;
        }

        [MessageHandler((ushort)InteractClientToServerId.TryInteract)]
        private static void TryInteract(ushort fromClientId, Message msg)
        {
            uint netId = msg.GetUInt();

            // simple per-client cooldown to avoid spam
            float now = Time.time;
            if (_nextAllowedTime.TryGetValue(fromClientId, out var next) && now < next)
                return;
            // Set before the player check, so a request that is then dropped still restarts the
            // wait; with 0.1 s, one let through at 5.00 s blocks that client until 5.10.
            _nextAllowedTime[fromClientId] = now + _perClientCooldown;

            if (!ServerPlayer.List.TryGetValue(fromClientId, out var player) || player == null)
                return;

            // Final permission/validation on server
            TryInvokeServerInteract(netId, player);
        }
    }
}
