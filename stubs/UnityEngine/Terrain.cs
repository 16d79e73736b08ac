// Stand-in for Unity's engine (UnityEngine): only what this project calls.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public int lightmapIndex { get; set; } = -1;

        // The heightmap interpolated bilinearly at worldPosition's x, z (clamped to the terrain), in world
        // units above the terrain's position.
        public float SampleHeight(Vector3 worldPosition)
        {
            TerrainData d = terrainData;
            Vector3 origin = transform.position;
            int last = d.heightmapResolution - 1;
            float fx = Math.Clamp((worldPosition.x - origin.x) / d.size.x, 0f, 1f) * last;
            float fz = Math.Clamp((worldPosition.z - origin.z) / d.size.z, 0f, 1f) * last;
            int x0 = Math.Min((int)fx, Math.Max(last - 1, 0)), z0 = Math.Min((int)fz, Math.Max(last - 1, 0));
            int x1 = Math.Min(x0 + 1, last), z1 = Math.Min(z0 + 1, last);
            float tx = fx - x0, tz = fz - z0;
            float[,] h = d.heights;
            float near = h[z0, x0] + (h[z0, x1] - h[z0, x0]) * tx;
            float far = h[z1, x0] + (h[z1, x1] - h[z1, x0]) * tx;
            return (near + (far - near) * tz) * d.size.y;
        }
    }

    public class TerrainData : Object
    {
        internal float[,] heights = new float[33, 33];
        float[,,] alphamaps = new float[512, 512, 0];
        SplatPrototype[] prototypes = new SplatPrototype[0];

        // Extent along x and z; y is the height of a heightmap sample of 1.
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        public int heightmapResolution
        {
            get => heights.GetLength(0);
            // The resolution is taken exactly as given, whereas Unity clamps it and rounds it to a
            // power of two plus one. SampleHeight then works on whatever grid size is stored here.
            set => heights = new float[value, value];
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
                for (int x = 0; x < heights.GetLength(1); x++) this.heights[yBase + y, xBase + x] = heights[y, x];
        }

        public int alphamapResolution
        {
            get => alphamaps.GetLength(0);
            set => alphamaps = NewAlphamaps(value, alphamapLayers);
        }

        public int alphamapWidth => alphamapResolution;
        public int alphamapHeight => alphamapResolution;
        public int alphamapLayers => alphamaps.GetLength(2);

        // One layer per splat prototype; a new map has the first layer at 1 and the others at 0.
        public SplatPrototype[] splatPrototypes
        {
            get => (SplatPrototype[])prototypes.Clone();
            set
            {
                prototypes = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone();
                if (prototypes.Length != alphamapLayers) alphamaps = NewAlphamaps(alphamapResolution, prototypes.Length);
            }
        }

        static float[,,] NewAlphamaps(int resolution, int layers)
        {
            var map = new float[resolution, resolution, layers];
            if (layers > 0)
                for (int y = 0; y < resolution; y++)
                    for (int x = 0; x < resolution; x++) map[y, x, 0] = 1;
            return map;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = alphamapLayers;
            var result = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++) result[j, i, l] = alphamaps[y + j, x + i, l];
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            if (map.GetLength(2) != alphamapLayers) throw new ArgumentException("The map must have one layer per splat prototype (" + alphamapLayers + ").");
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < map.GetLength(2); l++) alphamaps[y + j, x + i, l] = map[j, i, l];
        }
    }

    public class SplatPrototype
    {
        public Texture2D texture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15, 15);
        public Vector2 tileOffset { get; set; }
    }
}
