/*
 * Connects the speak service to the option box, so service events decide what the box shows and
 * box events trigger calls back into the service. A dialogue start hides the box and resets its
 * status to 'Charla', and each options event rebuilds it. A mode change sets the status to
 * 'Decisión' for Decision and 'Charla' for any other mode, and the end of a dialogue hides the
 * box. Choosing an option hides the box before calling SelectOption, and the exit button calls
 * EndDialogue. Subscriptions follow OnEnable/OnDisable, so a disabled presenter ignores both
 * sides.
 */
using System.Collections.Generic;
using UnityEngine;
using NORDERIA.Bootstrap;

namespace NORDERIA.Speak
{
    /// <summary>
    /// Conecta el service del motor con la vista de opciones de charla
    /// (SpeakBox).
    /// </summary>
    public sealed class SpeakPresenter : MonoBehaviour
    {
        [SerializeField] private SpeakBox speakBox;
        [SerializeField] private bool debugLogs;

        private ISpeakService _service;

        private void Awake()
        {
            _service = AppRoot.Exists
                ? AppRoot.Instance.SpeakService
                : null;

            if (_service == null)
            {
                Debug.LogError("[SpeakPresenter] AppRoot.Instance.SpeakService no disponible.", this);
            }

            // When left unassigned, this falls back to the first SpeakBox in the scene, including
            // inactive ones.
            if (speakBox == null)
                speakBox = FindFirstObjectByType<SpeakBox>(FindObjectsInactive.Include);

            if (speakBox == null)
                Debug.LogError("[SpeakPresenter] Falta SpeakBox.", this);
        }

        private void OnEnable()
        {
            // The service is resolved only once, in Awake. If AppRoot was absent then, service
            // events stay unsubscribed for the life of this component.
            if (_service != null)
            {
                _service.OnDialogueStarted += HandleStarted;
                _service.OnDialogueOptions += HandleOptions;
                // Etiqueta de status: refleja el modo del diálogo.
                _service.OnDialogueMode    += HandleMode;
                _service.OnDialogueEnded   += HandleEnded;
            }

            if (speakBox != null)
            {
                speakBox.OnOptionSelected += HandleOptionSelected;
                speakBox.OnExitRequested  += HandleExitRequested;
            }
        }

        private void OnDisable()
        {
            if (_service != null)
            {
                _service.OnDialogueStarted -= HandleStarted;
                _service.OnDialogueOptions -= HandleOptions;
                _service.OnDialogueMode    -= HandleMode;
                _service.OnDialogueEnded   -= HandleEnded;
            }

            if (speakBox != null)
            {
                speakBox.OnOptionSelected -= HandleOptionSelected;
                speakBox.OnExitRequested  -= HandleExitRequested;
            }
        }

        private void HandleStarted(SpeakOrigin origin)
        {
            if (debugLogs) Debug.Log($"[SpeakPresenter] Started ({origin}).");
            speakBox?.Hide();
            speakBox?.SetStatus("Charla");
        }

        private void HandleOptions(IReadOnlyList<SpeakOption> options)
        {
            if (debugLogs) Debug.Log($"[SpeakPresenter] Options: {options.Count}.");
            speakBox?.ShowOptions(options);
        }

        private void HandleMode(SpeakMode mode)
        {
            speakBox?.SetStatus(mode == SpeakMode.Decision ? "Decisión" : "Charla");
        }

        private void HandleEnded(SpeakOrigin origin)
        {
            if (debugLogs) Debug.Log($"[SpeakPresenter] Ended ({origin}).");
            speakBox?.Hide();
        }

        private void HandleOptionSelected(int index)
        {
            // Hiding first clears the buttons and the awaiting flag. If SelectOption raises new
            // options synchronously, the box is rebuilt after this; otherwise it stays hidden.
            speakBox?.Hide();
            _service?.SelectOption(index);
        }

        private void HandleExitRequested()
        {
            // The box is not hidden here. In this class, only HandleEnded, HandleStarted or a
            // later selection hides it.
            _service?.EndDialogue();
        }
    }
}
