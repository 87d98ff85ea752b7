/*
 * Runs in edit mode as well as play mode: whenever Assign is ticked, the sibling Terrain component
 * gets the chosen TerrainData and the flag clears itself, so the swap happens once per tick.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeTerrainSplat : MonoBehaviour
{
    public TerrainData terrainData;
    public bool Assign;

    // Use this for initialization
    void Start ()
    {
	
    }
	
    // Update is called once per frame
    void Update ()
    {
        if (Assign)
        {
            GetComponent<Terrain>().terrainData = terrainData;
            Assign = false;
        }
    }
}
