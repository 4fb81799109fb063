/*
 * Turns diagnostics raised by the DialogRunner singleton into readable messages and sends them to
 * the Unity Console, the dialog window's text bar, or both. Start subscribes to
 * DiagnosticReported. If the runner is missing, it logs a warning and never sets _started, so
 * OnEnable and OnDisable stay inert and diagnostics are off. Each report passes through
 * FormatMessage. Reports that format to an empty string are dropped. Window routing depends on the
 * runner's IsTalking: a start failure goes to the plain text bar only outside a dialog, and every
 * other kind goes to a diagnostic line only during one.
 */
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    // Formats DialogDiagnosticReport from DialogRunner and routes it to console and/or View text bar.
    public class DialogDebugger : MonoBehaviour
    {
        private const string NO_MATCHING_DIALOG_MESSAGE_FORMAT = "No matching dialog for \"{0}\".";

        [Tooltip("Write formatted diagnostics to the Unity Console.")]
        [SerializeField] private bool _logToConsole = true;

        /// <summary>
        /// Text bar output also needs DialogWindow.Instance. With no window, messages reach the
        /// console only.
        /// </summary>
        [Tooltip("Show formatted diagnostics on the View text bar (StartFailed before dialog. Other kinds during dialog via diagnostic line).")]
        [SerializeField] private bool _showOnTextBar = true;

        private bool _started;
        private DialogRunner _runner;

        private void Start()
        {
            _runner = DialogRunner.Instance;
            if (_runner == null)
            {
                Debug.LogWarning("DialogDebugger: DialogRunner.Instance is missing - diagnostics disabled.", this);
                return;
            }

            // Unsubscribing first keeps a single handler attached, even though Start runs only
            // once.
            UnsubscribeRunner();
            SubscribeRunner();
            _started = true;
        }

        private void OnEnable()
        {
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
            _runner.DiagnosticReported += HandleDiagnosticReported;
        }

        private void UnsubscribeRunner()
        {
            _runner.DiagnosticReported -= HandleDiagnosticReported;
        }

        private void HandleDiagnosticReported(DialogDiagnosticReport report)
        {
            if (report == null)
            {
                return;
            }

            string message = FormatMessage(report);
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (_logToConsole)
            {
                // Logged as a warning whatever the report kind, with this component as the context
                // object.
                Debug.LogWarning(message, this);
            }

            if (!_showOnTextBar)
            {
                return;
            }

            DialogWindow window = DialogWindow.Instance;
            if (window == null)
            {
                return;
            }

            // A start failure is shown only when no dialog is running, so it does not overwrite an
            // active dialog's text bar.
            if (report.Kind == DialogDiagnosticKind.StartFailed)
            {
                if (_runner.IsTalking)
                {
                    return;
                }

                window.ShowTextBarMessage(message);
                return;
            }

            // Other kinds are dropped from the window outside a dialog, though they may still have
            // been logged above.
            if (!_runner.IsTalking)
            {
                return;
            }

            window.ShowDiagnosticLineDuringDialog(message);
        }

        /// <summary>
        /// Builds the text from Kind plus Context. For some kinds, Context is an exact code; for
        /// others it is a "prefix:value" pair whose value is cut out with Substring.
        /// </summary>
        private static string FormatMessage(DialogDiagnosticReport report)
        {
            // A null context becomes empty, so the StartsWith and Substring calls below never run
            // on null.
            string context = report.Context ?? "";

            if (report.Kind == DialogDiagnosticKind.StartFailed)
            {
                // An empty context for a start failure is shown as "?", giving "No matching dialog
                // for \"?\"."
                if (string.IsNullOrEmpty(context))
                {
                    context = "?";
                }

                return string.Format(NO_MATCHING_DIALOG_MESSAGE_FORMAT, context);
            }

            if (report.Kind == DialogDiagnosticKind.MissingNode)
            {
                return $"Node with ID {context} not found!";
            }

            if (report.Kind == DialogDiagnosticKind.MissingLineData)
            {
                return $"Line data is null for node {context}";
            }

            if (report.Kind == DialogDiagnosticKind.EmptyChoices)
            {
                return "No available choices for choice node!";
            }

            if (report.Kind == DialogDiagnosticKind.TransitionLimitExceeded)
            {
                return $"DialogRunner: automatic transition limit exceeded, dialog cancelled. Check automatic loops. {context}";
            }

            // Exact codes are matched first, then prefixes. Example: "missing_start:Intro" gives
            // "start node not found in 'Intro'". "missing_start_data:Intro" does not match
            // "missing_start:" because an underscore, not a colon, follows "missing_start".
            if (report.Kind == DialogDiagnosticKind.InvalidRedirect)
            {
                if (context == "invalid_node")
                {
                    return "DialogRunner: invalid redirect node.";
                }

                if (context == "empty_data")
                {
                    return "DialogRunner: redirect node data is empty.";
                }

                if (context == "empty_target_name")
                {
                    return "DialogRunner: redirect target dialog name is empty.";
                }

                if (context.StartsWith("missing_start:"))
                {
                    return $"DialogRunner: start node not found in '{context.Substring("missing_start:".Length)}'.";
                }

                if (context.StartsWith("missing_start_data:"))
                {
                    return $"DialogRunner: start node data is missing in '{context.Substring("missing_start_data:".Length)}'.";
                }

                if (context.StartsWith("no_start_link:"))
                {
                    return $"DialogRunner: start node has no outgoing link in '{context.Substring("no_start_link:".Length)}'.";
                }

                if (context.StartsWith("removed:"))
                {
                    return $"DialogRunner: target dialog was removed ({context.Substring("removed:".Length)}).";
                }

                // Any unrecognised redirect context still produces a generic message rather than
                // an empty one.
                return "DialogRunner: invalid redirect.";
            }

            if (report.Kind == DialogDiagnosticKind.MissingReference)
            {
                // Example: "consequence:Gold" yields "ApplyChoiceConsequences: variable was
                // removed (Gold)." Any other context is shown whole.
                if (context.StartsWith("consequence:"))
                {
                    return $"ApplyChoiceConsequences: variable was removed ({context.Substring("consequence:".Length)}).";
                }

                return $"DialogRunner: variable was removed ({context}).";
            }

            if (report.Kind == DialogDiagnosticKind.InvalidCondition)
            {
                if (context == "empty")
                {
                    return "DialogRunner: empty condition.";
                }

                if (context == "empty_variable")
                {
                    return "DialogRunner: empty variable name in condition.";
                }

                if (context == "empty_choice")
                {
                    return "DialogRunner: empty choice condition.";
                }

                if (context == "empty_choice_variable")
                {
                    return "DialogRunner: empty variable name in choice condition.";
                }

                if (context.StartsWith("unknown_type:"))
                {
                    return $"DialogRunner: unknown condition type {context.Substring("unknown_type:".Length)}.";
                }

                return "DialogRunner: invalid condition.";
            }

            // Kinds not handled above return empty, which HandleDiagnosticReported treats as
            // nothing to report.
            return "";
        }
    }
}
