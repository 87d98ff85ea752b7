/*
 * Arranges terrain tiles into a square 2D array and reports grid and per-tile map sizes, plus a
 * world position from a normalised point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TerrainGrid  {
	public Vector3 Position;
	
	public List<Terrain> TerrainList;
	public Terrain[,] Terrains;
	
	public TerrainGrid( IEnumerable<Terrain> terrains ) { 
		
		// Sorted by x then z; in a full 2×2 grid, Terrains[1,0] is the lower-x tile at higher z,
		// so the first index follows z.
		TerrainList = terrains.OrderBy(x => x.GetPosition().x).ThenBy(x => x.GetPosition().z).ToList();
		// Counts that aren't perfect squares leave the extra tiles out of Terrains, e.g. 5 tiles
		// give a 2×2 grid.
		int squareCount = (int) Mathf.Sqrt( TerrainList.Count );
		
		Terrains = new Terrain[squareCount, squareCount];
		for(int i = 0; i < squareCount; ++i) {
			for(int j = 0; j < squareCount; ++j) {
				int index = i + (j*squareCount);
				Terrains[i,j]=TerrainList[index];
			}
		}
		
		if(TerrainList.Count == 0)
			return;
		
		Position = TerrainList[0].GetPosition();
	}
	public int SplatWidth {
		get {
			return Terrains[0,0].terrainData.alphamapWidth * Terrains.GetLength(0);
		}
	}
	
	public int GridWidth {
		get {
			return Terrains.GetLength(0);
		}
	}
	
	public int GridHeight {
		get {
			return Terrains.GetLength(1);
		}
	}
	
	public int HeightmapWidth {
		get {
			return Terrains[0,0].terrainData.heightmapWidth;
		}
	}
	
	public int HeightmapHeight {
		get {
			return Terrains[0,0].terrainData.heightmapHeight;
		}
	}
	
	public Vector3 GetTerrainPosFromVec2( Vector2 point ) {
		var size = TerrainList[0].terrainData.size.x * Terrains.GetLength(0);
		var offset = new Vector3(size*point.x,0,size*point.y);
		return Position - offset;
	}
}
