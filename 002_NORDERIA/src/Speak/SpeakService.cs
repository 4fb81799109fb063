/*
 * Runs dialogue sessions through a SpeakAdapter registered at runtime. A start checks that the
 * gameplay context matches the origin and passes the day and time state to the adapter. On success
 * it switches context and cursor to Dialogue and shows the SpeakBox. The adapter drives the
 * conversation and reports back through the Notify methods, which re-raise the UI events.
 * EndDialogue and the adapter's NotifyEnded both close through CloseSession, which restores the
 * origin's context. Initialize and SetAdapter must both have run before any dialogue can start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.GameState;
using NORDERIA.Messages;
using NORDERIA.UI.Cursor;
using NORDERIA.Gameplay;

namespace NORDERIA.Speak
{
    public sealed class SpeakService : MonoBehaviour, ISpeakService
    {
        [Header("Debug")]
        [SerializeField] private bool debugLogs = false;

        private GameplayContextController _context;
        private CursorManager _cursor;
        private ISpeakVariablesProvider _variables;
        private SpeakAdapter _adapter;
        /// <summary>
        /// Remembers where the active dialogue came from, so CloseSession can return there; reset
        /// to World after each session.
        /// </summary>
        private SpeakOrigin _origin = SpeakOrigin.World;
        /// <summary>
        /// Gates advance, option and cancel input, and keeps a session from being closed twice.
        /// </summary>
        private bool _isActive;

        // --- Eventos UI: publicados por adapter via NotifyX() ---
        public event Action<SpeakOrigin> OnDialogueStarted;
        public event Action<SpeakOrigin> OnDialogueEnded;
        public event Action<string, string> OnDialogueLine;                       // (speakerId, text)
        public event Action<IReadOnlyList<SpeakOption>> OnDialogueOptions;
        public event Action<SpeakMode> OnDialogueMode;
        public event Action<string> OnPuzzleEvent;                                 // (id)
        public event Action OnChavalOptionPending;

        public bool IsActive => _isActive;

        public void Initialize(GameplayContextController context, CursorManager cursor, ISpeakVariablesProvider variables)
        {
            _context = context;
            _cursor = cursor;
            _variables = variables;

            if (_context == null)
                Debug.LogError("[SpeakService] GameplayContextController null.");

            if (_cursor == null)
                Debug.LogError("[SpeakService] CursorManager null.");

            if (_variables == null)
                Debug.LogError("[SpeakService] ISpeakVariablesProvider null.");
        }

        /// <summary>
        /// Only one adapter is held: a different one replaces it with a warning, and the same one
        /// registered again is silent.
        /// </summary>
        public void SetAdapter(SpeakAdapter adapter)
        {
            if (adapter == null) return;

            if (_adapter != null && _adapter != adapter)
            {
                Debug.LogWarning("[SpeakService] Ya había un SpeakAdapter registrado. Se sobrescribe con el nuevo.");
            }

            _adapter = adapter;
        }

        /// <summary>
        /// Clears only when the caller is the registered adapter, so an adapter that was already
        /// replaced cannot unregister its replacement.
        /// </summary>
        public void ClearAdapter(SpeakAdapter adapter)
        {
            if (adapter == null) return;
            if (_adapter != adapter) return;

            _adapter = null;
        }

        public SpeakAdapter GetAdapter()
        {
            return _adapter;
        }

        public bool StartDialogue(string initiator, SpeakOrigin origin)
        {
            if (_adapter == null)
            {
                Debug.LogError("[SpeakService] StartDialogue sin SpeakAdapter registrado (fallo de wiring).");
                return false;
            }

            if (!ValidateContext(origin))
                return false;

            // Without a variables provider, day 1 and time state Normal are used.
            int day = _variables != null ? _variables.GetDay() : 1;
            string time = _variables != null ? _variables.GetTimeState() : "Normal";
            // Set before TryStart, so the values are in place when the dialogue begins.
            _adapter.SetContextVariables(day, time);

            bool started = _adapter.TryStart(initiator);
            return FinishStart(started, origin, initiator);
        }

        public bool StartDialogueByName(string dialogName, SpeakOrigin origin)
        {
            if (_adapter == null)
            {
                Debug.LogError("[SpeakService] StartDialogueByName sin SpeakAdapter registrado (fallo de wiring).");
                return false;
            }

            if (!ValidateContext(origin))
                return false;

            int day = _variables != null ? _variables.GetDay() : 1;
            string time = _variables != null ? _variables.GetTimeState() : "Normal";
            _adapter.SetContextVariables(day, time);

            bool started = _adapter.StartByName(dialogName);
            return FinishStart(started, origin, dialogName);
        }

        /// <summary>
        /// World-origin dialogue needs the World context and Bloc-origin dialogue the Bloc context;
        /// any other origin passes as long as a context controller exists.
        /// </summary>
        private bool ValidateContext(SpeakOrigin origin)
        {
            if (_context == null) return false;

            if (origin == SpeakOrigin.World && !_context.IsWorld)
            {
                Debug.LogWarning($"[SpeakService] Origen World pero contexto actual es {_context.Current}.");
                return false;
            }

            if (origin == SpeakOrigin.Bloc && !_context.IsBloc)
            {
                Debug.LogWarning($"[SpeakService] Origen Bloc pero contexto actual es {_context.Current}.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A failed start shows the speak/nothing_to_say toast and leaves state unchanged. A
        /// successful start marks the session active, switches context, cursor and SpeakBox, tells
        /// the adapter the session is open, and raises OnDialogueStarted last.
        /// </summary>
        private bool FinishStart(bool started, SpeakOrigin origin, string label)
        {
            if (!started)
            {
                ShowNothingToSay();
                if (debugLogs) Debug.LogWarning($"[SpeakService] No se pudo iniciar diálogo '{label}'.");
                return false;
            }

            _origin = origin;
            _isActive = true;

            _context.TrySetContext(GameplayContext.Dialogue);
            _cursor?.SetGameplayContext(GameplayContext.Dialogue);
            _cursor?.SetOverrideCursor(CursorType.Talk, false);

            var speakBox = FindSpeakBox();
            if (speakBox != null) speakBox.gameObject.SetActive(true);
            else Debug.LogWarning("[SpeakService] No se encontró SpeakBox (UI_Speak) en la escena.");

            _adapter.NotifySessionOpened();

            OnDialogueStarted?.Invoke(origin);
            return true;
        }

        public void EndDialogue()
        {
            if (!_isActive) return;
            _adapter?.Cancel();
            // The adapter's cancel path may already have closed the session through NotifyEnded.
            if (_isActive) CloseSession();
        }

        public void NotifyEnded()
        {
            if (!_isActive) return;
            CloseSession();
        }

        private void CloseSession()
        {
            // Cleared first, so an EndDialogue or NotifyEnded triggered while closing returns
            // early instead of closing again.
            _isActive = false;

            // 1) Liberar cursor override y volver al contexto de gameplay World.
            _cursor?.SetOverrideCursor(null, true);
            _cursor?.SetGameplayContext(GameplayContext.World);

            // 2) El contexto vuelve a donde estaba el origen (World o Bloc).
            if (_origin == SpeakOrigin.World) _context?.TrySetContext(GameplayContext.World);
            else _context?.TrySetContext(GameplayContext.Bloc);

            var speakBox = FindSpeakBox();
            if (speakBox != null) speakBox.gameObject.SetActive(false);

            // Listeners receive the ended session's origin before it is reset to World.
            OnDialogueEnded?.Invoke(_origin);
            _origin = SpeakOrigin.World;
        }

        public void RequestAdvance()
        {
            if (!_isActive) return;
            _adapter?.Advance();
        }

        public void SelectOption(int index)
        {
            if (!_isActive) return;
            _adapter?.SelectChoice(index);
        }

        public void CancelChoicePause()
        {
            if (!_isActive) return;
            _adapter?.CancelChoicePause();
        }

        /// <summary>
        /// IsChavalTyping and CompleteChavalText do not check for an active session; they only need
        /// a registered adapter.
        /// </summary>
        public bool IsChavalTyping()
        {
            return _adapter != null && _adapter.IsChavalTyping();
        }

        public void CompleteChavalText()
        {
            _adapter?.CompleteChavalText();
        }

        /// <summary>
        /// Each one re-raises its arguments unchanged as the matching event, whether or not a
        /// session is active.
        /// </summary>
        public void NotifyLine(string speakerId, string text) => OnDialogueLine?.Invoke(speakerId, text);
        public void NotifyOptions(IReadOnlyList<SpeakOption> options) => OnDialogueOptions?.Invoke(options);
        public void NotifyMode(SpeakMode mode) => OnDialogueMode?.Invoke(mode);
        public void NotifyPuzzleEvent(string id) => OnPuzzleEvent?.Invoke(id);
        public void NotifyChavalOptionPending() => OnChavalOptionPending?.Invoke();

        /// <summary>
        /// Includes inactive objects because CloseSession disables the SpeakBox, and the next start
        /// must still find it to enable it again.
        /// </summary>
        private static SpeakBox FindSpeakBox()
        {
            return UnityEngine.Object.FindFirstObjectByType<SpeakBox>(FindObjectsInactive.Include);
        }

        private static void ShowNothingToSay()
        {
            AppRoot root = AppRoot.Instance;
            if (root != null && root.MsgMaster != null)
            {
                root.MsgMaster.ShowToastFromId(
                    "speak",
                    "nothing_to_say",
                    duration: -1f,
                    priority: MessagePriority.Normal);
                return;
            }
            Debug.LogWarning("[SpeakService] MsgMaster no disponible para Toast 'speak/nothing_to_say'.");
        }
    }
}
