namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// Safe-mode diagnostic kinds produced while starting, validating, or resuming a dialog.
    /// </summary>
    public enum DialogDiagnosticKind
    {
        /// <summary>
        /// Add new kinds at the end. Inserting one shifts the numeric values of later members.
        /// </summary>
        StartFailed,
        MissingNode,
        MissingLineData,
        EmptyChoices,
        InvalidRedirect,
        MissingReference,
        InvalidCondition,
        TransitionLimitExceeded
    }
}
