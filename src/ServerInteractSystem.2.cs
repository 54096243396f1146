using System.Collections.Generic;
using UnityEngine;
using Riptide;
using Riptide.Demos.Steam.PlayerHosted; // ServerPlayer

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class ServerInteractSystem : MonoBehaviour
    {
        [SerializeField] private float perClientCooldown = 0.1f;

        private static readonly Dictionary<uint, InteractableServerBase> _byNetId = new();
        private static readonly Dictionary<ushort, float> _nextAllowedTime = new();

        private void OnEnable()
        {
            // Static message handlers live; nothing to register here.
        }

        /// <summary>
        /// Called by InteractableServerBase.OnEnable to register live instance.
        /// netId must be non-zero.
        /// </summary>
        public static void Register(uint netId, InteractableServerBase obj)
        {
            if (netId == 0 || obj == null) return;
            _byNetId[netId] = obj;
        }

        /// <summary>
        /// Called by InteractableServerBase.OnDisable. netId must match registered instance.
        /// </summary>
        public static void Unregister(uint netId, InteractableServerBase obj)
        {
            if (netId == 0) return;
            if (_byNetId.TryGetValue(netId, out var existing) && existing == obj)
                _byNetId.Remove(netId);
        }

        [MessageHandler((ushort)ObjClientInServerId.TryInteract)]
        private static void TryInteract(ushort fromClientId, Message msg)
        {
            uint netId = msg.GetUInt();

            // simple per-client cooldown to avoid spam
            float now = Time.time;
            if (_nextAllowedTime.TryGetValue(fromClientId, out var next) && now < next)
                return;
            _nextAllowedTime[fromClientId] = now + 0.1f;

            if (!_byNetId.TryGetValue(netId, out var obj) || obj == null)
                return;

            if (!ServerPlayer.List.TryGetValue(fromClientId, out var player) || player == null)
                return;

            // Final permission/validation on server
            if (obj.CanInteract(player))
                obj.OnInteract(player);
        }
    }
}
