/*
 * Four gameplay contexts: World, Bloc, Pause and Dialogue.
 */
namespace NORDERIA.Gameplay
{
    public enum GameplayContext
    {
        World,
        Bloc,
        Pause,
        Dialogue
    }
}
