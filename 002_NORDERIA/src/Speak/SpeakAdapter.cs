/*
 * Turns dialog-runner events into bubble display and speak-service notifications, and passes
 * service requests (start, advance, choice, cancel) back to the runner. Awake takes the service
 * from AppRoot, indexes the NPC bubbles by SpeakerId and registers itself as the service's
 * adapter; OnEnable and OnDisable wire and unwire the runner events. A line whose SpeakerKey
 * equals chavalSpeakerKey goes to Chaval's MindBubble, and any other line goes to the NPC bubble
 * with that SpeakerId. Update waits for the typewriter to finish, reports presentation-ready once,
 * and with auto-advance asks the service to advance after lineSeconds. After a choice, the next
 * NPC line or the dialog end is held back for choiceSeconds, or until CancelChoicePause when
 * auto-advance is off.
 */
using System.Collections;
using System.Collections.Generic;
using SOLVERIO.EasyNodeDialogSystem;
using UnityEngine;
using NORDERIA.Bootstrap;
using NORDERIA.Characters;
using NORDERIA.Interactions;

namespace NORDERIA.Speak
{
    /// <summary>
    /// El ÚNICO puente entre ENDS y el dominio SPEAK. Vive en
    /// SCENE_Gameplay porque los campos que toca (SpeakBubbles de los NPCs, ENDS
    /// runner) existen solo ahí.
    ///
    /// Es intermediario puro ("messenger"): escucha los eventos de ENDS que están
    /// en SCENE_Gameplay y los transforma en un estado adecuado para los eventos de UI
    /// que SPEAK puede analizar sin depender de ENDS.
    /// </summary>
    public sealed class SpeakAdapter : MonoBehaviour
    {
        [Header("ENDS")]
        [Tooltip("DialogRunner de ENDS (en SCENE_Gameplay, en SpeakManager).")]
        [SerializeField] private DialogRunner runner;
        [Tooltip("MindBubble de Chaval (UI_Gameplay), usado cuando SpeakerKey == 'Chaval'.")]
        [SerializeField] private MindBubble chavalBubble;

        [Header("Speak")]
        [Tooltip("SpeakBubbles por SpeakerKey (NPCs). Para Chaval, MindBubble de UI_Gameplay.")]
        [SerializeField] private List<SpeakBubble> bubbles = new List<SpeakBubble>();
        [Tooltip("SpeakerKey de Chaval. Por defecto 'Chaval'.")]
        [SerializeField] private string chavalSpeakerKey = "Chaval";

        [Header("Tiempos")]
        [Tooltip("Auto-avance: si está activo, las líneas y la opción de Chaval avanzan solas pasado su tiempo. Si está desactivado, solo avanzan con click/Esc/Space.")]
        [SerializeField] private bool useAutoAdvance = true;
        [Tooltip("Segundos que una línea (LineNode, NPC o Chaval) permanece visible tras terminar el typewriter antes de auto-avanzar. Solo si useAutoAdvance = true.")]
        [SerializeField] private float lineSeconds = 3f;
        [Tooltip("Segundos que la opción de Chaval (ChoiceSelected) permanece visible antes de pasar a la respuesta del NPC (o cerrar, si es la última). Solo si useAutoAdvance = true.")]
        [SerializeField] private float choiceSeconds = 1.5f;

        [Header("Variables")]
        [SerializeField] private string dayVariableName = "day";
        [SerializeField] private string timeStateVariableName = "timeState";

        [Header("Debug")]
        [SerializeField] private bool debugLogs;

        /// <summary>
        /// Null when AppRoot or its SpeakService is missing, so every call through it is
        /// null-guarded.
        /// </summary>
        private ISpeakService _service;
        private SpeakBubble _activeBubble;
        /// <summary>
        /// Set when the end of a dialog has been reported, so HandleDialogEnded and
        /// EndAfterChoicePause report it only once; HandleDialogStarted clears it.
        /// </summary>
        private bool _sessionClosed;
        /// <summary>
        /// True from ChoiceSelected until the next line or the end arrives; it decides whether an
        /// NPC line or the close is delayed.
        /// </summary>
        private bool _awaitingLineAfterChoice;
        private Coroutine _choiceCoroutine;
        private Coroutine _endCoroutine;

        // Estado de la línea actual para el temporizador de auto-avance.
        private bool _linePending;
        /// <summary>
        /// Makes NotifyLinePresentationReady fire only once per line, even though Update keeps
        /// running while the line waits.
        /// </summary>
        private bool _linePresented;
        private float _lineTimer;
        /// <summary>
        /// Non-null only while the current line is Chaval's, so IsCurrentLineTyping checks this
        /// bubble instead of _activeBubble.
        /// </summary>
        private MindBubble _lineChavalBubble;
        /// <summary>
        /// NPC line held during the choice pause; CancelChoicePause shows it at once instead of
        /// waiting.
        /// </summary>
        private DialogLinePresentation _pendingNpcLine;

