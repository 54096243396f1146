/*
 * Marks an object as something the hover prompt can present, holding its display name, icon, focus
 * flag and per-object focus events. Resetting the component in the editor makes its collider
 * solid.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class Interactable : MonoBehaviour
    {   
        [Header("Display")]
        public string displayName = "Object";
        public Sprite icon;
        public bool focusable = true;

        [Header("Focus Events (per-object)")]
        public UnityEvent onFocusEnter;
        public UnityEvent onFocusExit;

        private void Reset()
        {
            // Prefer non-trigger for raycast
            var c = GetComponent<Collider>();
            if (c) c.isTrigger = false;
        }
    }
}
