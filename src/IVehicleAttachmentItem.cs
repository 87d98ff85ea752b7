/*
 * Vehicle attachment item exposing a float damage multiplier.
 */
using UnityEngine;

public interface IVehicleAttachmentItem
{
    float GetDamageMultiplier();
}
