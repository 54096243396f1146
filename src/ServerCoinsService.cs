/*
 * Server-side sender of coin data. It broadcasts one player's public line (id, name, total) to
 * every client. When a client connects, it sends that client a table built from all coin
 * components in the scene. It keeps one static instance, destroying the game object of a later
 * duplicate, and subscribes to connections only if the server exists on enable.
 */
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Server-side aggregator/broadcaster for coins and leaderboard snapshot.
    /// </summary>
    public class ServerCoinsService : MonoBehaviour
    {
        public static ServerCoinsService Instance { get; private set; }
        
        private void Awake()
        {
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
        }
        
        private void OnEnable()
        {
            if (NetworkManager.Singleton?.Server != null)
                NetworkManager.Singleton.Server.ClientConnected += OnClientConnected;
        }

        private void OnDisable()
        {
            if (NetworkManager.Singleton?.Server != null)
                NetworkManager.Singleton.Server.ClientConnected -= OnClientConnected;
        }

        private void OnClientConnected(object sender, ServerConnectedEventArgs e)
        {
            SendSnapshot(e.Client.Id);
        }

        /// <summary>
        /// Call from server when a player's coin changes (or on connect).
        /// Broadcasts PUBLIC (id, username, totalCoin) to ALL.
        /// </summary>
        public void BroadcastPublicCoinUpdate(ushort playerId, string playerUsername, int coin)
        {
            // Writes id, name and coin in the order the leaderboard's public update handler reads
            // them.
            var msg = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.PlayerCoinPublicUpdate);
            msg.AddUShort(playerId);
            msg.AddString(playerUsername);
            msg.AddInt(coin);
            NetworkManager.Singleton.Server.SendToAll(msg, true);
        }

        /// <summary>
        /// Sends aggregated table to a single client (on connect).
        /// </summary>
        public void SendSnapshot(ushort toClientId)
        {
            // The table is gathered at send time, so it lists whichever coin components exist
            // then. The int count comes before the id/coin pairs, matching the snapshot reader.
            var rows = FindObjectsOfType<ServerPlayerCoins>();
            var msg = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.LeaderboardSnapshot);
            msg.AddInt(rows.Length);
            foreach (var row in rows)
            {
                msg.AddUShort(row.ConnectionId);
                msg.AddInt(row.Current);
            }
            NetworkManager.Singleton.Server.Send(msg, toClientId, true);
        }
    }
}
