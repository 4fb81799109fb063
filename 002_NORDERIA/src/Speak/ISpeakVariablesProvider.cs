namespace NORDERIA.Speak
{
    /// <summary>
    /// Contrato para resolver las variables de día y estado de tiempo usadas en los nodos de diálogo.
    /// </summary>
    public interface ISpeakVariablesProvider
    {
        /// <summary>
        /// The time state is returned as a string for dialogue variables, not as the TimeState
        /// enum.
        /// </summary>
        int GetDay();
        string GetTimeState();
    }
}
