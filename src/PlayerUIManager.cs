/*
 * Keeps a player's name label facing along the line from the local player each frame and sets the
 * text it shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Riptide.Demos.Steam.PlayerHosted
{
    internal class PlayerUIManager : MonoBehaviour
    {
        [SerializeField] private Text usernameText;

        /// <summary>
        /// Does nothing until the local client's id appears in ClientPlayer.list.
        /// </summary>
        private void Update()
        {
            // Turn the label so it faces away from the local player
            if (ClientPlayer.list.TryGetValue(NetworkManager.Singleton.Client.Id, out var localPlayer))
                transform.rotation = Quaternion.LookRotation(transform.position - localPlayer.transform.position);
        }

        internal void SetName(string _name)
        {
            usernameText.text = _name;
        }
    }
}
