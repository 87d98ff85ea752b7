/// <summary>
/// Marks a place where LootSpawner may put a loot cache.
/// </summary>
public class LootSpawnPoint : RefTrackedBehavior<LootSpawnPoint>
{
}