        /// <summary>
        /// Filled only by RebuildBubbleIndex, which runs in Awake, so the bubbles list is read once
        /// at startup.
        /// </summary>
        private readonly Dictionary<string, SpeakBubble> _bubbleIndex = new Dictionary<string, SpeakBubble>();

        private void Awake()
        {
            _service = AppRoot.Exists ? AppRoot.Instance.SpeakService : null;
            if (_service == null)
            {
                Debug.LogError("[SpeakAdapter] AppRoot.Instance.SpeakService no disponible o no implementa ISpeakService.", this);
            }

            if (runner == null)
            {
                Debug.LogError("[SpeakAdapter] Falta DialogRunner.", this);
            }

            RebuildBubbleIndex();
            // OnEnable registers again, so the link dropped in OnDisable comes back when the
            // component is re-enabled.
            RegisterWithService();
        }

        private void OnEnable()
        {
            if (runner != null)
            {
                runner.LineReady += HandleLineReady;
                runner.LineSkipRequested += HandleLineSkipRequested;
                runner.ChoicesReady += HandleChoicesReady;
                runner.ChoiceSelected += HandleChoiceSelected;
                runner.DialogEnded += HandleDialogEnded;
                // A cancelled dialog goes through the same close path as one that ended normally.
                runner.DialogCancelled += HandleDialogEnded;
                runner.DialogStarted += HandleDialogStarted;
                runner.DiagnosticReported += HandleDiagnosticReported;
            }

            RegisterWithService();
        }

        private void OnDisable()
        {
            if (runner != null)
            {
                runner.LineReady -= HandleLineReady;
                runner.LineSkipRequested -= HandleLineSkipRequested;
                runner.ChoicesReady -= HandleChoicesReady;
                runner.ChoiceSelected -= HandleChoiceSelected;
                runner.DialogEnded -= HandleDialogEnded;
                runner.DialogCancelled -= HandleDialogEnded;
                runner.DialogStarted -= HandleDialogStarted;
                runner.DiagnosticReported -= HandleDiagnosticReported;
            }

            // Pending pause coroutines are stopped and their handles cleared, so none can close
            // the session or show a line after the adapter is disabled.
            StopChoiceCoroutine();
            StopEndCoroutine();
            UnsubscribeActiveBubble();
            UnregisterFromService();
        }

        // ---------- Update: temporizador de línea (auto-avance) ----------

        private void Update()
        {
            if (!_linePending)
            {
                return;
            }

            // The timer is held at zero while the text is still typing, so lineSeconds counts from
            // the end of the typewriter. With lineSeconds = 3 and 2 s of typing, the advance comes
            // about 5 s after the line appears.
            if (IsCurrentLineTyping())
            {
                _lineTimer = 0f;
                return;
            }

            // Presentation-ready is reported once per line, with or without auto-advance.
            if (!_linePresented)
            {
                _linePresented = true;
                NotifyLinePresentationReady();
            }

            if (!useAutoAdvance)
            {
                return;
            }

            // Unscaled time keeps the countdown running even when Time.timeScale is 0.
            _lineTimer += Time.unscaledDeltaTime;
            if (_lineTimer >= lineSeconds)
            {
                // _linePending is cleared before advancing, so each line requests at most one
                // advance.
                _linePending = false;
                _lineTimer = 0f;
                RequestAdvance();
            }
        }

        private bool IsCurrentLineTyping()
        {
            // Chaval's bubble takes precedence for Chaval lines. With no bubble at all the result
            // is false, so the line counts as presented right away.
            if (_lineChavalBubble != null)
            {
                return _lineChavalBubble.IsTyping;
            }

            return _activeBubble != null && _activeBubble.IsTyping;
        }

        // ---------- servicio ----------

        private void RegisterWithService()
        {
            if (_service == null)
            {
                return;
            }

            _service.SetAdapter(this);
        }

        private void UnregisterFromService()
        {
            if (_service == null)
            {
                return;
            }

            // The registration is cleared only while the service still points at this instance, so
            // an adapter registered later is left in place.
            if (ReferenceEquals(_service.GetAdapter(), this))
            {
                _service.ClearAdapter(this);
            }
        }

        // ---------- API consumida por SpeakManager ----------

