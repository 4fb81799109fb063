/*
 * Lists four moods for Chaval: High, Balance, Down and HurryUp.
 */
namespace NORDERIA.GameState
{
    public enum ChavalMood
    {
        High,
        Balance,
        Down,
        HurryUp
    }
}
