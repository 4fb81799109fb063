/*
 * Shows dialogue choices in a window that is switched on and off through a CanvasGroup's alpha,
 * raycast blocking and interactability. ShowOptions clears any earlier buttons, clones the
 * template under the container for each non-null option, subscribes to each clone's click and
 * hover events, and records the clone in the spawned list. ClearOptions undoes that subscription
 * and destroys the clones. A click comes back out as the option's own Index through
 * OnOptionSelected, and the exit button raises OnExitRequested; the box only reports these and
 * does not act on them. Awake, OnEnable and Hide all leave the window empty and invisible.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDERIA.Speak
{
    public sealed class SpeakBox : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private CanvasGroup windowCanvasGroup;
        [SerializeField] private TMP_Text statusText;
        [SerializeField] private Transform optionsContainer;
        /// <summary>
        /// Cloned once per option. A clone without a SpeakOptionButton is destroyed right after
        /// instantiation. Each clone is activated, so the template itself can stay inactive.
        /// </summary>
        [SerializeField] private GameObject optionTemplate;
        [SerializeField] private Button exitButton;

        [Header("Debug")]
        [SerializeField] private bool debugLogs;

        /// <summary>
        /// Set to true only at the end of ShowOptions with a non-empty list. Every ClearOptions
        /// resets it, so Hide, OnEnable, OnDisable and the next ShowOptions all drop it.
        /// </summary>
        [SerializeField] private bool _awaitingChoice;
        public bool IsAwaitingChoice => _awaitingChoice;

        public event Action<int> OnOptionSelected;
        public event Action OnExitRequested;

        /// <summary>
        /// Holds the clones from the current ShowOptions. ClearOptions uses only this list to
        /// unsubscribe and destroy them.
        /// </summary>
        private readonly List<SpeakOptionButton> _spawned = new();

        private void Awake()
        {
            if (windowCanvasGroup == null)
                Debug.LogError("[SpeakBox] Falta windowCanvasGroup.", this);
            if (optionsContainer == null)
                Debug.LogError("[SpeakBox] Falta optionsContainer.", this);
            if (optionTemplate == null)
                Debug.LogError("[SpeakBox] Falta optionTemplate.", this);

            // Subscribed here and removed in OnDestroy, not in OnEnable/OnDisable, so disabling
            // and re-enabling the object does not stack duplicate listeners.
            if (exitButton != null)
                exitButton.onClick.AddListener(HandleExitClicked);

            SetVisible(false);
            ClearOptions();
        }

        private void OnEnable()
        {
            SetVisible(false);
            ClearOptions();
            SetStatus("Charla");
        }

        private void OnDisable()
        {
            // Disabling drops the buttons and the awaiting flag but leaves visibility alone;
            // OnEnable hides the window when the object comes back.
            ClearOptions();
        }

        private void OnDestroy()
        {
            if (exitButton != null)
                exitButton.onClick.RemoveListener(HandleExitClicked);
        }

        public void ShowOptions(IReadOnlyList<SpeakOption> options)
        {
            if (debugLogs)
                Debug.Log($"[SpeakBox] ShowOptions: {options?.Count ?? 0}");

            // Clearing first means a second call replaces the buttons instead of adding to them.
            // For example, showing 3 options and then 2 leaves exactly 2 buttons.
            ClearOptions();

            // A null or empty list closes the window, and _awaitingChoice stays false after
            // ClearOptions.
            if (options == null || options.Count == 0)
            {
                if (debugLogs)
                    Debug.LogWarning("[SpeakBox] ShowOptions sin opciones. No se abre.");
                SetVisible(false);
                return;
            }

            for (int i = 0; i < options.Count; i++)
            {
                SpeakOption option = options[i];
                // Null entries are skipped, so there can be fewer buttons than options.Count.
                if (option == null) continue;

                GameObject go = Instantiate(optionTemplate, optionsContainer);
                go.SetActive(true);

                SpeakOptionButton button = go.GetComponent<SpeakOptionButton>();
                if (button == null)
                {
                    Debug.LogWarning("[SpeakBox] optionTemplate sin SpeakOptionButton.", this);
                    Destroy(go);
                    continue;
                }

                // The button gets option.Index rather than the loop position i. With options
                // [null, {Index 7}], the single button reports 7.
                button.Setup(option.Index, option.Text);
                button.OnClick += HandleOptionClicked;
                button.OnHoverEnter += HandleOptionHoverEnter;
                button.OnHoverExit += HandleOptionHoverExit;
                _spawned.Add(button);
            }

            _awaitingChoice = true;
            SetVisible(true);
            if (debugLogs)
                Debug.Log($"[SpeakBox] ShowOptions: {options.Count} opciones.");
        }

        public void Hide()
        {
            if (debugLogs)
                Debug.Log("[SpeakBox] Hide");
            ClearOptions();
            SetVisible(false);
        }

        public void SetStatus(string text)
        {
            if (statusText != null)
                statusText.text = text;
        }

        private void HandleOptionClicked(int index)
        {
            if (debugLogs)
                Debug.Log($"[SpeakBox] Opción {index} seleccionada.");
            OnOptionSelected?.Invoke(index);
        }

        private void HandleOptionHoverEnter(int index)
        {
        }

        private void HandleOptionHoverExit(int index)
        {
        }

        private void HandleExitClicked()
        {
            if (debugLogs)
                Debug.Log("[SpeakBox] ExitButton pulsado.");
            OnExitRequested?.Invoke();
        }

        private void SetVisible(bool visible)
        {
            if (windowCanvasGroup == null)
                return;

            // Hiding through the CanvasGroup keeps the GameObject active, so the exit listener and
            // the events still work while the window is invisible.
            windowCanvasGroup.alpha = visible ? 1f : 0f;
            windowCanvasGroup.blocksRaycasts = visible;
            windowCanvasGroup.interactable = visible;
        }

        private void ClearOptions()
        {
            _awaitingChoice = false;
            // The null check skips buttons that were already destroyed elsewhere. The list is
            // emptied afterwards either way.
            for (int i = 0; i < _spawned.Count; i++)
            {
                SpeakOptionButton btn = _spawned[i];
                if (btn == null) continue;
                // Destroy only takes effect at the end of the frame. Unsubscribing first stops a
                // doomed button from raising events into this box in the meantime.
                btn.OnClick -= HandleOptionClicked;
                btn.OnHoverEnter -= HandleOptionHoverEnter;
                btn.OnHoverExit -= HandleOptionHoverExit;
                Destroy(btn.gameObject);
            }
            _spawned.Clear();
        }
    }
}
