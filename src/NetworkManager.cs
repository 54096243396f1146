/*
 * Holds the server and the client, pumps both each frame, and starts a game: hosting starts the
 * server and connects this client to it, joining connects to the address setting. Once connected
 * the client sends its username. A client that leaves loses its ServerPlayer, and a client told
 * that another one left loses that player's ClientPlayer.
 */
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        [Header("Connection")]
        [Tooltip("Port the server listens on and the client connects to.")]
        public ushort port = 7777;
        [Tooltip("Most clients the server accepts at once.")]
        public ushort maxClientCount = 10;
        [Tooltip("Address a joining client connects to (this machine by default).")]
        public string hostAddress = "127.0.0.1";
        [Tooltip("Name this player is shown under.")]
        public string username = "Player";

        [Header("Player Prefabs")]
        [Tooltip("Server-side player, with ServerPlayer and ServerPlayerCoins.")]
        public GameObject serverPlayerPrefab;
        [Tooltip("This client's own player, with ClientPlayer.")]
        public GameObject localPlayerPrefab;
        [Tooltip("The other clients' players, with ClientPlayer.")]
        public GameObject otherPlayerPrefab;

        public Server Server { get; private set; }
        public Client Client { get; private set; }

        private void Awake()
        {
            Singleton = this;
            Server = new Server();
            Client = new Client();
            Server.ClientDisconnected += OnServerClientDisconnected;
            Client.Connected += OnConnected;
            Client.ClientDisconnected += OnOtherClientDisconnected;
        }

        private void Update()
        {
            Server.Update();
            Client.Update();
        }

        private void OnDestroy()
        {
            Server.Stop();
            Client.Disconnect();
        }

        public void StartHost()
        {
            Server.Start(port, maxClientCount);
            Client.Connect("127.0.0.1", port);
        }

        public void JoinGame()
        {
            Client.Connect(hostAddress, port);
        }

        private void OnConnected(object sender, System.EventArgs e)
        {
            var message = Message.Create(MessageSendMode.Reliable, ClientToServerId.PlayerName);
            message.AddString(username);
            Client.Send(message);
        }

        private void OnServerClientDisconnected(object sender, ServerDisconnectedEventArgs e)
        {
            if (ServerPlayer.List.TryGetValue(e.Client.Id, out var player))
                Destroy(player.gameObject);
        }

        private void OnOtherClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {
            if (ClientPlayer.list.TryGetValue(e.Id, out var player))
                Destroy(player.gameObject);
        }
    }
}
