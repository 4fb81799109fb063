/*
 * Three message priorities, declared in the order Low, Normal, High.
 */
namespace NORDERIA.Messages
{
    public enum MessagePriority
    {
        Low,
        Normal,
        High
    }
}
