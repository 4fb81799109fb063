namespace SOLVERIO.EasyNodeDialogSystem
{
    /// <summary>
    /// Why a dialog session ended (completed without choice, or cancelled).
    /// </summary>
    public enum DialogCloseReason
    {
        /// <summary>
        /// Completed is 0 and Cancelled is 1. Appending new members keeps these stored values.
        /// </summary>
        Completed,
        Cancelled
    }
}
