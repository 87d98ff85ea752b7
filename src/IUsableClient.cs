/*
 * Client-side use contract covering display data, touch and use events, closing the interaction
 * and an active flag.
 */
using UnityEngine;

public interface IUsableClient
{
    InteractionDisplayData GetDisplayData();
    void StartTouchClient();
    void EndTouchClient();

    void StartUse(WorldItemInteractClient usedBy);
    void EndUse(WorldItemInteractClient usedBy);

    Vector3 GetPosition();
    bool HoldToUse();
    void ClientCloseInteraction();
    bool IsActive();
}
