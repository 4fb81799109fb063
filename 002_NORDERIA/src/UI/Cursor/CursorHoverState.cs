namespace NORDERIA.UI.Cursor
{
    /// <summary>
    /// Three hover states: None, Available and NotAvailable.
    /// </summary>
    public enum CursorHoverState
    {
        None,
        Available,
        NotAvailable
    }
}
