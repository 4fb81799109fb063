/*
 * Runs one dialog session at a time over a DialogEntry node graph and talks to a view layer
 * through events and Notify calls. A start raises DialogStarted and then waits. After the view
 * calls NotifySessionOpened, ProcessPendingNodes walks Start, Condition, Redirect and instant Line
 * nodes in a single loop. The loop stops at a non-instant line or a choice, and Advance or
 * SelectChoice resumes it. EndDialogue raises DialogEnded or DialogCancelled and leaves the runner
 * waiting until the view calls NotifySessionClosed. A session version counter, checked after every
 * outside callback, lets a handler end or restart a dialog mid-walk without the old walk going on.
 * Conditions and choice consequences read and write values through G.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// Unity component meant to exist once per scene. Awake keeps the first instance in Instance
    /// and removes the component from any later duplicate.
    /// </summary>
    public sealed class DialogRunner : MonoBehaviour
    {
        /// <summary>
        /// When this is unassigned, TryStartDialogForInitiator throws, name lookups return null,
        /// speaker colors fall back to white and the language falls back to preferences or "en".
        /// </summary>
        [Tooltip("Dialog database used for graph walk, sprites lookup data, and initiator selection.")]
        [SerializeField] private DialogDatabase _dialogDatabase;

        /// <summary>
        /// Holds only the choices of the current Choice node whose conditions passed, in display
        /// order. SelectChoice indexes this list, not the node's ChoiceData. Example: ChoiceData [A
        /// fails, B, C] gives [B, C], so SelectChoice(0) picks B.
        /// </summary>
        private readonly List<ChoiceNode> _availableChoices = new List<ChoiceNode>();
        /// <summary>
        /// Cap on nodes displayed in one ProcessPendingNodes call. A cycle of nodes that never wait
        /// for input, such as two Condition nodes pointing at each other, ends as Cancelled instead
        /// of looping forever.
        /// </summary>
        private const int MAX_TRANSITIONS_PER_BURST = 4096;
        private DialogEntry _currentDialog;
        private DialogNode _currentNode;
        private bool _isTalking;
        /// <summary>
        /// Set on start and cleared only by NotifySessionOpened. While it is set, the walk, Advance
        /// and SelectChoice all do nothing.
        /// </summary>
        private bool _waitingForSessionOpen;
        private bool _waitingForLineAdvance;
        /// <summary>
        /// Becomes true only through NotifyLinePresentationReady while _waitingForLineAdvance is
        /// set. Advance moves on only when both flags are true.
        /// </summary>
        private bool _linePresentationReady;
        /// <summary>
        /// Set by EndDialogue. _isTalking stays true until NotifySessionClosed, so IsTalking still
        /// reports true while the panel is closing.
        /// </summary>
        private bool _waitingForSessionClose;
        /// <summary>
        /// Records whether QueryGameplayBlocked said gameplay was blocked at start. If so, the
        /// runner neither requests the freeze nor its release, and whoever blocked it keeps that
        /// job.
        /// </summary>
        private bool _wasFrozenBeforeDialog;
        /// <summary>
        /// Reentrancy guard. A GoToNode call made while a walk is running, from a nested node or an
        /// event handler, only queues the id, and the outer loop picks it up.
        /// </summary>
        private bool _processingTransitions;
        /// <summary>
        /// With _pendingNodeId this forms a one-slot queue, so a second GoToNode before the loop
        /// reads the slot overwrites the first id.
        /// </summary>
        private bool _hasPendingNode;
        private bool _requestingLineSkip;
        private string _pendingNodeId;
        /// <summary>
        /// Incremented on every start. Code captures it before raising events and compares it
        /// afterwards, so a handler that started another dialog stops the old code path.
        /// </summary>
        private int _sessionVersion;

        /// <summary>
        /// Returns true if dialog is currently active
        /// </summary>
        public bool IsTalking => _isTalking;

        /// <summary>
        /// Dialog database assigned on DialogRunner (graph, speakers, preferences, redirect, initiator pick).
        /// </summary>
        public DialogDatabase DialogDatabase => _dialogDatabase;

        /// <summary>
        /// Host hook read once per session start. A null hook counts as not blocked, and for a
        /// multicast delegate only the last handler's result counts.
        /// </summary>
        public static Func<bool> QueryGameplayBlocked;

        public event Action<DialogLinePresentation> LineReady;
        public event Action<IReadOnlyList<DialogChoicePresentation>> ChoicesReady;
        public event Action<DialogChoicePresentation> ChoiceSelected;
        public event Action<DialogSessionInfo> DialogEnded;
        public event Action<DialogSessionInfo> DialogCancelled;
        /// <summary>
        /// Arguments are freeze and showCursor. The runner raises it with true at start and with
        /// false at end, but only when gameplay was not already blocked.
        /// </summary>
        public static event Action<bool, bool> GameplayFreezeRequested;

        /// <summary>
        /// Throws ArgumentException for a null or nodeless entry, and InvalidOperationException
        /// when no start node resolves. A running session is cancelled only after the start node is
        /// found.
        /// </summary>
        public void StartDialog(DialogEntry dialog)
        {
            StartDialogImpl(dialog);
        }

        /// <summary>
        /// Returns false and raises StartFailed when no entry matches. Throws on an empty initiator
        /// or an unassigned database.
        /// </summary>
        public bool TryStartDialogForInitiator(string initiator, bool logSelection = false)
        {
            return TryStartDialogForInitiatorImpl(initiator, logSelection);
        }

        public void CancelDialog()
        {
            CancelDialogImpl();
        }


        /// <param name="freeze">true — freeze gameplay; false — unfreeze</param>
        /// <param name="showCursor">Used on freeze: show OS cursor for UI. Ignored on unfreeze.</param>
        public static void RequestGameplayFreeze(bool freeze, bool showCursor)
        {
            // With no subscribers, nothing happens.
            GameplayFreezeRequested?.Invoke(freeze, showCursor);
        }

        public event Action<DialogDiagnosticReport> DiagnosticReported;

        /// <summary>
        /// Raised after the freeze request and before any node is shown. The view is expected to
        /// open its panel and then call NotifySessionOpened.
        /// </summary>
        public event Action<DialogSessionInfo> DialogStarted;

        /// <summary>
        /// Call after the View has actually opened the dialog panel.
        /// </summary>
        public void NotifySessionOpened()
        {
            NotifySessionOpenedImpl();
        }

        /// <summary>
        /// View may request completion of the current line presentation before Advance proceeds.
        /// Instant lines do not emit this.
        /// </summary>
        public event Action LineSkipRequested;

        /// <summary>
        /// Call when the current line presentation is safe to advance from.
        /// For animated lines this means the text is fully revealed.
        /// </summary>
        public void NotifyLinePresentationReady()
        {
            NotifyLinePresentationReadyImpl();
        }

        /// <summary>
        /// Call after the View has actually closed the dialog panel.
        /// </summary>
        public void NotifySessionClosed()
        {
            NotifySessionClosedImpl();
        }

        /// <summary>
        /// Does nothing at a choice or while opening or closing. On a line that is not ready it
        /// only asks the view to finish, and a later call moves on.
        /// </summary>
        public void Advance()
        {
            AdvanceImpl();
        }

        /// <summary>
        /// The index refers to the filtered _availableChoices. Out-of-range values are ignored
        /// silently.
        /// </summary>
        public void SelectChoice(int index)
        {
            SelectChoiceImpl(index);
        }

        /// <summary>
        /// Set in Awake by the first instance and cleared only when that same instance is
        /// destroyed.
        /// </summary>
        public static DialogRunner Instance { get; private set; }

        private void StartDialogImpl(DialogEntry dialog)
        {
            if (dialog == null || dialog.nodes == null || dialog.nodes.Count == 0)
                throw new ArgumentException("DialogEntry is null or has no nodes.", nameof(dialog));
            StartDialogInternal(dialog);
        }

        /// <summary>
        /// Throws when no database is assigned. A missing name or an entry without nodes raises
        /// StartFailed and returns false, not an exception.
        /// </summary>
        private bool TryStartDialogByNameImpl(string dialogName)
        {
            if (_dialogDatabase == null)
                throw new InvalidOperationException("TryStartDialogByName: DialogDatabase is not assigned on DialogRunner.");
            DialogEntry found = FindDialogEntryByName(dialogName);
            if (found == null || found.nodes == null || found.nodes.Count == 0)
            {
                RaiseDiagnostic(DialogDiagnosticKind.StartFailed, dialogName);
                return false;
            }
            StartDialogInternal(found);
            return true;
        }

        private bool TryStartDialogForInitiatorImpl(string initiator, bool logSelection)
        {
            if (string.IsNullOrEmpty(initiator))
                throw new ArgumentException("initiator is empty.", nameof(initiator));
            if (_dialogDatabase == null)
                throw new InvalidOperationException("TryStartDialogForInitiator: DialogDatabase is not assigned on DialogRunner.");
            // Called before ResolveDialogEntryForInitiator evaluates conditions, which read values
            // through G.
            G.EnsureInitialized(_dialogDatabase);
            // Logging only. The branch has no effect on which dialog is chosen.
            if (logSelection)
            {
                Debug.Log($"[Dialog] ========== Dialog activated for initiator '{initiator}' ==========");
                LogAllDialogVariables();
                int dialogCount = 0;
                if (_dialogDatabase.Dialogs != null)
                    dialogCount = _dialogDatabase.Dialogs.Count;
                Debug.Log($"[Dialog] Dialogs in DB: {dialogCount}");
            }
            DialogEntry d = ResolveDialogEntryForInitiator(initiator, logSelection);
            if (d != null)
            {
                if (logSelection)
                {
                    int nodeCount = 0;
                    if (d.nodes != null)
                        nodeCount = d.nodes.Count;
                    Debug.Log($"[Dialog] >>> Selected dialog: '{d.dialogName}' (nodes: {nodeCount})");
                }

                StartDialogInternal(d);
                return true;
            }

            // The initiator string becomes the diagnostic context, so listeners can tell which
            // trigger found nothing.
            RaiseDiagnostic(DialogDiagnosticKind.StartFailed, initiator);
            return false;
        }
        
        private void CancelDialogImpl()
        {
            // During the close wait, EndDialogue itself returns early, so a second cancel cannot
            // raise a second event.
            if (!_isTalking) return;
            EndDialogue(DialogCloseReason.Cancelled);
        }

        private void NotifySessionOpenedImpl()
        {
            if (!_isTalking || !_waitingForSessionOpen) return;

            _waitingForSessionOpen = false;
            // Queues the start node by its id. DisplayNextNode looks it up again in
            // _currentDialog.nodes and the Start case then queues its NextNodeId, so nothing is
            // shown before the view confirms the panel is open.
            GoToNode(_currentNode.nodeId);
        }

        private void NotifyLinePresentationReadyImpl()
        {
            // Readiness signals that arrive when no non-instant line is waiting are dropped.
            if (!_waitingForLineAdvance) return;

            _linePresentationReady = true;
        }

        private void NotifySessionClosedImpl()
        {
            // Last step of a session. Clears the node, dialog and choices but leaves
            // _sessionVersion as it is, so captured versions from the ended session still mismatch
            // later ones.
            if (!_waitingForSessionClose) return;

            _waitingForSessionClose = false;
            _isTalking = false;
            _currentNode = null;
            _currentDialog = null;
            _availableChoices.Clear();
        }

        private void AdvanceImpl()
        {
            if (!_isTalking) return;
            if (_waitingForSessionOpen || _waitingForSessionClose) return;

            // A Choice node moves on only through SelectChoice.
            if (_currentNode != null && _currentNode.NodeType == NodeType.Choice) return;

            // A LineSkipRequested handler may call NotifyLinePresentationReady at once. This call
            // still returns, so a further Advance is needed to leave the line.
            if (_waitingForLineAdvance && !_linePresentationReady)
            {
                // Keeps a handler that calls Advance from raising LineSkipRequested again inside
                // itself. The finally clears the guard even when a handler throws.
                if (_requestingLineSkip) return;
                _requestingLineSkip = true;
                try
                {
                    LineSkipRequested?.Invoke();
                }
                finally
                {
                    _requestingLineSkip = false;
                }
                return;
            }

            if (_waitingForLineAdvance && _linePresentationReady)
            {
                AdvanceFromCurrentLine();
                return;
            }
        }

        private void SelectChoiceImpl(int index)
        {
            if (!_isTalking) return;
            if (_waitingForSessionOpen || _waitingForSessionClose) return;
            if (_currentNode == null || _currentNode.NodeType != NodeType.Choice) return;

            if (index < 0 || index >= _availableChoices.Count)
                return;

            ChoiceNode selectedChoice = _availableChoices[index];
            string displayText = GetChoiceDisplayText(selectedChoice);
            DialogChoicePresentation selection = new DialogChoicePresentation
            {
                Index = index,
                Text = displayText
            };

            // Consequences run before ChoiceSelected, so handlers see the updated values. The
            // session is checked after each step because diagnostics from consequences, or the
            // event itself, may end or restart the dialog.
            int sessionVersion = _sessionVersion;
            // Cleared before any callback, so a re-entrant SelectChoice finds no choices.
            _availableChoices.Clear();
            ApplyChoiceConsequences(selectedChoice);
            if (!IsCurrentSession(sessionVersion)) return;

            ChoiceSelected?.Invoke(selection);
            if (!IsCurrentSession(sessionVersion)) return;
            GoToNode(selectedChoice.NextNodeId);
        }

        /// <summary>
        /// Context may be null, as the EmptyChoices reports pass.
        /// </summary>
        private void RaiseDiagnostic(DialogDiagnosticKind kind, string context = null)
        {
            DiagnosticReported?.Invoke(new DialogDiagnosticReport
            {
                Kind = kind,
                Context = context
            });
        }

        private bool IsCurrentSession(int sessionVersion)
        {
            // True only for the same live session that is neither opening nor closing. Every
            // outside callback is followed by this check before the walk continues.
            return _sessionVersion == sessionVersion && _isTalking && !_waitingForSessionOpen && !_waitingForSessionClose;
        }

        /// <summary>
        /// A DiagnosticReported handler may end or restart the session itself, in which case the
        /// end is skipped. The default reason is Completed, so data errors such as a missing node
        /// raise DialogEnded, not DialogCancelled.
        /// </summary>
        private void ReportAndEnd(DialogDiagnosticKind kind, string context, DialogCloseReason reason = DialogCloseReason.Completed)
        {
            int sessionVersion = _sessionVersion;
            RaiseDiagnostic(kind, context);
            if (IsCurrentSession(sessionVersion))
                EndDialogue(reason);
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("DialogRunner: duplicate instance - destroying this component.", this);
                // Destroys only this component, not its GameObject.
                Destroy(this);
                return;
            }

            Instance = this;
            if (_dialogDatabase != null)
                G.EnsureInitialized(_dialogDatabase);
            // Registration needs DialogPreferences.Instance to exist by the time Awake runs;
            // otherwise the database is not registered here.
            if (DialogPreferences.Instance != null && _dialogDatabase != null)
                DialogPreferences.Instance.RegisterDialogDatabase(_dialogDatabase);
        }

        private void OnDestroy()
        {
            // A destroyed duplicate leaves the registered instance and its database registration
            // alone.
            if (Instance != this)
                return;

            if (DialogPreferences.Instance != null && _dialogDatabase != null)
                DialogPreferences.Instance.UnregisterDialogDatabase(_dialogDatabase);

            Instance = null;
        }

        private void Update()
        {
            // Resumes a node id still queued after the loop exited, one frame later, once the loop
            // conditions allow it.
            if (_hasPendingNode)
                ProcessPendingNodes();
        }

        private void StartDialogInternal(DialogEntry dialog)
        {
            G.EnsureInitialized(_dialogDatabase);

            // Resolved before the running session is cancelled, so a dialog with no start node
            // throws without ending the current one.
            DialogNode startNode = ResolveStartNode(dialog);
            if (startNode == null)
                throw new InvalidOperationException($"DialogRunner: start node not found in dialog '{dialog.dialogName}'.");

            // A dialog still running is cancelled first. It gets its end event and releases its own
            // freeze, so the query below does not read that freeze as one from before.
            EndDialogue(DialogCloseReason.Cancelled);

            // Incremented first, so any captured version from the old session now mismatches.
            int sessionVersion = ++_sessionVersion;
            _hasPendingNode = false;
            _pendingNodeId = null;
            _wasFrozenBeforeDialog = IsGameplayAlreadyBlocked();
            _isTalking = true;
            _waitingForSessionOpen = true;
            _waitingForSessionClose = false;
            _waitingForLineAdvance = false;
            _linePresentationReady = false;
            _availableChoices.Clear();
            _currentDialog = dialog;
            _currentNode = startNode;

            // Gameplay freeze and an unlocked, visible cursor happen only when nobody had already
            // blocked gameplay.
            if (!_wasFrozenBeforeDialog)
            {
                RequestGameplayFreeze(true, true);
                EnsureDialogUiCursorVisible();
            }

            // A freeze handler may cancel this session or start another one. In that case
            // DialogStarted is not raised for this session.
            if (_sessionVersion != sessionVersion || !_isTalking || _waitingForSessionClose) return;
            DialogStarted?.Invoke(CreateSessionInfo());
        }

        private DialogNode ResolveStartNode(DialogEntry dialog)
        {
            // The database's start node for the dialog name takes priority, and the first Start
            // node in the entry's own list is the fallback. Null when neither exists.
            DialogNode start = null;
            if (_dialogDatabase != null)
                start = _dialogDatabase.GetStartNode(dialog.dialogName);
            if (start == null)
                start = dialog.nodes.Find(n => n.NodeType == NodeType.Start);
            return start;
        }

        private void AdvanceFromCurrentLine()
        {
            // Clears the line flags before moving on, so the next node starts from a clean line
            // state.
            _waitingForLineAdvance = false;
            _linePresentationReady = false;
            string nextNodeId = null;
            if (_currentNode != null && _currentNode.LineData != null)
                nextNodeId = _currentNode.LineData.NextNodeId;
            GoToNode(nextNodeId);
        }

        private void GoToNode(string nextNodeId)
        {
            // Queues, then processes. Example: inside a walk the Start case calls GoToNode(next).
            // ProcessPendingNodes returns at once because _processingTransitions is set, and the
            // outer loop sees _hasPendingNode and displays next.
            _pendingNodeId = nextNodeId;
            _hasPendingNode = true;
            ProcessPendingNodes();
        }

        private void ProcessPendingNodes()
        {
            if (_processingTransitions) return;

            _processingTransitions = true;
            int transitionCount = 0;
            try
            {
                // Stops when a node leaves nothing queued (a waiting line or a choice), when the
                // session ends, or when it waits for open or close.
                while (_hasPendingNode && _isTalking && !_waitingForSessionOpen && !_waitingForSessionClose)
                {
                    string nextNodeId = _pendingNodeId;
                    _pendingNodeId = null;
                    _hasPendingNode = false;

                    // An empty or null next id is the normal end of a branch and completes the
                    // dialog.
                    if (string.IsNullOrEmpty(nextNodeId))
                    {
                        EndDialogue(DialogCloseReason.Completed);
                        break;
                    }

                    // Example: two Condition nodes pointing at each other. After 4096 displays,
                    // the next queued id ends the session as Cancelled with
                    // TransitionLimitExceeded.
                    if (transitionCount >= MAX_TRANSITIONS_PER_BURST)
                    {
                        string context = $"Dialog '{_currentDialog.dialogName}', node '{nextNodeId}', limit {MAX_TRANSITIONS_PER_BURST} transitions without yielding for player input.";
                        ReportAndEnd(DialogDiagnosticKind.TransitionLimitExceeded, context, DialogCloseReason.Cancelled);
                        break;
                    }

                    transitionCount++;
                    DisplayNextNode(nextNodeId);
                }
            }
            catch
            {
                // Clears the queue so an exception from a handler or from a redirect does not
                // leave an id that Update would retry every frame. The exception is then rethrown.
                _hasPendingNode = false;
                _pendingNodeId = null;
                throw;
            }
            finally
            {
                _processingTransitions = false;
            }
        }

        private void DisplayNextNode(string nextNodeId)
        {
            _availableChoices.Clear();
            _waitingForLineAdvance = false;
            _linePresentationReady = false;

            // Looks the node up in the current dialog, which after a redirect is the target
            // dialog. The first node with that id wins.
            _currentNode = _currentDialog.nodes.Find(n => n.nodeId == nextNodeId);
            if (_currentNode == null)
            {
                // An unknown id ends the session as Completed with a MissingNode diagnostic.
                ReportAndEnd(DialogDiagnosticKind.MissingNode, nextNodeId);
                return;
            }

            DisplayNode();
        }

        private void DisplayNode()
        {
            if (_currentNode == null)
            {
                EndDialogue(DialogCloseReason.Completed);
                return;
            }

            switch (_currentNode.NodeType)
            {
                // Reached through NotifySessionOpened's start node. A missing StartData gives a
                // null id and completes the dialog.
                case NodeType.Start:
                    string nextId = null;
                    if (_currentNode.StartData != null)
                        nextId = _currentNode.StartData.NextNodeId;
                    GoToNode(nextId);
                    break;

                case NodeType.Line:
                    PresentLineNode();
                    break;

                case NodeType.Condition:
                    // Condition evaluation can raise diagnostics whose handlers end or restart the
                    // session, so the branch is taken only if the session survived.
                    int sessionVersion = _sessionVersion;
                    string targetNodeId = EvaluateConditionNode(_currentNode.ConditionData);
                    if (IsCurrentSession(sessionVersion))
                        GoToNode(targetNodeId);
                    break;

                case NodeType.Choice:
                    PresentChoiceNode();
                    break;

                case NodeType.Redirect:
                    ExecuteRedirectNode(_currentNode);
                    break;
            }
        }

        private void PresentLineNode()
        {
            LineNode lineData = _currentNode.LineData;
            if (lineData == null)
            {
                // A Line node without LineData reports its own node id and ends as Completed.
                ReportAndEnd(DialogDiagnosticKind.MissingLineData, _currentNode.nodeId);
                return;
            }

            DialogLinePresentation presentation = BuildLinePresentation(lineData);

            if (lineData.isInstant) // моментальная линия сразу двигает дальше
            {
                // Version captured before LineReady because the handler may end or restart the
                // dialog.
                int sessionVersion = _sessionVersion;
                LineReady?.Invoke(presentation);
                if (IsCurrentSession(sessionVersion))
                    GoToNode(lineData.NextNodeId);
            }
            else // потом ждём нажатия
            {
                // Flags are set before LineReady so a handler that calls
                // NotifyLinePresentationReady synchronously is accepted.
                _waitingForLineAdvance = true;
                _linePresentationReady = false;
                LineReady?.Invoke(presentation);
            }
        }

        /// <summary>
        /// Text, speaker name and voice clip all use one language code taken at the moment the line
        /// is built. Null CharacterActions become an empty array, so the view never receives null.
        /// </summary>
        private DialogLinePresentation BuildLinePresentation(LineNode lineData)
        {
            string languageCode = GetCurrentLanguageCode();
            string text = lineData.GetTextForLanguage(languageCode);
            string speakerName = lineData.GetSayerNameForLanguage(languageCode);
            IReadOnlyList<CharacterActionData> actions = (IReadOnlyList<CharacterActionData>)lineData.CharacterActions ?? Array.Empty<CharacterActionData>();
            string dialogName = "";
            string nodeId = "";
            if (_currentDialog != null)
                dialogName = _currentDialog.dialogName;
            if (_currentNode != null)
                nodeId = _currentNode.nodeId;

            return new DialogLinePresentation
            {
                DialogName = dialogName,
                NodeId = nodeId,
                SpeakerKey = lineData.CharacterName,
                SpeakerDisplayName = speakerName,
                Text = text,
                SpeakerColor = GetCharacterColor(lineData.CharacterName),
                VoiceClip = lineData.GetVoiceClipForLanguage(languageCode),
                IsInstant = lineData.isInstant,
                CharacterActions = actions
            };
        }

        private void PresentChoiceNode()
        {
            // Captured before the loop because choice conditions may raise diagnostics whose
            // handlers end the session mid-loop.
            int sessionVersion = _sessionVersion;
            List<ChoiceNode> choices = _currentNode.ChoiceData;
            _availableChoices.Clear();

            List<DialogChoicePresentation> choicePresentations = new List<DialogChoicePresentation>();

            // A node without a choice list ends as Completed with EmptyChoices.
            if (choices == null)
            {
                ReportAndEnd(DialogDiagnosticKind.EmptyChoices, null);
                return;
            }

            for (int i = 0; i < choices.Count; i++)
            {
                ChoiceNode choice = choices[i];
                // Null entries are skipped and do not use up an index.
                if (choice == null) continue;

                bool conditionsMet = AreChoiceConditionsMet(choice);
                if (!IsCurrentSession(sessionVersion)) return;
                if (conditionsMet)
                {
                    // The index equals the position in _availableChoices, so the view's index and
                    // SelectChoice match.
                    int idx = _availableChoices.Count;
                    _availableChoices.Add(choice);
                    choicePresentations.Add(new DialogChoicePresentation
                    {
                        Index = idx,
                        Text = GetChoiceDisplayText(choice)
                    });
                }
            }

            // When every choice was filtered out, the dialog ends with EmptyChoices instead of
            // showing an empty menu.
            if (choicePresentations.Count == 0)
            {
                ReportAndEnd(DialogDiagnosticKind.EmptyChoices, null);
                return;
            }

            ChoicesReady?.Invoke(choicePresentations);
        }

        private string EvaluateConditionNode(ConditionNode conditionNode)
        {
            // No condition data gives a null target, which the walk treats as the end of the
            // dialog.
            if (conditionNode == null) return null;

            bool result = conditionNode.DialogConditions.EvaluateWithAndOrLogic(
                conditionNode.IsAndLogic,
                c => IsConditionEvaluable(c.ReferenceState, c.VariableName),
                EvaluateDialogCondition
            );

            // Picks TrueNodeId or FalseNodeId from the combined result. An empty target completes
            // the dialog.
            return result ? conditionNode.TrueNodeId : conditionNode.FalseNodeId;
        }

        /// <summary>
        /// Continues the walk in another DialogEntry without a new session: no DialogStarted is
        /// raised and the freeze state carries over. Data problems end the session with an
        /// InvalidRedirect context. A target missing from the database, or one that is not a
        /// redirect candidate, throws instead.
        /// </summary>
        private void ExecuteRedirectNode(DialogNode redirectNode)
        {
            if (redirectNode == null || redirectNode.NodeType != NodeType.Redirect)
            {
                ReportAndEnd(DialogDiagnosticKind.InvalidRedirect, "invalid_node");
                return;
            }

            RedirectNode redirectData = redirectNode.RedirectData;
            if (redirectData == null)
            {
                ReportAndEnd(DialogDiagnosticKind.InvalidRedirect, "empty_data");
                return;
            }

            if (DialogReferenceUtility.IsMissing(redirectData.DialogReferenceState))
            {
                ReportAndEnd(DialogDiagnosticKind.InvalidRedirect, "removed:" + redirectData.MissingDialogReferenceLabel);
                return;
            }

            if (string.IsNullOrEmpty(redirectData.TargetDialogName))
            {
                ReportAndEnd(DialogDiagnosticKind.InvalidRedirect, "empty_target_name");
                return;
            }

            DialogEntry targetDialog = FindDialogEntryByName(redirectData.TargetDialogName);
            if (targetDialog == null)
                throw new InvalidOperationException($"DialogRunner: redirect target dialog '{redirectData.TargetDialogName}' not found.");

            if (!DialogEntryUtility.IsRedirectTargetCandidate(targetDialog))
                throw new InvalidOperationException($"DialogRunner: redirect to '{redirectData.TargetDialogName}' is blocked - not a redirect target.");

            // Switched before the start node checks. Later node lookups and session info use the
            // target dialog, including for the diagnostics below.
            _currentDialog = targetDialog;

            DialogNode startNode = ResolveStartNode(targetDialog);
            if (startNode == null)
            {
                ReportAndEnd(DialogDiagnosticKind.InvalidRedirect, "missing_start:" + redirectData.TargetDialogName);
                return;
            }

            if (startNode.StartData == null)
            {
                ReportAndEnd(
                    DialogDiagnosticKind.InvalidRedirect,
                    "missing_start_data:" + redirectData.TargetDialogName);
                return;
            }

            // Jumps straight to the node after the target's Start node, so the Start node itself
            // is not displayed.
            string nextNodeId = startNode.StartData.NextNodeId;
            if (string.IsNullOrEmpty(nextNodeId))
            {
                ReportAndEnd(DialogDiagnosticKind.InvalidRedirect, "no_start_link:" + redirectData.TargetDialogName);
                return;
            }

            GoToNode(nextNodeId);
        }

        private void EndDialogue(DialogCloseReason reason)
        {
            // Safe to call repeatedly. Once the close wait has begun, further calls return without
            // a second event.
            if (!_isTalking || _waitingForSessionClose) return;

            int sessionVersion = _sessionVersion;
            _hasPendingNode = false;
            _pendingNodeId = null;
            _availableChoices.Clear();
            _waitingForLineAdvance = false;
            _linePresentationReady = false;
            _waitingForSessionOpen = false;
            // _currentDialog and _currentNode are kept, so the session info and a later
            // NotifySessionClosed see the last node reached.
            _waitingForSessionClose = true;

            // Built before the unfreeze request, so handlers of that request cannot change which
            // node the end event reports.
            DialogSessionInfo sessionInfo = CreateSessionInfo();

            if (!_wasFrozenBeforeDialog)
                RequestGameplayFreeze(false, true);

            // If a freeze handler started a new session, the old session's end event is not
            // raised.
            if (_sessionVersion != sessionVersion) return;
            if (reason == DialogCloseReason.Cancelled)
                DialogCancelled?.Invoke(sessionInfo);
            else
                DialogEnded?.Invoke(sessionInfo);
        }

        private DialogSessionInfo CreateSessionInfo()
        {
            // Empty strings, not null, when no dialog or node is set.
            string dialogName = "";
            string nodeId = "";
            if (_currentDialog != null)
                dialogName = _currentDialog.dialogName;
            if (_currentNode != null)
                nodeId = _currentNode.nodeId;

            return new DialogSessionInfo
            {
                DialogName = dialogName,
                NodeId = nodeId
            };
        }

        private bool AreChoiceConditionsMet(ChoiceNode choice)
        {
            // Choice conditions combine by the choice's own IsAndLogic, and each is evaluated
            // through EvaluateChoiceCondition.
            return choice.ChoiceCondition.EvaluateWithAndOrLogic(
                choice.IsAndLogic,
                c => IsConditionEvaluable(c.ReferenceState, c.VariableName),
                EvaluateChoiceCondition
            );
        }

        private string GetChoiceDisplayText(ChoiceNode choice)
        {
            if (choice == null || choice.Translations == null) return "";

            string languageCode = GetCurrentLanguageCode();
            // Only an exact language match counts. A missing or empty translation gives "" with no
            // fallback to another language.
            ChoiceText e = choice.Translations.Find(t => t.LanguageCode == languageCode);
            if (e != null && !string.IsNullOrEmpty(e.Text)) return e.Text;

            return "";
        }

        private void ApplyChoiceConsequences(ChoiceNode choice)
        {
            if (choice.ChoiceConsequence == null) return;

            int sessionVersion = _sessionVersion;
            for (int i = 0; i < choice.ChoiceConsequence.Count; i++)
            {
                ChoiceConsequence consequence = choice.ChoiceConsequence[i];
                // Null entries are skipped. Entries are applied in list order.
                if (consequence == null) continue;

                // A missing reference is reported and skipped. The loop stops only if a diagnostic
                // handler ended the session.
                if (DialogReferenceUtility.IsMissing(consequence.ReferenceState))
                {
                    RaiseDiagnostic(DialogDiagnosticKind.MissingReference, "consequence:" + consequence.MissingReferenceLabel);
                    if (!IsCurrentSession(sessionVersion)) return;
                    continue;
                }

                // Entries without a variable name are skipped without a diagnostic.
                if (string.IsNullOrEmpty(consequence.VariableName)) continue;
                // Throws after earlier consequences in the list have already been written.
                if (!consequence.IsOperationSupported)
                    throw new InvalidOperationException($"Unsupported consequence operation for {consequence.VariableType}: {consequence.Operation}.");

                // Bool and String values are assigned directly. Int and Float pass the current
                // value to consequence.Evaluate; for example, a current Int of 3 stores
                // Evaluate(3).
                if (consequence.VariableType == ConditionVariableType.Bool)
                    G.SetBool(consequence.VariableName, consequence.BoolValue);
                else if (consequence.VariableType == ConditionVariableType.Int)
                    G.SetInt(consequence.VariableName, consequence.Evaluate(G.GetInt(consequence.VariableName)));
                else if (consequence.VariableType == ConditionVariableType.Float)
                    G.SetFloat(consequence.VariableName, consequence.Evaluate(G.GetFloat(consequence.VariableName)));
                else if (consequence.VariableType == ConditionVariableType.String)
                    G.SetString(consequence.VariableName, consequence.StringValue);
            }
        }

        /// <summary>
        /// Looks up by exact name and returns the first match's color. A null name matches an entry
        /// whose Name is also null. White when nothing is found.
        /// </summary>
        private Color GetCharacterColor(string characterName)
        {
            if (_dialogDatabase == null || _dialogDatabase.CharacterNameColors == null)
                return Color.white;

            CharacterNameColor e = _dialogDatabase.CharacterNameColors.Find(c => c != null && c.Name == characterName);
            if (e == null)
                return Color.white;

            return e.Color;
        }

        /// <summary>
        /// Priority: the preferences instance, then the database's language when it is non-empty,
        /// then "en".
        /// </summary>
        private string GetCurrentLanguageCode()
        {
            if (DialogPreferences.Instance != null)
                return DialogPreferences.Instance.CurrentLanguage;
            if (_dialogDatabase != null && !string.IsNullOrEmpty(_dialogDatabase.CurrentLanguage))
                return _dialogDatabase.CurrentLanguage;
            return "en";
        }

        private static void EnsureDialogUiCursorVisible()
        {
            // Unlocked and visible so the player can click dialog UI while gameplay is frozen.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private static bool IsGameplayAlreadyBlocked()
        {
            // Read once into a local, so the hook tested for null is the one invoked.
            var query = QueryGameplayBlocked;
            return query != null && query();
        }

        private static void LogAllDialogVariables()
        {
            Debug.Log("[Dialog] --- G variables ---");
            foreach (string name in G.GetBoolVariableNames())
            {
                Debug.Log($"[Dialog] G bool {name} = {G.GetBool(name)}");
            }
            foreach (string name in G.GetIntVariableNames())
            {
                Debug.Log($"[Dialog] G int {name} = {G.GetInt(name)}");
            }
            foreach (string name in G.GetFloatVariableNames())
            {
                Debug.Log($"[Dialog] G float {name} = {G.GetFloat(name)}");
            }
            foreach (string name in G.GetStringVariableNames())
            {
                Debug.Log($"[Dialog] G string {name} = '{G.GetString(name)}'");
            }
            Debug.Log("[Dialog] --- end G variables ---");
        }

        /// <summary>
        /// Returns the first non-null entry with an exact name match. Null for an empty name or a
        /// missing database or list.
        /// </summary>
        private DialogEntry FindDialogEntryByName(string dialogName)
        {
            if (_dialogDatabase == null || _dialogDatabase.Dialogs == null || string.IsNullOrEmpty(dialogName))
                return null;

            return _dialogDatabase.Dialogs.Find(d => d != null && d.dialogName == dialogName);
        }

        /// <summary>
        /// Scans the database in list order. The first entry with evaluable conditions that pass
        /// wins at once. The first entry without evaluable conditions is kept as a default and
        /// returned only if nothing conditional passes. Example: [D1 no conditions, D2 conditions
        /// pass] returns D2; if D2 fails, D1.
        /// </summary>
        private DialogEntry ResolveDialogEntryForInitiator(string initiator, bool logSelection)
        {
            if (_dialogDatabase == null || _dialogDatabase.Dialogs == null || string.IsNullOrEmpty(initiator))
                return null;

            DialogEntry defaultDialog = null;

            foreach (DialogEntry dialogEntry in _dialogDatabase.Dialogs.Where(d => d != null))
            {
                if (dialogEntry.initiator != initiator) continue;
                // Entries without nodes are never chosen, not even as the default.
                if (dialogEntry.nodes == null || dialogEntry.nodes.Count == 0) continue;

                if (DialogEntryUtility.IsExcludedFromInitiatorSelection(dialogEntry))
                {
                    if (logSelection)
                        Debug.Log($"[Dialog] Dialog '{dialogEntry.dialogName}': locked - skipped for initiator.");
                    continue;
                }

                // Entries whose conditions are all null or unevaluable count as unconditional, so
                // they can only be the default.
                if (dialogEntry.conditions == null || dialogEntry.conditions.Count == 0 || !HasEvaluableDialogConditions(dialogEntry.conditions))
                {
                    if (logSelection)
                        Debug.Log($"[Dialog] Dialog '{dialogEntry.dialogName}': no conditions (default candidate)");

                    if (defaultDialog == null)
                        defaultDialog = dialogEntry;
                    continue;
                }

                bool conditionsMet = dialogEntry.conditions.EvaluateWithAndOrLogic(
                    dialogEntry.isAndLogic,
                    c => IsConditionEvaluable(c.ReferenceState, c.VariableName),
                    EvaluateDialogCondition
                );

                if (logSelection)
                {
                    LogDialogEntryConditions(dialogEntry);
                }

                if (conditionsMet)
                {
                    if (logSelection)
                    {
                        string mode = dialogEntry.isAndLogic ? "ALL" : "ANY";
                        Debug.Log($"[Dialog] Dialog '{dialogEntry.dialogName}': {mode} conditions matched.");
                    }

                    return dialogEntry;
                }
            }

            if (logSelection)
            {
                if (defaultDialog != null)
                    Debug.Log($"[Dialog] Using default without conditions: '{defaultDialog.dialogName}'");
                else
                    Debug.Log($"[Dialog] No dialog found for initiator '{initiator}'.");
            }

            return defaultDialog;
        }

        private static void LogDialogEntryConditions(DialogEntry dialogEntry)
        {
            if (dialogEntry == null || dialogEntry.conditions == null) return;

            foreach (DialogCondition condition in dialogEntry.conditions)
            {
                if (condition == null) continue;
                if (!IsConditionEvaluable(condition.ReferenceState, condition.VariableName)) continue;

                string valueText = FormatDialogConditionValue(condition);
                Debug.Log($"[Dialog] Dialog '{dialogEntry.dialogName}' condition: {condition.VariableName} ({condition.VariableType}) {condition.ConditionOperator} {valueText}");
            }
        }

        private static string FormatDialogConditionValue(DialogCondition condition)
        {
            if (condition.VariableType == ConditionVariableType.Bool)
                return condition.BoolValue.ToString();
            if (condition.VariableType == ConditionVariableType.Int)
                return condition.IntValue.ToString();
            if (condition.VariableType == ConditionVariableType.Float)
                return condition.FloatValue.ToString();
            return condition.StringValue ?? "";
        }

        private static bool IsConditionEvaluable(DialogReferenceState referenceState, string variableName)
        {
            if (DialogReferenceUtility.IsMissing(referenceState)) return false;
            return !string.IsNullOrEmpty(variableName);
        }

        private static bool HasEvaluableDialogConditions(IEnumerable<DialogCondition> conditions)
        {
            if (conditions == null) return false;
            foreach (DialogCondition condition in conditions)
            {
                if (condition == null) continue;
                if (IsConditionEvaluable(condition.ReferenceState, condition.VariableName)) return true;
            }
            return false;
        }

        /// <summary>
        /// Each invalid case raises its own diagnostic and evaluates to false, so a broken
        /// condition never passes.
        /// </summary>
        private bool EvaluateDialogCondition(DialogCondition condition)
        {
            if (condition == null)
            {
                RaiseDiagnostic(DialogDiagnosticKind.InvalidCondition, "empty");
                return false;
            }

            if (DialogReferenceUtility.IsMissing(condition.ReferenceState))
            {
                RaiseDiagnostic(DialogDiagnosticKind.MissingReference, condition.MissingReferenceLabel);
                return false;
            }

            if (string.IsNullOrEmpty(condition.VariableName))
            {
                RaiseDiagnostic(DialogDiagnosticKind.InvalidCondition, "empty_variable");
                return false;
            }

            return EvaluateVariableCondition(
                condition.VariableName,
                condition.VariableType,
                condition.ConditionOperator,
                condition.BoolValue,
                condition.IntValue,
                condition.FloatValue,
                condition.StringValue
            );
        }

        /// <summary>
        /// Same checks as EvaluateDialogCondition but with choice-specific diagnostic contexts, so
        /// reports tell the two kinds apart.
        /// </summary>
        private bool EvaluateChoiceCondition(ChoiceCondition condition)
        {
            if (condition == null)
            {
                RaiseDiagnostic(DialogDiagnosticKind.InvalidCondition, "empty_choice");
                return false;
            }

            if (DialogReferenceUtility.IsMissing(condition.ReferenceState))
            {
                RaiseDiagnostic(DialogDiagnosticKind.MissingReference, condition.MissingReferenceLabel);
                return false;
            }

            if (string.IsNullOrEmpty(condition.VariableName))
            {
                RaiseDiagnostic(DialogDiagnosticKind.InvalidCondition, "empty_choice_variable");
                return false;
            }

            return EvaluateVariableCondition(
                condition.VariableName,
                condition.VariableType,
                condition.ConditionOperator,
                condition.BoolValue,
                condition.IntValue,
                condition.FloatValue,
                condition.StringValue
            );
        }

        /// <summary>
        /// Compares the G value of the named variable with the expected value for its type. An
        /// unknown type raises InvalidCondition with the type in the context and returns false.
        /// </summary>
        private bool EvaluateVariableCondition(
            string variableName,
            ConditionVariableType variableType,
            ConditionOperator conditionOperator,
            bool boolValue,
            int intValue,
            float floatValue,
            string stringValue)
        {
            if (variableType == ConditionVariableType.Bool)
                return DialogConditionUtility.CompareConditionValues<bool>(G.GetBool(variableName), boolValue, conditionOperator);
            if (variableType == ConditionVariableType.Int)
                return DialogConditionUtility.CompareConditionValues<int>(G.GetInt(variableName), intValue, conditionOperator);
            if (variableType == ConditionVariableType.Float)
                return DialogConditionUtility.CompareConditionValues<float>(G.GetFloat(variableName), floatValue, conditionOperator);
            if (variableType == ConditionVariableType.String)
                return DialogConditionUtility.CompareConditionValues<string>(G.GetString(variableName), stringValue, conditionOperator);
            RaiseDiagnostic(DialogDiagnosticKind.InvalidCondition, "unknown_type:" + variableType);
            return false;
        }
    }
}
