/*
 * Base for server-side interactables. It finds the object's NetworkSpawnLink and waits for a
 * nonzero NetId. It then registers with ServerInteractSystem under that id and unregisters on
 * disable. Subclasses supply OnInteract and may override CanInteract, which by default only checks
 * distance.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(NetworkSpawnLink))]
    public abstract class InteractableServerBase : MonoBehaviour
    {
        [Header("Interaction Rules"), Tooltip("Max distance (in meters) the player must be within to interact. Set <= 0 to skip distance check.")]
        public float requiredDistance = 3f;

        protected NetworkSpawnLink link;
        /// <summary>
        /// True only after registration, so OnDisable never unregisters an id this instance did not
        /// add.
        /// </summary>
        private bool _registered;

        protected virtual void Awake()
        {
            link = GetComponent<NetworkSpawnLink>();
        }

        protected virtual void OnEnable()
        {
            StartCoroutine(RegisterWhenReady());
        }

        protected virtual void OnDisable()
        {
            // Passing this lets ServerInteractSystem keep the entry if another object has since
            // registered the same id.
            if (_registered && link != null && link.NetId != 0)
                ServerInteractSystem.Unregister(link.NetId, this);
            _registered = false;
        }

        private System.Collections.IEnumerator RegisterWhenReady()
        {
            // Wait until link assigned NetId by server spawn
            while (link == null || link.NetId == 0)
                yield return null;

            ServerInteractSystem.Register(link.NetId, this);
            _registered = true;
        }

        /// <summary>
        /// Override to implement the actual behavior. Runs on the SERVER only.
        /// </summary>
        public abstract void OnInteract(ServerPlayer player);

        /// <summary>
        /// Optional hook to gate interactions (distance, perms, cooldowns, etc.)
        /// </summary>
        public virtual bool CanInteract(ServerPlayer player)
        {
            if (player == null) return false;

            if (requiredDistance > 0f)
            {
                // Example: with requiredDistance 3, a player 3.5 m away is refused, and one at
                // exactly 3 m passes.
                float d = Vector3.Distance(player.transform.position, transform.position);
                if (d > requiredDistance)
                    return false;
            }

            return true;
        }
    }
}
