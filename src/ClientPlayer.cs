/*
 * A client's copy of a player, spawned from the server's SpawnPlayer message from the local or
 * the other players' prefab and named "Player {id} ({username})". The local player sends the
 * state of W/A/S/D each frame, and PlayerMovement places each player where the server has it.
 */
using System.Collections.Generic;
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class ClientPlayer : MonoBehaviour
    {
        public static Dictionary<ushort, ClientPlayer> list = new();

        public ushort Id { get; private set; }

        private bool _isLocal;

        private void Update()
        {
            if (!_isLocal)
                return;

            var message = Message.Create(MessageSendMode.Unreliable, ClientToServerId.PlayerInput);
            message.AddBool(Input.GetKey(KeyCode.W));
            message.AddBool(Input.GetKey(KeyCode.A));
            message.AddBool(Input.GetKey(KeyCode.S));
            message.AddBool(Input.GetKey(KeyCode.D));
            NetworkManager.Singleton.Client.Send(message);
        }

        private void OnDestroy()
        {
            list.Remove(Id);
            var leaderboard = FindFirstObjectByType<ClientCoinsLeaderboard>();
            if (leaderboard != null)
                leaderboard.RemoveRow(Id);
        }

        [MessageHandler((ushort)ServerToClientId.SpawnPlayer)]
        private static void OnSpawnPlayer(Message message)
        {
            ushort id = message.GetUShort();
            string username = message.GetString();
            Vector3 position = message.GetVector3();

            var network = NetworkManager.Singleton;
            bool isLocal = id == network.Client.Id;
            var prefab = isLocal ? network.localPlayerPrefab : network.otherPlayerPrefab;
            var player = Instantiate(prefab, position, Quaternion.identity).GetComponent<ClientPlayer>();
            player.name = $"Player {id} ({username})";
            player.Id = id;
            player._isLocal = isLocal;
            player.GetComponentInChildren<PlayerUIManager>(true).SetName(username);
            list[id] = player;

            // A row made from the snapshot had no name until now.
            var leaderboard = FindFirstObjectByType<ClientCoinsLeaderboard>();
            if (leaderboard != null)
                leaderboard.RefreshRowTextOnly(id);
        }

        [MessageHandler((ushort)ServerToClientId.PlayerMovement)]
        private static void OnPlayerMovement(Message message)
        {
            if (list.TryGetValue(message.GetUShort(), out var player))
                player.transform.position = message.GetVector3();
        }
    }
}
