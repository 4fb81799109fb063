/*
 * Two cursor contexts: OutGame and InGame.
 */
namespace NORDERIA.UI.Cursor
{
    public enum CursorContext
    {
        OutGame,
        InGame
    }
}
