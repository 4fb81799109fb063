/*
 * Two menu contexts: OutGame and InGame.
 */
namespace NORDERIA.Menu
{
    public enum MenuContext
    {
        OutGame,
        InGame
    }
}
