/*
 * Drives the dialog canvas for two kinds of content: dialog sessions reported by DialogRunner
 * events, and short text-bar messages shown outside sessions. A session slides the panel in and
 * then calls NotifySessionOpened; each line is typed out or shown at once, with
 * NotifyLinePresentationReady sent when typing finishes or is skipped; choices become buttons that
 * call SelectChoice; and closing slides the panel out and then calls NotifySessionClosed. A
 * text-bar message may freeze gameplay through DialogRunner's static freeze request, is dismissed
 * by input polled in Update, and releases its freeze as it closes. Open and close animations share
 * the single _panelCoroutine slot, so starting one stops the other.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// Dialog UI: text lines with typewriter and optional choice buttons. Requires <see cref="DialogRunner"/> in the scene.
    /// Animation uses unscaled time so it works while <see cref="Time.timeScale"/> is 0 during a session.
    /// </summary>
    public class DialogWindow : MonoBehaviour
    {
        /// <summary>
        /// A canvas scaled below this on either axis is treated as collapsed and reset to a scale
        /// of one when the panel opens.
        /// </summary>
        private const float CANVAS_SCALE_MIN = 0.001f;
        /// <summary>
        /// Anchored y the text bar slides to when opening; closing slides it down to minus the
        /// screen height.
        /// </summary>
        private const float TEXTBAR_TARGET_Y = -40f;
        /// <summary>
        /// Used when TextMeshPro reports zero lines, for example for empty choice text, so the
        /// button still gets one line of height: 5 + (40 + 15) × 1 = 60 with the default sizes.
        /// </summary>
        private const int MIN_CHOICE_LINE_COUNT = 1;

        [SerializeField]
        private GameObject _canvasDialogWindow;

        [SerializeField]
        private RectTransform _canvasRectTransform;

        [SerializeField]
        private Canvas _dialogCanvas;

        [SerializeField]
        private TMP_Text _characterNameText;

        [SerializeField]
        private TMP_Text _mainTextField;

        [Tooltip("Optional. Shown above the dialog line when DialogDebugger reports issues during an active dialog.")]
        [SerializeField]
        private TMP_Text _diagnosticLineText;

        [SerializeField]
        private Image _backFade;

        [SerializeField]
        private RectTransform _textBar;

        [SerializeField]
        private RectTransform _choicePanel;

        [SerializeField]
        private DialogChoiceButtonUI _choiceButtonPrefab;

        /// <summary>
        /// Buttons for the current choice set; ClearChoices destroys them and empties the list.
        /// </summary>
        private readonly List<DialogChoiceButtonUI> _choiceButtons = new List<DialogChoiceButtonUI>();

        /// <summary>
        /// Text of the line TypeText last started; a skip writes it out in full at once.
        /// </summary>
        private string _currentTypingLine;

        /// <summary>
        /// Kept so the typewriter can be stopped when a new line arrives, a skip is requested or
        /// the session closes.
        /// </summary>
        private Coroutine _typeTextCoroutine;
        private Coroutine _textBarMessageCoroutine;
        /// <summary>
        /// Holds whichever open or close animation is running, for sessions and messages alike;
        /// each new one stops the previous one first.
        /// </summary>
        private Coroutine _panelCoroutine;

        private bool _isTextRunning;
        /// <summary>
        /// True from the moment a message starts showing until its close animation ends; Update
        /// listens for dismiss input only while it is set.
        /// </summary>
        private bool _isTransientMessage;
        /// <summary>
        /// Records whether gameplay was already blocked when the message opened; if it was, the
        /// message neither freezes nor unfreezes play.
        /// </summary>
        private bool _wasFrozenBeforeTransient;
        /// <summary>
        /// Set when a session replaces a message that froze play itself. The runner reads that
        /// freeze as one from before, so the window releases it when the session closes.
        /// </summary>
        private bool _sessionHoldsTransientFreeze;
        private bool _started;

        private DialogRunner _runner;

        /// <summary>
        /// Total length of the open and close loops in seconds; the fade and slide durations below
        /// reach their end values within it and then hold, because Lerp clamps its factor to 1.
        /// </summary>
        [SerializeField]
        private float _overallAnimSpeed = 1f;

        /// <summary>
        /// Seconds for the background fade; with the defaults alpha reaches full at 0.75 s and
        /// holds until the 1 s loop ends.
        /// </summary>
        [SerializeField]
        private float _fadeSpeed = 0.75f;

        [SerializeField]
        private float _textBarSpeed = 0.5f;

        /// <summary>
        /// Real-time seconds between typed characters, so a 50-character line takes about one
        /// second at 0.02.
        /// </summary>
        [SerializeField]
        private float _textTypeSpeed = 0.02f;

        /// <summary>
        /// This and the next three values size choice buttons: the height is the button padding
        /// plus (text height + line padding) for each wrapped line of the label.
        /// </summary>
        [SerializeField]
        private float _buttonWidth = 1280f;

        [SerializeField]
        private float _linePadding = 15f;

        [SerializeField]
        private float _textHeight = 40f;

        [SerializeField]
        private float _buttonPadding = 5f;

        /// <summary>Active dialog window in the scene.</summary>
        public static DialogWindow Instance { get; private set; }

        public void ShowTextBarMessage(string message)
        {
            ShowTextBarMessageImpl(message);
        }

        /// <summary>
        /// A message is written to the diagnostic line only while a session is talking; outside
        /// sessions it is dropped.
        /// </summary>
        public void ShowDiagnosticLineDuringDialog(string message)
        {
            ShowDiagnosticLineDuringDialogImpl(message);
        }

        /// <summary>
        /// Ignored while a dialog is talking. Needs _runner, so call it only after Start. A second
        /// message restarts the show routine, or replaces one that is closing.
        /// </summary>
        private void ShowTextBarMessageImpl(string message)
        {
            // Empty messages are ignored.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // A running session keeps the text bar; a message arriving then is dropped rather than
            // queued.
            if (_runner.IsTalking)
            {
                return;
            }

            // Restarting mid-animation keeps _isTransientMessage set, so the new routine keeps the
            // freeze state recorded by the first message.
            if (_textBarMessageCoroutine != null)
            {
                StopCoroutine(_textBarMessageCoroutine);
            }

            // A message still closing has already released its freeze. Its close routine is
            // stopped, so it neither hides the new message nor ends its dismiss listening.
            if (_panelCoroutine != null)
            {
                StopCoroutine(_panelCoroutine);
                _panelCoroutine = null;
                _isTransientMessage = false;
            }

            _textBarMessageCoroutine = StartCoroutine(ShowTextBarMessageRoutine(message));
        }

        private void ShowDiagnosticLineDuringDialogImpl(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // The null check on _runner lets this be called before Start without throwing.
            if (_runner == null || !_runner.IsTalking)
            {
                return;
            }

            if (_diagnosticLineText != null)
            {
                _diagnosticLineText.gameObject.SetActive(true);
                _diagnosticLineText.text = message;
                return;
            }

            // With no diagnostic field assigned, this warning is logged on every call.
            Debug.LogWarning(
                "DialogWindow: Diagnostic Line Text is not assigned - assign it on DialogWindow to show in-dialog diagnostics on the text bar.",
                this);
        }

        private void ClearDiagnosticLine()
        {
            if (_diagnosticLineText == null)
            {
                return;
            }

            // Hiding the field as well as emptying it keeps an empty line from taking space above
            // the text.
            _diagnosticLineText.text = "";
            _diagnosticLineText.gameObject.SetActive(false);
        }

        private void Awake()
        {
            // The first instance becomes Instance; a later one removes only this component and
            // leaves its GameObject alone.
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("DialogWindow: duplicate instance - destroying this component.", this);
                Destroy(this);
                return;
            }

            Instance = this;
        }

        private void Start()
        {
            // Every required reference is checked here, so misconfiguration throws at startup
            // rather than when the first dialog opens.
            _runner = DialogRunner.Instance;
            if (_runner == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: DialogRunner.Instance is missing - place DialogRunner in the scene.");
            }

            if (_canvasDialogWindow == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Canvas Dialog Window is not assigned in the Inspector.");
            }

            if (_canvasRectTransform == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Canvas Rect Transform is not assigned in the Inspector.");
            }

            if (_dialogCanvas == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Dialog Canvas is not assigned in the Inspector.");
            }

            if (_choicePanel == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Choice Panel is not assigned in the Inspector.");
            }

            if (_choiceButtonPrefab == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Choice Button Prefab is not assigned in the Inspector.");
            }

            // The prefab's parts are checked once because HandleChoicesReady uses them on each
            // spawned button without checks.
            if (_choiceButtonPrefab.Label == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: choice button prefab has no Label assigned.");
            }

            if (_choiceButtonPrefab.LayoutElement == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: choice button prefab has no LayoutElement assigned.");
            }

            if (_choiceButtonPrefab.RectTransform == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: choice button prefab has no RectTransform assigned.");
            }

            if (_choiceButtonPrefab.Button == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: choice button prefab has no Button assigned.");
            }

            if (_characterNameText == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Character Name Text is not assigned in the Inspector.");
            }

            if (_mainTextField == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Main Text Field is not assigned in the Inspector.");
            }

            if (_backFade == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Back Fade is not assigned in the Inspector.");
            }

            if (_textBar == null)
            {
                throw new System.InvalidOperationException(
                    "DialogWindow: Text Bar is not assigned in the Inspector.");
            }

            // Unsubscribing first keeps each handler from being added twice.
            UnsubscribeRunner();
            SubscribeRunner();

            ConfigureDecorativeRaycastTargets(false);

            // The canvas stays hidden until a session or a message activates it.
            _canvasDialogWindow.SetActive(false);
            _started = true;
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on first activation, when _runner is still null;
            // subscription is left to Start.
            if (!_started)
            {
                return;
            }

            UnsubscribeRunner();
            SubscribeRunner();
        }

        private void OnDisable()
        {
            if (!_started)
            {
                return;
            }

            UnsubscribeRunner();
        }

        private void SubscribeRunner()
        {
            _runner.DialogStarted += HandleDialogStarted;
            _runner.LineReady += HandleLineReady;
            _runner.LineSkipRequested += HandleLineSkipRequested;
            _runner.ChoicesReady += HandleChoicesReady;
            _runner.ChoiceSelected += HandleChoiceSelected;
            _runner.DialogEnded += HandleDialogSessionClosed;
            _runner.DialogCancelled += HandleDialogSessionClosed;
        }

        private void UnsubscribeRunner()
        {
            _runner.DialogStarted -= HandleDialogStarted;
            _runner.LineReady -= HandleLineReady;
            _runner.LineSkipRequested -= HandleLineSkipRequested;
            _runner.ChoicesReady -= HandleChoicesReady;
            _runner.ChoiceSelected -= HandleChoiceSelected;
            _runner.DialogEnded -= HandleDialogSessionClosed;
            _runner.DialogCancelled -= HandleDialogSessionClosed;
        }

        /// <summary>
        /// Dismiss a transient text bar message on left click, space, or enter.
        /// Runs every frame while a transient message is active (not gated by timeScale).
        /// </summary>
        private void Update()
        {
            if (!_isTransientMessage)
            {
                return;
            }

            // Left mouse button, Space or Return dismisses; the legacy Input API is polled each
            // frame.
            if (!Input.GetMouseButtonDown(0)
                && !Input.GetKeyDown(KeyCode.Space)
                && !Input.GetKeyDown(KeyCode.Return))
            {
                return;
            }

            // Stopping the show routine keeps its slide-in from running on top of the close
            // animation.
            if (_textBarMessageCoroutine != null)
            {
                StopCoroutine(_textBarMessageCoroutine);
                _textBarMessageCoroutine = null;
            }

            if (_panelCoroutine != null)
            {
                StopCoroutine(_panelCoroutine);
            }

            // Stored in the panel slot so a new message or a session can stop the close part-way.
            _panelCoroutine = StartCoroutine(CloseTransientRoutine());
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// A session replaces any text-bar message: its routine is stopped, the dismiss listening
        /// in Update ends and a freeze the message made is kept until the session closes.
        /// </summary>
        private void HandleDialogStarted(DialogSessionInfo info)
        {
            // A session starting while a message is up takes the panel over.
            if (_isTransientMessage)
            {
                if (_textBarMessageCoroutine != null)
                {
                    StopCoroutine(_textBarMessageCoroutine);
                    _textBarMessageCoroutine = null;
                }

                _isTransientMessage = false;
                // Example: play was not frozen before the message, so the message froze it; this
                // becomes true and the freeze is released only when the session closes.
                _sessionHoldsTransientFreeze = !_wasFrozenBeforeTransient;
                _mainTextField.text = "";
            }

            ClearDiagnosticLine();
            _canvasDialogWindow.SetActive(true);
            EnsureCanvasReady();
            ConfigureDecorativeRaycastTargets(false);
            // Also deactivates the choice panel, which starts hidden for each session.
            ClearChoices();
            // Stops a message's close or a previous session's close so it cannot hide the panel
            // while this one opens.
            if (_panelCoroutine != null)
            {
                StopCoroutine(_panelCoroutine);
            }

            _panelCoroutine = StartCoroutine(OpenSessionRoutine());
        }

        private IEnumerator OpenSessionRoutine()
        {
            yield return AnimatePanelIn();
            _panelCoroutine = null;
            // The runner hears that the session is open only after the slide-in finishes; if the
            // routine is stopped first, this call never happens.
            _runner.NotifySessionOpened();
        }

        private void HandleLineReady(DialogLinePresentation line)
        {
            // A new line removes the previous choices, typing and diagnostic text before anything
            // is shown.
            ClearChoices();
            StopTypewriter();
            ClearDiagnosticLine();

            // An instant line sends no NotifyLinePresentationReady from here; if its text is
            // empty, the previous text and speaker label stay.
            if (line.IsInstant)
            {
                if (!string.IsNullOrEmpty(line.Text))
                {
                    _mainTextField.text = line.Text;
                    ApplySpeakerLabel(line.SpeakerKey, line.SpeakerDisplayName, line.SpeakerColor);
                }

                return;
            }

            ApplySpeakerLabel(line.SpeakerKey, line.SpeakerDisplayName, line.SpeakerColor);

            // Typing ends by calling NotifyLinePresentationReady unless a skip or a new line stops
            // it first.
            _typeTextCoroutine = StartCoroutine(TypeText(line.Text));
        }

        private void StopTypewriter()
        {
            if (_typeTextCoroutine != null)
            {
                StopCoroutine(_typeTextCoroutine);
                _typeTextCoroutine = null;
            }

            _isTextRunning = false;
        }

        private void HandleLineSkipRequested()
        {
            // The full line is written and the runner notified here, because the stopped routine
            // will not notify.
            StopTypewriter();
            if (!string.IsNullOrEmpty(_currentTypingLine))
            {
                _mainTextField.text = _currentTypingLine;
            }

            _runner.NotifyLinePresentationReady();
        }

        private void HandleChoicesReady(IReadOnlyList<DialogChoicePresentation> choices)
        {
            ClearChoices();
            _choicePanel.gameObject.SetActive(true);
            // Choice mode moves the choice panel to the end of its siblings so it is drawn on top
            // and receives clicks first.
            ConfigureDecorativeRaycastTargets(true);

            for (int i = 0; i < choices.Count; i++)
            {
                DialogChoicePresentation presentation = choices[i];
                DialogChoiceButtonUI spawnedButton = Instantiate(_choiceButtonPrefab, _choicePanel);
                TMP_Text label = spawnedButton.Label;
                // Clicks on the label pass through to the button underneath.
                label.raycastTarget = false;
                label.text = presentation.Text;
                label.textWrappingMode = TextWrappingModes.Normal;
                label.overflowMode = TextOverflowModes.Overflow;

                // Forces layout now so lineCount reflects wrapping at this width rather than after
                // the next frame.
                label.ForceMeshUpdate();
                int lineCount = label.textInfo.lineCount;
                if (lineCount == 0)
                {
                    lineCount = MIN_CHOICE_LINE_COUNT;
                }

                LayoutElement layoutElement = spawnedButton.LayoutElement;
                // Example: a label wrapping to 2 lines gives 5 + (40 + 15) × 2 = 115 with the
                // default sizes.
                float choiceH = _buttonPadding + (_textHeight + _linePadding) * lineCount;
                layoutElement.preferredHeight = choiceH;
                layoutElement.preferredWidth = _buttonWidth;

                RectTransform buttonRect = spawnedButton.RectTransform;
                buttonRect.sizeDelta = new Vector2(_buttonWidth, choiceH);

                // Rebuilds the layout immediately so the button has its size in the same frame it
                // appears.
                LayoutRebuilder.ForceRebuildLayoutImmediate(buttonRect);

                // Copied into a local so each listener keeps its own value; it uses the
                // presentation's Index, not the loop counter, when calling SelectChoice.
                int choiceIndex = presentation.Index;
                spawnedButton.Button.onClick.AddListener(() =>
                {
                    _runner.SelectChoice(choiceIndex);
                });

                _choiceButtons.Add(spawnedButton);
            }
        }

        private void HandleChoiceSelected(DialogChoicePresentation choice)
        {
            // Buttons are removed at once after a pick, before the runner sends the next line.
            ClearChoices();
        }

        /// <summary>
        /// Ended and cancelled sessions close alike: text, speaker label and choices are cleared
        /// before the panel slides out.
        /// </summary>
        private void HandleDialogSessionClosed(DialogSessionInfo info)
        {
            StopTypewriter();
            ClearDiagnosticLine();
            _mainTextField.text = "";
            _characterNameText.text = "";
            ClearChoices();
            // Releases a freeze the session took over from a message it replaced.
            if (_sessionHoldsTransientFreeze)
            {
                _sessionHoldsTransientFreeze = false;
                DialogRunner.RequestGameplayFreeze(false, true);
            }

            // Stops an open animation that has not finished, so closing starts from the panel's
            // current position.
            if (_panelCoroutine != null)
            {
                StopCoroutine(_panelCoroutine);
            }

            _panelCoroutine = StartCoroutine(CloseSessionRoutine());
        }

        private IEnumerator CloseSessionRoutine()
        {
            yield return HidePanelVisuals();
            _panelCoroutine = null;
            // The runner hears that the session is closed only after the panel is hidden.
            _runner.NotifySessionClosed();
        }

        private void ApplySpeakerLabel(string characterName, string sayerName, Color speakerColor)
        {
            // The display name is wrapped in a TextMeshPro colour tag built from the RGBA hex, so
            // opaque red gives "<color=#FF0000FF>Name</color>".
            _characterNameText.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(speakerColor) + ">" + sayerName + "</color>";
        }

        private void EnsureCanvasReady()
        {
            // Restores a canvas scaled to nearly zero on either axis before it is shown.
            if (_canvasRectTransform.localScale.x < CANVAS_SCALE_MIN || _canvasRectTransform.localScale.y < CANVAS_SCALE_MIN)
            {
                _canvasRectTransform.localScale = Vector3.one;
            }

            // A Screen Space - Camera canvas without a camera gets Camera.main, which is null when
            // no camera is tagged MainCamera.
            if (_dialogCanvas.renderMode == RenderMode.ScreenSpaceCamera && _dialogCanvas.worldCamera == null)
            {
                _dialogCanvas.worldCamera = Camera.main;
            }
        }

        /// <summary>
        /// Background and text transparent for raycasts. Choice panel is the only blocker while choices are shown.
        /// </summary>
        private void ConfigureDecorativeRaycastTargets(bool choiceMode)
        {
            // Null checks are kept because this also covers the optional diagnostic field.
            if (_backFade != null)
            {
                _backFade.raycastTarget = false;
            }

            if (_characterNameText != null)
            {
                _characterNameText.raycastTarget = false;
            }

            if (_mainTextField != null)
            {
                _mainTextField.raycastTarget = false;
            }

            if (_diagnosticLineText != null)
            {
                _diagnosticLineText.raycastTarget = false;
            }

            if (choiceMode)
            {
                _choicePanel.SetAsLastSibling();
            }
        }

        private void ClearChoices()
        {
            // Destroy is deferred to the end of the frame, but the list is emptied at once so new
            // buttons are tracked separately.
            for (int i = 0; i < _choiceButtons.Count; i++)
            {
                Destroy(_choiceButtons[i].gameObject);
            }

            _choiceButtons.Clear();
            _choicePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// One character is added per real-time wait, so a 3-character line at 0.02 s takes about
        /// 0.06 s to finish.
        /// </summary>
        private IEnumerator TypeText(string line)
        {
            _isTextRunning = true;
            _currentTypingLine = line;
            _mainTextField.text = "";

            StringBuilder sb = new StringBuilder(line.Length);
            foreach (char c in line)
            {
                sb.Append(c);
                _mainTextField.text = sb.ToString();
                yield return new WaitForSecondsRealtime(_textTypeSpeed);
            }

            _isTextRunning = false;
            _typeTextCoroutine = null;
            // The runner is notified only when typing finishes on its own.
            _runner.NotifyLinePresentationReady();
        }

        private IEnumerator ShowTextBarMessageRoutine(string message)
        {
            // A null query counts as not blocked. A message already on screen keeps the value it
            // opened with, so its own freeze is not read as one from before.
            if (!_isTransientMessage)
            {
                _wasFrozenBeforeTransient = DialogRunner.QueryGameplayBlocked != null
                    && DialogRunner.QueryGameplayBlocked();
            }

            // Set before the panel opens so Update starts listening for dismiss input while the
            // slide-in is still running.
            _isTransientMessage = true;

            _canvasDialogWindow.SetActive(true);
            EnsureCanvasReady();
            ConfigureDecorativeRaycastTargets(false);
            ClearChoices();
            _characterNameText.text = "";
            _mainTextField.text = message;

            // Freezes play only if it was not already blocked, and unlocks and shows the cursor.
            if (!_wasFrozenBeforeTransient)
            {
                DialogRunner.RequestGameplayFreeze(true, true);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            yield return AnimatePanelIn();
            // The handle is cleared after the slide-in; the message then stays on screen until
            // Update sees dismiss input.
            _textBarMessageCoroutine = null;
        }

        private IEnumerator CloseTransientRoutine()
        {
            // The freeze is released before the slide-out, so play resumes while the panel is
            // still leaving.
            if (!_wasFrozenBeforeTransient)
            {
                DialogRunner.RequestGameplayFreeze(false, true);
            }

            yield return HidePanelVisuals();
            // The flag stays set through the hide animation and is cleared only once the panel is
            // hidden.
            _isTransientMessage = false;
            _panelCoroutine = null;
        }

        private IEnumerator AnimatePanelIn()
        {
            float elapsedTime = 0f;
            // Starts one screen height below, keeping the bar's current x.
            Vector2 startPos = new Vector2(_textBar.anchoredPosition.x, -Screen.height);
            Vector2 targetPos = new Vector2(_textBar.anchoredPosition.x, TEXTBAR_TARGET_Y);

            while (elapsedTime < _overallAnimSpeed)
            {
                // Lerp clamps its factor, so once elapsed time passes _fadeSpeed, alpha holds at
                // 1.
                float newAlpha = Mathf.Lerp(0f, 1f, elapsedTime / _fadeSpeed);
                _backFade.canvasRenderer.SetAlpha(newAlpha);
                _textBar.anchoredPosition = Vector2.Lerp(startPos, targetPos, elapsedTime / _textBarSpeed);
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }

            // Final values are set exactly because the loop can end before its factors reach 1;
            // with a 1 s loop and a 2 s fade, alpha is about 0.5 when the loop exits.
            _backFade.canvasRenderer.SetAlpha(1f);
            _textBar.anchoredPosition = targetPos;
        }

        private IEnumerator HidePanelVisuals()
        {
            float elapsedTime = 0f;
            // Starts from wherever the bar is now, so closing during an unfinished open slides
            // from that point.
            Vector2 startPos = _textBar.anchoredPosition;
            Vector2 targetPos = new Vector2(startPos.x, -Screen.height);

            while (elapsedTime < _overallAnimSpeed)
            {
                float newAlpha = Mathf.Lerp(1f, 0f, elapsedTime / _fadeSpeed);
                _backFade.canvasRenderer.SetAlpha(newAlpha);
                _textBar.anchoredPosition = Vector2.Lerp(startPos, targetPos, elapsedTime / _textBarSpeed);
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }

            _backFade.canvasRenderer.SetAlpha(0f);
            _textBar.anchoredPosition = targetPos;
            // The canvas is deactivated only after the fade and slide finish.
            _canvasDialogWindow.SetActive(false);
        }
    }
}
