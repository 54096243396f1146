/*
 * On a client, waits until it is connected, and by default until its own ClientPlayer exists. It
 * then sends the server one reliable RequestSpawnSnapshot message with no payload. The polling
 * runs in a coroutine started on enable.
 */
using System.Collections;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class RequestSpawnSnapshotOnJoin : MonoBehaviour
    {
        public bool waitForLocalPlayer = true;
        public float pollInterval = 0.2f;

        /// <summary>
        /// Kept across disable and enable, so a re-enabled component waits again but never sends a
        /// second request.
        /// </summary>
        private bool _sent;

        private void OnEnable()
        {
            StartCoroutine(WaitThenSend());
        }

        private IEnumerator WaitThenSend()
        {
            // Zero or negative intervals fall back to 0.2 seconds.
            var wait = new WaitForSeconds(pollInterval <= 0f ? 0.2f : pollInterval);

            while (!IsClientConnected())
                yield return wait;

            if (waitForLocalPlayer)
            {
                // If snapshot sync depends on knowing which objects are "ours"
                while (!HasLocalPlayer())
                    yield return wait;
            }

            if (!_sent)
            {
                var msg = Message.Create(MessageSendMode.Reliable, ObjClientToServerId.RequestSpawnSnapshot);
                NetworkManager.Singleton.Client.Send(msg);
                _sent = true;
            }
        }

        private bool IsClientConnected()
        {
            return NetworkManager.Singleton != null
                   && NetworkManager.Singleton.Client != null
                   && NetworkManager.Singleton.Client.IsConnected;
        }

        private bool HasLocalPlayer()
        {
            // Only called after the connection check passed, so Singleton is non-null here.
            var client = NetworkManager.Singleton.Client;
            return ClientPlayer.list != null && client != null && ClientPlayer.list.ContainsKey(client.Id);
        }
    }
}
