/*
 * Shows a panel with the hovered object's name, or "Interact" when the name is empty, plus its
 * icon. Hide acts only for the target last shown, so a late exit from an old target leaves a newer
 * prompt visible.
 */
using UnityEngine;
using UnityEngine.UI;  // for Image

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class HoverPromptUI : MonoBehaviour
    {
        [Header("UI")]
        public GameObject panel;
        public TMPro.TextMeshProUGUI label;
        public Image icon;

        private Interactable _showingFor;

        private void Awake()
        {
            if (panel) panel.SetActive(false);
        }

        public void Show(Interactable target)
        {
            _showingFor = target;
            if (!panel) return;

            if (label) label.text = string.IsNullOrEmpty(target.displayName) ? "Interact" : target.displayName;
            if (icon)  icon.sprite = target.icon;

            panel.SetActive(true);
        }

        public void Hide(Interactable target)
        {
            if (_showingFor != target) return;
            if (panel) panel.SetActive(false);
            _showingFor = null;
        }
    }
}