        public void SetContextVariables(int day, string timeState)
        {
            // The values are written under the variable names set in the Inspector.
            G.SetInt(dayVariableName, day);
            G.SetString(timeStateVariableName, timeState);
        }

        public bool TryStart(string initiator)
        {
            if (runner == null) return false;
            bool started = runner.TryStartDialogForInitiator(initiator, debugLogs);
            if (!started && debugLogs)
            {
                Debug.LogWarning($"[SpeakAdapter] No dialog for initiator '{initiator}'.");
            }
            return started;
        }

        /// <summary>
        /// Arranca un DialogEntry concreto por su dialogName. Útil para el test
        /// con click en Chaval, donde no se quiere depender del fileName/initiator.
        /// </summary>
        public bool StartByName(string dialogName)
        {
            if (runner == null || runner.DialogDatabase == null) return false;
            // The first non-null entry with a matching dialogName wins; duplicate names after it
            // are never reached.
            DialogEntry entry = runner.DialogDatabase.Dialogs.Find(d => d != null && d.dialogName == dialogName);
            if (entry == null)
            {
                if (debugLogs)
                {
                    Debug.LogWarning($"[SpeakAdapter] DialogEntry '{dialogName}' no encontrado en DialogDatabase.");
                }
                return false;
            }

            runner.StartDialog(entry);
            return true;
        }

        public void Advance()
        {
            if (runner != null) runner.Advance();
        }

        public void SelectChoice(int index)
        {
            if (runner != null) runner.SelectChoice(index);
        }

        public void Cancel()
        {
            if (runner != null) runner.CancelDialog();
        }

        public void NotifySessionOpened()
        {
            if (runner != null) runner.NotifySessionOpened();
        }

        public void NotifyLinePresentationReady()
        {
            if (runner != null) runner.NotifyLinePresentationReady();
        }

        public void NotifySessionClosed()
        {
            if (runner != null) runner.NotifySessionClosed();
        }

        public bool IsChavalTyping()
        {
            return chavalBubble != null && chavalBubble.IsTyping;
        }

        public void CompleteChavalText()
        {
            if (chavalBubble != null) chavalBubble.CompleteText();
        }

        /// <summary>
        /// Cancela la pausa entre la elección de Chaval y la respuesta del NPC:
        /// si hay una línea del NPC pendiente la muestra ya; si no, oculta el
        /// MindBubble de Chaval y cierra la sesión.
        /// </summary>
        public void CancelChoicePause()
        {
            // Both pauses are stopped first, so no coroutine can show the line or close the
            // session a second time.
            StopChoiceCoroutine();
            StopEndCoroutine();

            // A held NPC line exists when auto-advance is off, or while
            // ShowNpcLineAfterChoicePause is still waiting; either way it is shown now.
            if (_pendingNpcLine != null)
            {
                DialogLinePresentation pending = _pendingNpcLine;
                _pendingNpcLine = null;
                _awaitingLineAfterChoice = false;
                ShowNpcLine(pending);
                return;
            }

            // The dialog ended right after the choice, with no NPC reply, and HandleDialogEnded
            // returned early because auto-advance is off. The session is closed here instead, and
            // marking it closed first stops any later end report from repeating the close.
            if (_awaitingLineAfterChoice)
            {
                _sessionClosed = true;
                _awaitingLineAfterChoice = false;

                if (chavalBubble != null)
                {
                    chavalBubble.Hide();
                }

                _service?.NotifyEnded();
                NotifySessionClosed();
            }
        }

        private void RequestAdvance()
        {
            // The advance goes through the service rather than straight to the runner.
            _service?.RequestAdvance();
        }

        // ---------- manejadores de ENDS ----------

        private void HandleDialogStarted(DialogSessionInfo info)
        {
            // A close still pending from the previous dialog must not end this one.
            StopEndCoroutine();
            _sessionClosed = false;
            _awaitingLineAfterChoice = false;
            _pendingNpcLine = null;
            // This clears any line timer left over from the previous dialog, so it cannot advance
            // the new one.
            ResetLineState();

            if (debugLogs)
            {
                Debug.Log($"[SpeakAdapter] DialogStarted: {info.DialogName} ({info.NodeId}).");
            }
        }

        private void ResetLineState()
        {
            _linePending = false;
            _linePresented = false;
            _lineTimer = 0f;
            _lineChavalBubble = null;
        }

