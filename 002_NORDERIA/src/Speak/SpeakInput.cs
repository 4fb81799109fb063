using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using NORDERIA.Bootstrap;

namespace NORDERIA.Speak
{
    /// <summary>
    /// Captura el click global (ratón, tecla de avance o Escape) y lo traduce a
    /// <see cref="ISpeakService.RequestAdvance"/>. Mientras hay opciones abiertas
    /// el input se ignora; con una opción de Chával pendiente, el click completa
    /// la línea en curso o cancela la pausa de elección.
    /// </summary>
    public sealed class SpeakInput : MonoBehaviour
    {
        [SerializeField] private Key advanceKey = Key.Space;
        [SerializeField] private bool debugLogs;

        private ISpeakService _service;
        // True tras recibir opciones sin haber recibido aún la selección (modo Decision).
        private bool _awaitingChoice;
        // True cuando hay opción de Chával pendiente.
        private bool _awaitingChavalOption;

        private void Awake()
        {
            _service = AppRoot.Exists
                ? AppRoot.Instance.SpeakService
                : null;

            if (_service == null)
            {
                Debug.LogError("[SpeakInput] AppRoot.Instance.SpeakService no disponible.", this);
            }
        }

        private void OnEnable()
        {
            if (_service != null)
            {
                // Subscribed only if the service was found in Awake. If it was not, this component
                // never reacts to dialogue events and Update returns at once.
                _service.OnDialogueLine          += HandleLine;
                _service.OnDialogueOptions       += HandleOptions;
                _service.OnDialogueEnded         += HandleEnded;
                _service.OnChavalOptionPending   += HandleChavalOptionPending;
            }
        }

        private void OnDisable()
        {
            if (_service != null)
            {
                _service.OnDialogueLine          -= HandleLine;
                _service.OnDialogueOptions       -= HandleOptions;
                _service.OnDialogueEnded         -= HandleEnded;
                _service.OnChavalOptionPending   -= HandleChavalOptionPending;
            }
        }

        private void Update()
        {
            if (_service == null) return;

            // A press of any of the three counts as one click. Escape advances like the advance
            // key and does not end the dialogue. Mouse.current and Keyboard.current are null when
            // no such device is present.
            bool click = (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
                      || (Keyboard.current != null && Keyboard.current[advanceKey].wasPressedThisFrame)
                      || (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame);

            // Opción de Chával pendiente: el click completa la línea si aún se
            // está escribiendo; si ya terminó, cancela la pausa de elección.
            if (_awaitingChavalOption)
            {
                // This is checked before _awaitingChoice, so a pending Chával option takes clicks
                // even while options are open.
                if (!click) return;
                if (_service.IsChavalTyping())
                {
                    if (debugLogs) Debug.Log("[SpeakInput] CompleteChavalText.");
                    _service.CompleteChavalText();
                    return;
                }
                // Cleared before cancelling. Only a new OnChavalOptionPending sets it again, so
                // later clicks go through the normal path.
                _awaitingChavalOption = false;
                if (debugLogs) Debug.Log("[SpeakInput] CancelChoicePause.");
                _service.CancelChoicePause();
                return;
            }

            // While options are open, clicks are swallowed and only SpeakBox buttons move the talk
            // on. The flag is cleared by the next line or by the end of the dialogue, not by the
            // selection itself.
            if (_awaitingChoice) return;
            if (!click) return;

            if (debugLogs) Debug.Log("[SpeakInput] RequestAdvance.");
            _service.RequestAdvance();
        }

        private void HandleLine(string speakerId, string text)
        {
            // A new line closes any pending choice or Chával option.
            _awaitingChoice = false;
            _awaitingChavalOption = false;
        }

        private void HandleOptions(IReadOnlyList<SpeakOption> options)
        {
            _awaitingChoice = true;
        }

        private void HandleEnded(SpeakOrigin origin)
        {
            _awaitingChoice = false;
            _awaitingChavalOption = false;
        }

        private void HandleChavalOptionPending()
        {
            _awaitingChavalOption = true;
        }
    }
}
