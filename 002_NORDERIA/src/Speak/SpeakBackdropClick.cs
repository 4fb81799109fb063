/*
 * Shows a toast when the player left-clicks the backdrop while the SpeakBox is waiting for a
 * choice. Clicks with other buttons, or while no choice is pending, do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using NORDERIA.Bootstrap;
using NORDERIA.Messages;

namespace NORDERIA.Speak
{
    /// <summary>
    /// Click izquierdo en el fondo mientras SpeakBox espera una elección:
    /// muestra el toast del string "speak/exit_to_continue".
    /// </summary>
    public sealed class SpeakBackdropClick : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private SpeakBox speakBox;
        [SerializeField] private bool debugLogs;

        private void Awake()
        {
            if (speakBox == null)
            {
                // This runs only when no SpeakBox is assigned, and it takes the first one in the
                // scene, including inactive ones.
                speakBox = Object.FindFirstObjectByType<SpeakBox>(FindObjectsInactive.Include);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (speakBox == null)
            {
                return;
            }

            if (!speakBox.IsAwaitingChoice)
            {
                return;
            }

            // The toast is skipped if there is no AppRoot or message master.
            if (AppRoot.Exists && AppRoot.Instance.MsgMaster != null)
            {
                if (debugLogs)
                {
                    Debug.Log("[SpeakBackdropClick] Toast speak/exit_to_continue.");
                }
                AppRoot.Instance.MsgMaster.ShowToastFromId(
                    "speak",
                    "exit_to_continue",
                    -1f,
                    MessagePriority.Normal);
            }
        }
    }
}
