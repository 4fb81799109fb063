/*
 * Holds a one-shot spawn id for the next scene: SetNextSpawn stores it, and ConsumeNextSpawn
 * returns it once and resets it to empty.
 */
namespace NORDERIA.Bootstrap
{
    public sealed class SceneTransitionContext
    {
        public string NextSpawnId { get; private set; } = "";

        public void SetNextSpawn(string spawnId)
        {
            NextSpawnId = spawnId;
        }

        public string ConsumeNextSpawn()
        {
            string value = NextSpawnId;
            NextSpawnId = "";
            return value;
        }
    }
}
