// Stand-in for Unity's engine (UnityEngine): Terrain and TerrainData, holding their settings and splat maps; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public float heightmapPixelError = 5f;
        public float treeBillboardDistance = 50f;
        public float treeCrossFadeLength = 5f;
        public float detailObjectDensity = 1f;

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Empty here. Unity's Flush makes pending terrain changes take effect.
        /// </summary>
        public void Flush()
        {
        }
    }

    [Serializable]
    public class TerrainData : Object
    {
        private readonly float[,,] _alphamaps = new float[16, 16, 1];

        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        public int heightmapResolution = 33;
        public TreePrototype[] treePrototypes = new TreePrototype[0];

        public int heightmapWidth => heightmapResolution;
        public int heightmapHeight => heightmapResolution;
        public int alphamapWidth => _alphamaps.GetLength(1);
        public int alphamapHeight => _alphamaps.GetLength(0);
        public int alphamapLayers => _alphamaps.GetLength(2);

        // The array is indexed [y, x, layer], as in Unity.
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var result = new float[height, width, alphamapLayers];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < alphamapLayers; l++)
                    {
                        result[j, i, l] = _alphamaps[y + j, x + i, l];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Empty here. Unity's RefreshPrototypes reloads prototype data after the prototype arrays
        /// change.
        /// </summary>
        public void RefreshPrototypes()
        {
        }
    }

    [Serializable]
    public class TreePrototype
    {
        public GameObject prefab;
    }
}
