using System.Collections.Generic;
using UnityEngine;
using Riptide;
using Riptide.Demos.Steam.PlayerHosted; // ServerPlayer

namespace Riptide.Demos.Steam.PlayerHosted
{
    public static partial class ServerInteractSystem
    {
        private static readonly Dictionary<ushort, float> _nextAllowedTime = new();

        [MessageHandler((ushort)InteractClientToServerId.TryInteract)]
        private static void TryInteract(ushort fromClientId, Message msg)
        {
            uint netId = msg.GetUInt();

            // simple per-client cooldown to avoid spam
            float now = Time.time;
            if (_nextAllowedTime.TryGetValue(fromClientId, out var next) && now < next)
                return;
            _nextAllowedTime[fromClientId] = now + 0.1f;

            if (!ServerPlayer.List.TryGetValue(fromClientId, out var player) || player == null)
                return;

            // Final permission/validation on server
            TryInvokeServerInteract(netId, player);
        }
    }
}
