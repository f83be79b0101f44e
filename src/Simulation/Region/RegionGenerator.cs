using System;
using System.Collections.Generic;

namespace CitySim.Simulation.Region
{
    public sealed class RegionGenerationResult
    {
        public bool Success;
        public RegionTerrain Terrain;
    }

    /// <summary>
    /// Makes an island terrain from a seed: noise heights with a falloff toward the edges, sea and
    /// lakes, and trees on land. Tries up to the table's number of attempts, each from its own random
    /// stream, and returns the first usable one: every edge cell sea, and the land share within the
    /// table's bounds.
    /// </summary>
    public static class RegionGenerator
    {
        public static RegionGenerationResult Generate(RegionTerrainOptions options, ulong seed)
        {
            for (int attempt = 0; attempt < options.Attempts; attempt++)
            {
                var terrain = MakeTerrain(options, new RandomStream(seed, attempt), attempt);
                if (Usable(options, terrain))
                    return new RegionGenerationResult { Success = true, Terrain = terrain };
            }
            return new RegionGenerationResult { Success = false };
        }

        private static RegionTerrain MakeTerrain(RegionTerrainOptions o, RandomStream rng, int attempt)
        {
            int w = o.Width, h = o.Height, cw = w + 1;
            var t = new RegionTerrain
            {
                Width = w, Height = h, SeaLevel = o.SeaLevel, Attempt = attempt,
                Heights = new int[cw * (h + 1)], Water = new byte[w * h], Trees = new bool[w * h]
            };
            uint heightSalt = rng.NextUInt(), treeSalt = rng.NextUInt();
            for (int y = 0; y <= h; y++)
                for (int x = 0; x <= w; x++)
                {
                    // Elliptical distance from the centre: 0 there, 1 at the middle of each edge, where
                    // the falloff has brought every corner down to level 0.
                    float nx = 2f * x / w - 1f, ny = 2f * y / h - 1f;
                    float mask = 1f - SmoothStep(o.FalloffStart, 1f, MathF.Sqrt(nx * nx + ny * ny));
                    float noise = Fbm(heightSalt, x * o.NoiseScale, y * o.NoiseScale, o.Octaves);
                    t.Heights[y * cw + x] = (int)MathF.Round(noise * mask * o.MaxHeight);
                }

            // Wet cells are lakes until the flood from the edge below reaches them and makes them sea.
            var flood = new Queue<int>();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x, c = y * cw + x;
                    int sum = t.Heights[c] + t.Heights[c + 1] + t.Heights[c + cw] + t.Heights[c + cw + 1];
                    if (sum >= 4 * o.SeaLevel) continue;
                    bool edge = x == 0 || y == 0 || x == w - 1 || y == h - 1;
                    t.Water[i] = edge ? RegionTerrain.Sea : RegionTerrain.Lake;
                    if (edge) flood.Enqueue(i);
                }
            while (flood.Count > 0)
            {
                int i = flood.Dequeue(), x = i % w, y = i / w;
                if (x > 0) Spread(t, i - 1, flood);
                if (x < w - 1) Spread(t, i + 1, flood);
                if (y > 0) Spread(t, i - w, flood);
                if (y < h - 1) Spread(t, i + w, flood);
            }

            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    if (t.Water[i] != RegionTerrain.Land) continue;
                    // Woods where the tree noise is low, with a little jitter so their edges are not smooth.
                    float cover = Fbm(treeSalt, x * o.TreeScale, y * o.TreeScale, 2) + 0.2f * (rng.NextFloat() - 0.5f);
                    t.Trees[i] = cover < o.TreeDensity;
                }
            return t;
        }

        private static void Spread(RegionTerrain t, int i, Queue<int> flood)
        {
            if (t.Water[i] != RegionTerrain.Lake) return;
            t.Water[i] = RegionTerrain.Sea;
            flood.Enqueue(i);
        }

        private static bool Usable(RegionTerrainOptions o, RegionTerrain t)
        {
            int land = 0;
            for (int y = 0; y < t.Height; y++)
                for (int x = 0; x < t.Width; x++)
                {
                    byte water = t.Water[y * t.Width + x];
                    if (water == RegionTerrain.Land) land++;
                    bool edge = x == 0 || y == 0 || x == t.Width - 1 || y == t.Height - 1;
                    if (edge && water != RegionTerrain.Sea) return false;
                }
            float share = land / (float)(t.Width * t.Height);
            return share >= o.MinLandShare && share <= o.MaxLandShare;
        }

        private static float SmoothStep(float from, float to, float v)
        {
            float s = Math.Clamp((v - from) / (to - from), 0f, 1f);
            return s * s * (3f - 2f * s);
        }

        /// <summary>Octaves of value noise, each twice the frequency and half the weight of the last; 0..1.</summary>
        private static float Fbm(uint salt, float x, float y, int octaves)
        {
            float sum = 0f, weight = 1f, total = 0f;
            for (int i = 0; i < octaves; i++, weight *= 0.5f, x *= 2f, y *= 2f)
            {
                int ix = (int)MathF.Floor(x), iy = (int)MathF.Floor(y);
                float fx = SmoothStep(0f, 1f, x - ix), fy = SmoothStep(0f, 1f, y - iy);
                uint s = salt + (uint)i;
                float near = Lerp(Lattice(s, ix, iy), Lattice(s, ix + 1, iy), fx);
                float far = Lerp(Lattice(s, ix, iy + 1), Lattice(s, ix + 1, iy + 1), fx);
                sum += Lerp(near, far, fy) * weight;
                total += weight;
            }
            return sum / total;
        }

        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        /// <summary>A value in 0..1 for each lattice point, hashed from the point and the salt.</summary>
        private static float Lattice(uint salt, int x, int y)
        {
            uint h = salt ^ ((uint)x * 0x27D4EB2Du) ^ ((uint)y * 0x165667B1u);
            h = (h ^ (h >> 15)) * 0x85EBCA6Bu;
            h = (h ^ (h >> 13)) * 0xC2B2AE35u;
            return (h ^ (h >> 16)) / 4294967295f;
        }

        /// <summary>SplitMix64: the random stream of one attempt, made from (seed, attempt).</summary>
        private sealed class RandomStream
        {
            private ulong _state;

            public RandomStream(ulong seed, int attempt)
            {
                _state = seed;
                _state = Next() ^ ((ulong)attempt * 0xD1B54A32D192ED03UL);
            }

            private ulong Next()
            {
                ulong z = _state += 0x9E3779B97F4A7C15UL;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                return z ^ (z >> 31);
            }

            public uint NextUInt() => (uint)(Next() >> 32);
            public float NextFloat() => (Next() >> 40) / 16777216f;
        }
    }
}