        private void HandleLineReady(DialogLinePresentation line)
        {
            if (line == null) return;

            // Chaval lines skip the choice pause and go straight to the MindBubble. Reporting them
            // through NotifyLine ends the wait after a choice.
            if (line.SpeakerKey == chavalSpeakerKey)
            {
                _awaitingLineAfterChoice = false;
                ShowChavalLine(line.Text);
                _service?.NotifyLine(line.SpeakerKey, line.Text);
                return;
            }

            if (_awaitingLineAfterChoice)
            {
                // A second NPC line during the pause replaces the earlier pause instead of queuing
                // behind it.
                StopChoiceCoroutine();

                if (!useAutoAdvance)
                {
                    // Sin timer: pausa hasta que el usuario avance con clic.
                    _pendingNpcLine = line;
                    return;
                }

                // The line is also stored in _pendingNpcLine, so CancelChoicePause can cut the
                // wait short.
                _pendingNpcLine = line;
                _choiceCoroutine = StartCoroutine(ShowNpcLineAfterChoicePause(line));
                return;
            }

            ShowNpcLine(line);
        }

        private void ShowChavalLine(string text)
        {
            if (chavalBubble == null) return;

            // Anclar el MindBubble de UI_Gameplay a la cabeza del player.
            ClickToMoveController player = Object.FindFirstObjectByType<ClickToMoveController>();
            // The bubble is re-anchored only if a player with a head anchor is found; otherwise it
            // keeps its previous anchor.
            if (player != null && player.HeadAnchor != null)
            {
                chavalBubble.SetAnchor(player.HeadAnchor, null);
            }

            chavalBubble.ShowText(text);

            // Ocultar cualquier SpeakBubble de NPC que estuviera visible.
            if (_activeBubble != null)
            {
                _activeBubble.Hide();
                UnsubscribeActiveBubble();
            }

            _activeBubble = null;
            // These fields hand the line to Update, which times Chaval's bubble for this line.
            _lineChavalBubble = chavalBubble;
            _linePending = true;
            _linePresented = false;
            _lineTimer = 0f;
        }

        private void ShowNpcLine(DialogLinePresentation line)
        {
            // Ocultar la burbuja anterior (NPC o Chaval) antes de cambiar de hablante.
            if (_activeBubble != null)
            {
                _activeBubble.Hide();
                UnsubscribeActiveBubble();
                _activeBubble = null;
            }

            // An unknown or empty SpeakerKey gives no bubble. The service is still notified, and
            // because nothing is typing, Update treats the line as presented at once and advances
            // after lineSeconds.
            _activeBubble = ResolveBubble(line.SpeakerKey);
            if (_activeBubble != null)
            {
                SubscribeActiveBubble();
                _activeBubble.ShowText(line.Text);
            }

            // Si vamos a un NPC, ocultar también el MindBubble de Chaval
            // (no debe quedar ningún mensaje de Chaval en pantalla).
            if (chavalBubble != null)
            {
                chavalBubble.Hide();
            }

            _service?.NotifyLine(line.SpeakerKey, line.Text);

            _lineChavalBubble = null;
            _linePending = true;
            _linePresented = false;
            _lineTimer = 0f;
        }

        private IEnumerator ShowNpcLineAfterChoicePause(DialogLinePresentation line)
        {
            // The flag is cleared as the pause starts. An end arriving during the wait therefore
            // closes the session at once, stops this coroutine and drops the held line.
            _awaitingLineAfterChoice = false;
            yield return new WaitForSeconds(choiceSeconds);
            _pendingNpcLine = null;
            ShowNpcLine(line);
            _choiceCoroutine = null;
        }

        /// <summary>
        /// Finishing the text on both bubbles ends the typewriter, and Update then starts the line
        /// countdown.
        /// </summary>
        private void HandleLineSkipRequested()
        {
            if (_activeBubble != null)
            {
                _activeBubble.CompleteText();
            }

            if (chavalBubble != null)
            {
                chavalBubble.CompleteText();
            }
        }

        private void HandleChoicesReady(IReadOnlyList<DialogChoicePresentation> choices)
        {
            // The line state is reset so no leftover timer advances the dialog while the choices
            // are on screen.
            ResetLineState();

            var options = new List<SpeakOption>(choices.Count);
            for (int i = 0; i < choices.Count; i++)
            {
                // The runner's own choice Index is kept rather than the list position, so
                // SelectChoice receives the value the runner expects.
                options.Add(new SpeakOption(choices[i].Index, choices[i].Text));
            }

            _service?.NotifyOptions(options);
            _service?.NotifyMode(SpeakMode.Chat);
        }

