/*
 * Shows the local player's coin total in a label that is moved above a follow target on every late
 * update and turned to match the main camera's facing. A static handler receives the private coin
 * message, finds the first active instance of this component and stores and displays the new
 * total.
 */
using TMPro;
using UnityEngine;
using Riptide; // [MessageHandler]

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Client-side UI that only listens to PRIVATE coin updates for the local player.
    /// </summary>
    public class ClientLocalCoinsUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI coinText;
        [SerializeField] private UnityEngine.Transform followTarget;
        [SerializeField] private Vector3 offset = new Vector3(0, 2f, 0);
        
        private int _coins;

        private void LateUpdate()
        {
            if (coinText == null || followTarget == null)
                return;

            // Position above the player
            coinText.transform.position = followTarget.position + offset;

            // Face camera
            if (Camera.main != null)
            {
                // Copying the camera's forward keeps the label parallel to the view plane.
                coinText.transform.forward = Camera.main.transform.forward;
            }
        }

        [MessageHandler((ushort)ObjServerToClientId.PlayerCoinUpdateSelf)]
        private static void OnSelfCoinUpdate(Message msg)
        {
            // The message carries only the new total as an int. It is dropped when no UI instance
            // exists.
            int newCoin = msg.GetInt();

            var ui = Object.FindFirstObjectByType<ClientLocalCoinsUI>();
            if (ui != null)
                ui.Apply(newCoin);
        }

        private void Apply(int newTotal)
        {
            _coins = newTotal;
            if (coinText != null)
            {
                coinText.text = $"Coins: {_coins}";
            }
        }
    }
}
