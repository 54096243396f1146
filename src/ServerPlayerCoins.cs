using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Server-side coin component for a given player. Add this to the SAME GameObject as your server-side Player.
    /// It:
    ///  - Maintains authoritative coinCount
    ///  - Broadcasts PUBLIC update (so everyone's leaderboard/name can refresh)
    ///  - Sends PRIVATE update to the owner (ClientLocalCoinsUI)
    /// </summary>
    public class ServerPlayerCoins : MonoBehaviour
    {
        [SerializeField] private int coinCount;

        private ServerPlayer _player;
        private bool _initialBroadcastSent;

        public ushort ConnectionId => _player != null ? _player.Id : (ushort)0;
        public string ConnectionUserName => _player != null ? _player.Username : "Unknown";

        public int Current => coinCount;
        
        private void Awake()
        {
            _player = GetComponent<ServerPlayer>();
            if (_player == null)
            {
                Debug.LogError("[ServerPlayerCoins] Must be on same GameObject as ServerPlayer.");
            }
        }

        private void Start()
        {
            BroadcastInitialIfNeeded();
        }

        private void BroadcastInitialIfNeeded()
        {
            if (_initialBroadcastSent) return;
            _initialBroadcastSent = true;

            // PRIVATE to self
            var msgSelf = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.PlayerCoinUpdateSelf);
            msgSelf.AddInt(coinCount);
            NetworkManager.Singleton.Server.Send(msgSelf, ConnectionId, true);

            // PUBLIC to all
            ServerCoinsService.Instance?.BroadcastPublicCoinUpdate(ConnectionId, ConnectionUserName, coinCount);
        }

        public void AddCoins(int amount)
        {
            coinCount += amount;

            // PRIVATE
            var msgSelf = Message.Create(MessageSendMode.Reliable, (ushort)ObjServerToClientId.PlayerCoinUpdateSelf);
            msgSelf.AddInt(coinCount);
            NetworkManager.Singleton.Server.Send(msgSelf, ConnectionId, true);
            
            // PUBLIC
            ServerCoinsService.Instance?.BroadcastPublicCoinUpdate(ConnectionId, ConnectionUserName, coinCount);
        }
    }
}
