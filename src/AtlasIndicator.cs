/*
 * Stores a pair of integer coordinates and a per-axis division count that defaults to two.
 */
using UnityEngine;

public class AtlasIndicator : MonoBehaviour
{
    public int AtlasX;
    public int AtlasY;

    public int AtlasDivisionsX = 2;
    public int AtlasDivisionsY = 2;
}
