/*
 * Three time states, declared in the order Normal, Warning, Expired.
 */
namespace NORDERIA.GameState
{
    public enum TimeState
    {
        Normal,
        Warning,
        Expired
    }
}
