/*
 * Returns one wind vector for the player from this contributor.
 */
using UnityEngine;

public interface IWindContributor
{
    Vector3 GetPlayerWind();
}