        private void HandleChoiceSelected(DialogChoicePresentation choice)
        {
            // Mostrar la opción elegida como burbuja de Chaval y, tras choiceSeconds,
            // pasar a la siguiente línea del NPC (o cerrar si era la última).
            if (chavalBubble != null)
            {
                ClickToMoveController player = Object.FindFirstObjectByType<ClickToMoveController>();
                if (player != null && player.HeadAnchor != null)
                {
                    chavalBubble.SetAnchor(player.HeadAnchor, null);
                }

                chavalBubble.ShowText(choice.Text);
            }

            _awaitingLineAfterChoice = true;
            // This clears the previous line's timer, so the choice pause is not cut short by an
            // auto-advance.
            ResetLineState();
            _service?.NotifyChavalOptionPending();
        }

        private void HandleDialogEnded(DialogSessionInfo info)
        {
            // Once the session is closed, further end or cancel reports are ignored.
            if (_sessionClosed) return;

            StopChoiceCoroutine();
            _pendingNpcLine = null;

            ResetLineState();

            if (_activeBubble != null)
            {
                _activeBubble.Hide();
                UnsubscribeActiveBubble();
                _activeBubble = null;
            }

            // The dialog ended right after a choice. Without auto-advance the close waits for
            // CancelChoicePause; with it, Chaval's choice stays visible for choiceSeconds before
            // the close.
            if (_awaitingLineAfterChoice)
            {
                if (!useAutoAdvance)
                {
                    // Sin timer: pausa tras la opción de Chaval; se cierra con un clic explícito.
                    return;
                }

                StopEndCoroutine();
                _endCoroutine = StartCoroutine(EndAfterChoicePause(info));
                return;
            }

            _sessionClosed = true;
            HideAllBubbles();
            _service?.NotifyEnded();
            NotifySessionClosed();
        }

        private IEnumerator EndAfterChoicePause(DialogSessionInfo info)
        {
            yield return new WaitForSeconds(choiceSeconds);

            // This skips the close if the session was already closed during the wait.
            if (_sessionClosed)
            {
                _endCoroutine = null;
                yield break;
            }

            _sessionClosed = true;
            _awaitingLineAfterChoice = false;
            HideAllBubbles();
            _service?.NotifyEnded();
            NotifySessionClosed();
            _endCoroutine = null;
        }

        private void HideAllBubbles()
        {
            // Every listed bubble is hidden, not only the active one, along with Chaval's
            // MindBubble.
            for (int i = 0; i < bubbles.Count; i++)
            {
                SpeakBubble bubble = bubbles[i];
                if (bubble != null)
                {
                    bubble.Hide();
                }
            }

            if (chavalBubble != null)
            {
                chavalBubble.Hide();
            }
        }

        private void HandleDiagnosticReported(DialogDiagnosticReport report)
        {
            if (debugLogs)
            {
                Debug.LogWarning($"[SpeakAdapter] ENDS diagnostic: {report.Kind} / {report.Context}.");
            }
        }

        // ---------- helpers ----------

        private void SubscribeActiveBubble()
        {
            // Unsubscribing first keeps the handler from being attached twice to the same bubble.
            UnsubscribeActiveBubble();
            if (_activeBubble == null)
            {
                return;
            }

            _activeBubble.OnLineCompleted += HandleLineCompleted;
        }

        private void UnsubscribeActiveBubble()
        {
            if (_activeBubble == null)
            {
                return;
            }

            _activeBubble.OnLineCompleted -= HandleLineCompleted;
        }

        private void HandleLineCompleted()
        {
            // Auto-avance: queda a cargo de Update().
        }

        private void StopChoiceCoroutine()
        {
            if (_choiceCoroutine != null)
            {
                StopCoroutine(_choiceCoroutine);
                _choiceCoroutine = null;
            }
        }

        private void StopEndCoroutine()
        {
            if (_endCoroutine != null)
            {
                StopCoroutine(_endCoroutine);
                _endCoroutine = null;
            }
        }

        private void RebuildBubbleIndex()
        {
            _bubbleIndex.Clear();
            for (int i = 0; i < bubbles.Count; i++)
            {
                SpeakBubble bubble = bubbles[i];
                // Null bubbles and bubbles with an empty SpeakerId are left out of the index.
                if (bubble == null || string.IsNullOrEmpty(bubble.SpeakerId))
                {
                    continue;
                }
                // If two bubbles share a SpeakerId, the later one in the list wins.
                _bubbleIndex[bubble.SpeakerId] = bubble;
            }
        }

        private SpeakBubble ResolveBubble(string speakerKey)
        {
            // Null or empty keys resolve to no bubble without a dictionary lookup.
            if (string.IsNullOrEmpty(speakerKey))
            {
                return null;
            }

            return _bubbleIndex.TryGetValue(speakerKey, out SpeakBubble bubble) ? bubble : null;
        }
    }
}
