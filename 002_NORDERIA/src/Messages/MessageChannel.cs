/*
 * Three message channels: System, Narrative and UI.
 */
namespace NORDERIA.Messages
{
    public enum MessageChannel
    {
        System,
        Narrative,
        UI
    }
}
