/*
 * Three save outcomes: success, failure or a corrupted slot.
 */
namespace NORDERIA.Save
{
    public enum SaveResult
    {
        Success,
        Failed,
        SlotCorrupted
    }
}
