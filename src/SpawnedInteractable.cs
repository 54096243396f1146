/*
 * Turns trigger enter and exit on this collider into inspector-assignable events that pass along
 * the other collider. Resetting the component in the editor makes the collider a trigger.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [RequireComponent(typeof(Collider))]
    public class SpawnedInteractable : MonoBehaviour
    {
        public UnityEvent<Collider> OnEntered;
        public UnityEvent<Collider> OnExited;

        private void Reset() => GetComponent<Collider>().isTrigger = true;

        private void OnTriggerEnter(Collider other) => OnEntered?.Invoke(other);
        private void OnTriggerExit(Collider other)  => OnExited?.Invoke(other);
    }
}
