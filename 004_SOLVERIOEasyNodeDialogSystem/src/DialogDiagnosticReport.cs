/*
 * Carries one diagnostic from the runner: its kind and a context string.
 */
namespace SOLVERIO.EasyNodeDialogSystem
{
    public sealed class DialogDiagnosticReport
    {
        public DialogDiagnosticKind Kind;
        public string Context;
    }
}
