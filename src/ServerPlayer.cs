/*
 * The server's copy of a player. A client's PlayerName message spawns it, and it is announced to
 * every client, while the newcomer hears of each player already there. The client's PlayerInput
 * keeps the W/A/S/D state, and each frame a held key moves the player along the world axes and
 * sends the new position to all.
 */
using System.Collections.Generic;
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class ServerPlayer : MonoBehaviour
    {
        /// <summary>
        /// Server players by client id: OnPlayerName adds them and OnDestroy removes them, and
        /// NetworkManager destroys a leaving client's player, which takes it out.
        /// </summary>
        public static Dictionary<ushort, ServerPlayer> List { get; } = new();

        [Header("Movement")]
        [Tooltip("Where a new player appears.")]
        public Vector3 spawnPosition = new Vector3(0f, 1f, 0f);
        [Tooltip("Metres a second while a key is held.")]
        public float moveSpeed = 5f;

        public ushort Id { get; private set; }
        public string Username { get; private set; }

        /// <summary>
        /// W, A, S, D in the order PlayerInput sends them, kept until the next such message.
        /// </summary>
        private readonly bool[] _inputs = new bool[4];

        private void Update()
        {
            var direction = Vector3.zero;
            if (_inputs[0]) direction += Vector3.forward;
            if (_inputs[1]) direction -= Vector3.right;
            if (_inputs[2]) direction -= Vector3.forward;
            if (_inputs[3]) direction += Vector3.right;
            // Opposite keys cancel, and with no net direction the player neither moves nor sends,
            // so clients hear a position only while it changes. Normalizing keeps W+D at 5 m/s,
            // not about 7.07.
            if (direction.magnitude == 0f)
                return;

            // At 5 m/s and a 1/60 s frame, a step is about 0.083 m.
            transform.position += direction.normalized * (moveSpeed * Time.deltaTime);
            var message = Message.Create(MessageSendMode.Unreliable, ServerToClientId.PlayerMovement);
            message.AddUShort(Id);
            message.AddVector3(transform.position);
            NetworkManager.Singleton.Server.SendToAll(message);
        }

        private void OnDestroy()
        {
            List.Remove(Id);
        }

        private Message SpawnMessage()
        {
            var message = Message.Create(MessageSendMode.Reliable, ServerToClientId.SpawnPlayer);
            message.AddUShort(Id);
            message.AddString(Username);
            message.AddVector3(transform.position);
            return message;
        }

        [MessageHandler((ushort)ClientToServerId.PlayerName)]
        private static void OnPlayerName(ushort fromClientId, Message message)
        {
            string username = message.GetString();
            var server = NetworkManager.Singleton.Server;
            // Sent to the newcomer alone, before its own player exists, so it hears of each
            // earlier player once; the broadcast below then announces the newcomer to everyone,
            // itself included.
            foreach (var other in List.Values)
                server.Send(other.SpawnMessage(), fromClientId);

            var prefab = NetworkManager.Singleton.serverPlayerPrefab;
            // The spawn position is read from the prefab template's component, so the template's
            // setting applies.
            var player = Instantiate(prefab, prefab.GetComponent<ServerPlayer>().spawnPosition, Quaternion.identity).GetComponent<ServerPlayer>();
            player.name = $"Player {fromClientId} ({username})";
            player.Id = fromClientId;
            player.Username = username;
            List[fromClientId] = player;
            server.SendToAll(player.SpawnMessage());
        }

        [MessageHandler((ushort)ClientToServerId.PlayerInput)]
        private static void OnPlayerInput(ushort fromClientId, Message message)
        {
            // All four bools are read before the lookup; a message from a client with no player is
            // simply dropped.
            bool[] inputs = { message.GetBool(), message.GetBool(), message.GetBool(), message.GetBool() };
            if (List.TryGetValue(fromClientId, out var player))
                inputs.CopyTo(player._inputs, 0);
        }
    }
}
