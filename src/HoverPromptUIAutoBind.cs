/*
 * Connects the sibling hover prompt to a raycast interactor that may spawn later. A coroutine
 * started on enable retries at a fixed interval while unbound. Once it finds an interactor, it
 * subscribes the prompt's Show and Hide to the interactor's hover enter and exit events. Disabling
 * unsubscribes and clears the binding.
 */
using System.Collections;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [RequireComponent(typeof(HoverPromptUI))]
    public class HoverPromptUIAutoBind : MonoBehaviour
    {
        [Header("Finder")]
        [Tooltip("Optional: restrict search to a specific root by tag (e.g., your local player root). Leave empty to search the whole scene.")]
        public string interactorRootTag = ""; // e.g. "LocalPlayer"

        [Tooltip("How often to retry binding if the interactor isn't spawned yet.")]
        public float retryInterval = 0.3f;

        private HoverPromptUI _ui;
        private RaycastInteractor _bound;

        private void Awake()
        {
            _ui = GetComponent<HoverPromptUI>();
        }

        private void OnEnable()
        {
            StartCoroutine(BindLoop());
        }

        private void OnDisable()
        {
            Unbind();
        }

        private IEnumerator BindLoop()
        {
            // The interval is floored at 0.05 s. The wait object is built once, so changing
            // retryInterval afterwards does not affect a running loop.
            var wait = new WaitForSeconds(Mathf.Max(0.05f, retryInterval));
            while (true)
            {
                // The loop searches only while unbound. After binding, it keeps waking but does
                // nothing.
                if (_bound == null)
                {
                    var interactor = FindInteractor();
                    if (interactor != null) Bind(interactor);
                }

                yield return wait; // loop in case it wasn't found yet
            }
        }

        private RaycastInteractor FindInteractor()
        {
            // With a tag set and a matching root, only that root's children are searched, inactive
            // ones included, and a miss returns null. An empty tag, or a tag with no matching
            // object, searches the whole scene.
            if (!string.IsNullOrEmpty(interactorRootTag))
            {
                var root = GameObject.FindGameObjectWithTag(interactorRootTag);
                if (root)
                {
                    var local = root.GetComponentInChildren<RaycastInteractor>(includeInactive: true);
                    return local; // could be null if not spawned yet
                }
            }
            return Object.FindFirstObjectByType<RaycastInteractor>();
        }

        private void Bind(RaycastInteractor interactor)
        {
            if (interactor == null || _ui == null) return;

            interactor.onHoverEnter.AddListener(_ui.Show);
            interactor.onHoverExit.AddListener(_ui.Hide);
            _bound = interactor;

            // Initialize to current state (usually null at start)
            if (interactor.Current != null) _ui.Show(interactor.Current);
        }

        private void Unbind()
        {
            if (_bound != null)
            {
                // RemoveListener matches on the same target and method, which holds because _ui
                // does not change after Awake.
                _bound.onHoverEnter.RemoveListener(_ui.Show);
                _bound.onHoverExit.RemoveListener(_ui.Hide);
                _bound = null;
            }
        }
    }
}
