/*
 * Five cursor kinds: Pause, Action, Perceive, Talk and Item.
 */
namespace NORDERIA.GameState
{
    public enum CursorType
    {
        Pause,
        Action,
        Perceive,
        Talk,
        Item
    }
}
