/*
 * Every frame this casts a ray or sphere from an origin transform and looks for a focusable
 * Interactable on the hit collider or its parents. When that target changes, it fires the target's
 * focus events and this component's hover events. It then reads NetId and PrefabId from a
 * ClientNetObjectLink above the hit collider. On a key or mouse press, limited by a cooldown, it
 * raises a local event and, if the client is connected, sends a reliable TryInteract message
 * carrying the NetId. Update, OnDisable and the gizmo drawing share _current and _lastHit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Attach a world-space raycast to any object you want to act as an "interaction beam":
    /// - Ideal for: UI pointers, tools, laser pointers, VR controllers, pads/buttons.
    /// - Draws debug gizmos, tracks hit info, raises events,
    ///   and can send Try-Interact to server with the NetId of the highlighted item.
    ///
    /// The NetId is read from the ClientNetObjectLink found on the hit collider or its parents.
    /// </summary>
    [DisallowMultipleComponent]
    public class RaycastInteractor : MonoBehaviour
    {
        [Header("Ray / Cast Settings")]
        [Tooltip("Usually your Camera transform.")]
        public Transform rayOrigin;
        /// <summary>
        /// Length of both the ray and the sphere cast, and of the gizmo line.
        /// </summary>
        public float maxDistance = 4f;
        /// <summary>
        /// ~0 sets every bit, so by default every layer is tested.
        /// </summary>
        public LayerMask interactableMask = ~0;
        public bool useSphereCast = false;
        public float sphereRadius = 0.15f;
        /// <summary>
        /// True maps to QueryTriggerInteraction.Collide, false to Ignore.
        /// </summary>
        public bool includeTriggers = false;

        [Header("Interaction Input")]
        [Tooltip("Send TryInteract to server when input is pressed.")]
        public bool sendInteractToServer = true;
        [Tooltip("Use this key for interact (e.g., 'E').")]
        public bool useKey = true;
        public KeyCode key = KeyCode.E;
        [Tooltip("Also allow mouse button to interact.")]
        public bool useMouseButton = false;
        [Range(0, 2)] public int mouseButton = 0;
        [Tooltip("Cooldown between interaction sends (seconds).")]
        public float interactCooldown = 0.15f;

        [Header("UI / Events")]
        public InteractableEvent onHoverEnter;
        public InteractableEvent onHoverExit;
        [Tooltip("Invoke when we locally attempted an interaction (input pressed).")]
        public InteractableEvent onInteractLocal;

        [Header("Debug")]
        public bool drawGizmos = true;

        // ---------------------------------------------------------------------
        // Runtime state
        // ---------------------------------------------------------------------
        private Interactable _current;
        /// <summary>
        /// Overwritten every frame, and reset to default when nothing is hit.
        /// </summary>
        private RaycastHit _lastHit;
        /// <summary>
        /// Presses before this Time.time are dropped, not queued; it starts at 0, so the first
        /// press is accepted.
        /// </summary>
        private float _nextInteractTime;

        public Interactable Current => _current;
        public Vector3 HitPoint => _lastHit.point;
        /// <summary>
        /// 0 means no target or no link; no message is sent with 0.
        /// </summary>
        public uint CurrentNetId { get; private set; }
        public ushort CurrentPrefabId { get; private set; }
        

        void Awake()
        {
            // Unity's bool check also treats a destroyed transform as missing.
            if (!rayOrigin)
            {
                // default to main camera or this transform
                rayOrigin = Camera.main ? Camera.main.transform : transform;
            }
        }

        void Update()
        {
            // ---- hover detection ----
            // keep last hit for gizmos and NetId lookup
            Interactable newTarget = CastForInteractable(out _lastHit);

            // The old target gets its exit events before the new one gets enter events; an
            // unchanged target fires nothing.
            if (newTarget != _current)
            {
                if (_current != null) { _current.onFocusExit?.Invoke(); onHoverExit?.Invoke(_current); }
                _current = newTarget;
                if (_current != null) { _current.onFocusEnter?.Invoke(); onHoverEnter?.Invoke(_current); }
            }

            // read NetId from current highlighted object
            if (_current != null)
            {
                // The link is searched from the hit collider upward, so it may sit on a different
                // ancestor than the Interactable.
                var link = _lastHit.collider ? _lastHit.collider.GetComponentInParent<ClientNetObjectLink>() : null;
                CurrentNetId = link ? link.NetId : 0u;
                CurrentPrefabId = (link ? link.PrefabId : (ushort)0);
            }
            else
            {
                CurrentNetId = 0;
                CurrentPrefabId = 0;
            }
            // ---- interaction (rate-limited single input) ----
            if (sendInteractToServer && _current != null && Time.time >= _nextInteractTime)
            {
                // GetKeyDown and GetMouseButtonDown are true only on the press frame, so holding
                // the input does not repeat.
                if ((useKey && Input.GetKeyDown(key)) || (useMouseButton && Input.GetMouseButtonDown(mouseButton)))
                {
                    // UI/native ping
                    onInteractLocal?.Invoke(_current);

                    // Send to server with the highlighted object's NetId
                    if (CurrentNetId != 0 && IsClientConnected())
                    {
                        var m = Message.Create(MessageSendMode.Reliable, InteractClientToServerId.TryInteract);
                        m.AddUInt(CurrentNetId);
                        // shouldRelease hands the message back for reuse after sending, so m must
                        // not be touched afterwards.
                        NetworkManager.Singleton.Client.Send(m, shouldRelease: true);
                    }

                    // The cooldown starts even when nothing was sent because NetId was 0 or the
                    // client was offline. With a press at 10.0 and a cooldown of 0.15, the next
                    // press is accepted at 10.15; with a cooldown of 0, at 10.01.
                    _nextInteractTime = Time.time + Mathf.Max(0.01f, interactCooldown);
                }
            }
        }

        // single place to check client connectivity (kept defensive for demos)
        bool IsClientConnected()
        {
            // The short-circuit order stops each later check from running on a null.
            return NetworkManager.Singleton != null &&
                   NetworkManager.Singleton.Client != null &&
                   NetworkManager.Singleton.Client.IsConnected;
        }

        Interactable CastForInteractable(out RaycastHit hit)
        {
            // The out parameter must be assigned before the early returns.
            hit = default;

            if (!rayOrigin)
                return null;

            Ray ray = new Ray(rayOrigin.position, rayOrigin.forward);
            var trigger = includeTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore;

            // Only the nearest hit counts, so a non-interactable collider in front hides anything
            // behind it.
            bool didHit = useSphereCast
                ? Physics.SphereCast(ray, sphereRadius, out hit, maxDistance, interactableMask.value, trigger)
                : Physics.Raycast(ray, out hit, maxDistance, interactableMask.value, trigger);

            if (!didHit)
                return null;

            // Walk up the hierarchy in case the collider is on a child
            var interactable = hit.collider.GetComponentInParent<Interactable>();
            // A non-focusable Interactable is treated as no target, which makes Update fire the
            // exit events.
            if (interactable != null && interactable.focusable)
                return interactable;

            return null;
        }

        void OnDisable()
        {
            // Clears focus so listeners don't keep showing a hover after the component is
            // disabled.
            if (_current != null) { _current.onFocusExit?.Invoke(); onHoverExit?.Invoke(_current); _current = null; }
            CurrentNetId = 0;
            CurrentPrefabId = 0;
        }

        /// <summary>
        /// Serializable so the event can be wired in the inspector.
        /// </summary>
        [System.Serializable]
        public class InteractableEvent : UnityEvent<Interactable> { }

        void OnDrawGizmos()
        {
            if (!drawGizmos) return;
            // Falls back to this transform when rayOrigin is unset, as in edit mode before Awake
            // runs.
            Vector3 origin = rayOrigin ? rayOrigin.position : transform.position;
            Vector3 dir = rayOrigin ? rayOrigin.forward : transform.forward;

            Gizmos.color = Color.cyan;
            if (useSphereCast)
            {
                Gizmos.DrawWireSphere(origin, sphereRadius);
                Gizmos.DrawLine(origin, origin + dir * maxDistance);
                Gizmos.DrawWireSphere(origin + dir * maxDistance, sphereRadius);
            }
            else
            {
                Gizmos.DrawLine(origin, origin + dir * maxDistance);
            }

            if (_current != null)
            {
                Gizmos.color = Color.yellow;
                // Marks the last hit point, only while a target is held.
                Gizmos.DrawWireSphere(HitPoint, 0.05f);
            }
        }
    }
}
