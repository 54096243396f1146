/*
 * Polls the client connection on a fixed interval and invokes a UnityEvent once per component
 * instance after the local client connects. It can also wait until that client's ClientPlayer is
 * registered. The poll runs in a coroutine that starts on enable and stops on disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class OnClientJoinEvent : MonoBehaviour
    {
        [Header("When to fire")]
        [Tooltip("How often to poll the condition (seconds).")]
        public float pollInterval = 0.2f;
        [Tooltip("If ON, waits until your local ClientPlayer exists (more strict). If OFF, fires as soon as the client is connected.")]
        public bool waitForLocalPlayer = false;

        [Header("Event")]
        public UnityEvent onJoined;

        /// <summary>
        /// Never reset, so re-enabling after the event has fired starts a loop that exits at once
        /// without invoking again.
        /// </summary>
        private bool _fired;
        private Coroutine _loop;

        private void OnEnable()
        {
            _loop = StartCoroutine(WaitLoop());
        }

        private void OnDisable()
        {
            if (_loop != null)
                StopCoroutine(_loop);
            _loop = null;
        }

        private IEnumerator WaitLoop()
        {
            // Zero or negative intervals fall back to 0.2 seconds; the value is read only when the
            // loop starts.
            var wait = new WaitForSeconds(pollInterval <= 0f ? 0.2f : pollInterval);

            while (!_fired)
            {
                if (IsClientConnected())
                {
                    if (!waitForLocalPlayer || HasLocalPlayerObject())
                        FireOnce();
                }

                yield return wait;
            }
        }

        private bool IsClientConnected()
        {
            return NetworkManager.Singleton != null
                   && NetworkManager.Singleton.Client != null
                   && NetworkManager.Singleton.Client.IsConnected;
        }

        private bool HasLocalPlayerObject()
        {
            // Reference pattern used: ClientPlayer.list keyed by Client.Id
            if (ClientPlayer.list == null) return false;

            // Reached only after IsClientConnected returned true, so Singleton is non-null here.
            var client = NetworkManager.Singleton.Client;
            if (client == null) return false;

            return ClientPlayer.list.ContainsKey(client.Id);
        }

        private void FireOnce()
        {
            if (_fired) return;
            _fired = true;

            onJoined?.Invoke();
        }
    }
}
