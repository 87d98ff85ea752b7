/*
 * Server-side use contract: touch start and end, permission check, position and hold-to-use flag.
 */
using UnityEngine;


public interface IUsable
{
    void StartTouch(WorldItemInteractServer usedBy);
    void EndTouch(WorldItemInteractServer usedBy);
    bool IsAllowed(WorldItemInteractServer player);
    Vector3 GetPosition();
    bool HoldToUse();
}
