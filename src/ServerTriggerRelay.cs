/*
 * Forwards trigger enter and exit events on this object to every IServerTriggerAction component on
 * the same object, along with its NetworkSpawnLink. Events are forwarded only while the server
 * runs and only for colliders that pass the tag filter.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [RequireComponent(typeof(Collider))]
    public class ServerTriggerRelay : MonoBehaviour
    {
        [Tooltip("If set, only colliders with this tag will be relayed.")]
        public string requiredTag = "Player";

        private IServerTriggerAction[] _actions;
        private NetworkSpawnLink _link;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;

            // Actions are collected once here, so IServerTriggerAction components added later are
            // never called.
            _actions = GetComponents<IServerTriggerAction>();
            _link = GetComponent<NetworkSpawnLink>();

            if (_link == null)
                Debug.LogWarning("[ServerTriggerRelay] Missing NetworkSpawnLink; actions may not have a netId.");
        }

        private void OnTriggerEnter(Collider other)
        {
            Debug.Log("[ServerTriggerRelay] OnTriggerEnter: " + other.name);

            if (!IsServerRunning()) return;
            Debug.Log("[Pass A] OnTriggerEnter: " + other.name);
            if (!PassesTag(other)) return;
            Debug.Log("[Pass B] OnTriggerEnter: " + other.name);

            // Actions run in the order GetComponents returned them, and each one gets the same
            // link, which may be null.
            for (int i = 0; i < _actions.Length; i++)
                _actions[i].OnServerTriggerEnter(other, _link);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!IsServerRunning()) return;
            if (!PassesTag(other)) return;

            for (int i = 0; i < _actions.Length; i++)
                _actions[i].OnServerTriggerExit(other, _link);
        }

        private bool PassesTag(Collider other)
        {
            // A null or empty tag lets every collider through.
            return string.IsNullOrEmpty(requiredTag) || other.CompareTag(requiredTag);
        }

        private bool IsServerRunning()
        {
            var nm = NetworkManager.Singleton;
            return nm != null && nm.Server != null && nm.Server.IsRunning;
        }
    }
}
