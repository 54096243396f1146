/*
 * Contract for components that ServerTriggerRelay calls on server-side trigger enter and exit.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public interface IServerTriggerAction
    {
        void OnServerTriggerEnter(Collider other, NetworkSpawnLink link);
        void OnServerTriggerExit(Collider other, NetworkSpawnLink link);
    }
}
