/*
 * Builds a smoothed, vertically exaggerated grid of corner heights from a RegionTerrain and
 * answers point queries about it in world units. The constructor samples one value per cell
 * corner, Width+1 by Height+1, flipping rows so that Y row j lies at world z j. It then blurs the
 * grid, flattens open land away from water in SmoothOpenLand, adds Perlin noise faded in at the
 * shore, and rescales everything relative to the water surface. HeightAt reads that grid
 * bilinearly, and NormalAt takes differences of HeightAt. WaterClassAt and TreeCoverAt read the
 * terrain's per-cell Water and Trees arrays directly, using the same z flip.
 */
using CitySim.Simulation.Region;
using UnityEngine;

namespace CitySim
{
    public sealed class RegionHeightField
    {
        /// <summary>
        /// Field samples per world unit; HeightAt multiplies coordinates by it and NormalAt steps
        /// 1/Samples.
        /// </summary>
        public const int Samples = 1;     // full 1 wu sim terrain
        public const float LevelHeight = 2.2f; // vertical exaggeration
        public readonly RegionTerrain Terrain;
        public readonly int NX, NZ;
        /// <summary>
        /// Corner heights, row-major with stride NX; row j corresponds to world z j.
        /// </summary>
        public readonly float[] Y;

        public float RegionWidth => Terrain.Width;
        public float RegionDepth => Terrain.Height;

        public RegionHeightField(RegionTerrain t)
        {
            Terrain = t; NX = t.Width + 1; NZ = t.Height + 1;
            Y = new float[NX * NZ];
            // Corners bicubic-sampled from the heightmap at the sim's own
            // 1 wu resolution.
            float waterTop = t.SeaLevel - 0.5f;
            for (int cj = 0; cj < NZ; cj++)
                for (int ci = 0; ci < NX; ci++)
                {
                    float fx = ci / (float)Samples;
                    // With Samples 1 both coordinates are whole numbers, so Bicubic's fractions
                    // are 0 and it returns heightmap corner (ci, Height - cj) unchanged. The row
                    // flip puts high heightmap rows at low z.
                    Y[cj * NX + ci] = Bicubic(t, NX, fx, t.Height - cj / (float)Samples);
                }
            // Three blur passes of radius 2 at 1 wu; open land away from water
            // then gets a wider blur.
            Blur(Y, 3, 2);
            // Runs on the already blurred grid, so its wide blur compounds the first one.
            SmoothOpenLand(t);
            for (int j = 0; j < NZ; j++)
                for (int i = 0; i < NX; i++)
                {
                    float y = Y[j * NX + i];
                    float noise = Mathf.PerlinNoise(i * 0.09f + 11.3f, j * 0.09f + 4.7f) * 0.6f
                                + Mathf.PerlinNoise(i * 0.31f, j * 0.31f + 9f) * 0.25f - 0.43f;
                    // No noise underwater; it ramps in over the first ~1.5 wu
                    // above the waterline, so the shoreline shape stays exact.
                    float shore = Mathf.Clamp01((y - waterTop) / 1.5f);
                    // Heights are measured from waterTop, half a unit below SeaLevel, then scaled.
                    // A corner 3 above waterTop with noise 0.2 and shore 1 becomes (3 + 0.1) * 2.2
                    // = 6.82. A corner exactly at SeaLevel gets shore 0.33 and ends up near 1.1.
                    Y[j * NX + i] = (y - waterTop + noise * 0.5f * shore) * LevelHeight;
                }
        }

        static float Corner(RegionTerrain t, int cw, int x, int y)
        {
            // Out-of-range corners repeat the edge value. cw is the row stride, passed as NX, so
            // Heights is read as a corner grid Width+1 wide.
            x = Mathf.Clamp(x, 0, t.Width); y = Mathf.Clamp(y, 0, t.Height);
            return t.Heights[y * cw + x];
        }

        /// <summary>
        /// Catmull-Rom curve between p1 and p2: f 0 returns p1 and f 1 returns p2, while p0 and p3
        /// shape the slope.
        /// </summary>
        static float Cubic(float p0, float p1, float p2, float p3, float f)
            => p1 + 0.5f * f * (p2 - p0 + f * (2f * p0 - 5f * p1 + 4f * p2 - p3 + f * (3f * (p1 - p2) + p3 - p0)));

        static float Bicubic(RegionTerrain t, int cw, float x, float y)
        {
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            float[] col = new float[4];
            // The four rows y0-1 through y0+2 are each interpolated along x, then the four results
            // are interpolated along y.
            for (int m = -1; m <= 2; m++)
                col[m + 1] = Cubic(Corner(t, cw, x0 - 1, y0 + m), Corner(t, cw, x0, y0 + m),
                                   Corner(t, cw, x0 + 1, y0 + m), Corner(t, cw, x0 + 2, y0 + m), fx);
            return Cubic(col[0], col[1], col[2], col[3], fy);
        }

        /// <summary>Flatten the rough noise of open land: where there is no
        /// wet cell in the surrounding 11x11, blend toward a wide blur.
        /// Coasts and banks keep their exact shape.</summary>
        void SmoothOpenLand(RegionTerrain t)
        {
            float[] smooth = (float[])Y.Clone();
            Blur(smooth, 3, 6);
            var wetness = new float[Y.Length];
            for (int j = 0; j < NZ; j++)
                for (int i = 0; i < NX; i++)
                {
                    float wet = 0f;
                    // For each corner, scans the 11x11 cells around it, with rows flipped as in
                    // the constructor and clamped to the grid. It stops at the first nonzero Water
                    // class, so wet is either 0 or 1.
                    for (int dy = -5; dy <= 5 && wet == 0f; dy++)
                        for (int dx = -5; dx <= 5; dx++)
                        {
                            int x = Mathf.Clamp(i + dx, 0, t.Width - 1);
                            int cy = Mathf.Clamp(t.Height - (j + dy), 0, t.Height - 1);
                            if (t.Water[cy * t.Width + x] != 0) { wet = 1f; break; }
                        }
                    wetness[j * NX + i] = wet;
                }
            Blur(wetness, 2, 3);
            // Land far from water goes fully smooth; coasts and banks
            // (wetness > 0 nearby) keep their exact shape.
            for (int k = 0; k < Y.Length; k++)
                Y[k] = Mathf.Lerp(smooth[k], Y[k], Mathf.Clamp01(wetness[k] * 1.6f));
        }

        /// <summary>
        /// Separable box blur in place: each pass averages 2*radius+1 neighbours along x into tmp,
        /// then along y back into values. Near the edges only in-range taps count (radius 2 at i 0
        /// averages 3 values), and the centre tap keeps n above 0.
        /// </summary>
        void Blur(float[] values, int passes, int radius)
        {
            float[] tmp = new float[values.Length];
            for (int p = 0; p < passes; p++)
            {
                for (int j = 0; j < NZ; j++)
                    for (int i = 0; i < NX; i++)
                    {
                        float s = 0; int n = 0;
                        for (int dx = -radius; dx <= radius; dx++)
                        {
                            int x = i + dx; if (x < 0 || x >= NX) continue;
                            s += values[j * NX + x]; n++;
                        }
                        tmp[j * NX + i] = s / n;
                    }
                for (int j = 0; j < NZ; j++)
                    for (int i = 0; i < NX; i++)
                    {
                        float s = 0; int n = 0;
                        for (int dy = -radius; dy <= radius; dy++)
                        {
                            int y = j + dy; if (y < 0 || y >= NZ) continue;
                            s += tmp[y * NX + i]; n++;
                        }
                        values[j * NX + i] = s / n;
                    }
            }
        }

        public float HeightAt(float x, float z)
        {
            // Clamping to NX - 1.001 keeps x0 + 1 inside the grid at the far edge; points outside
            // the region read the edge heights.
            float gx = Mathf.Clamp(x * Samples, 0, NX - 1.001f);
            float gy = Mathf.Clamp(z * Samples, 0, NZ - 1.001f);
            int x0 = (int)gx, y0 = (int)gy;
            float fx = gx - x0, fy = gy - y0;
            float a = Y[y0 * NX + x0], b = Y[y0 * NX + x0 + 1];
            float c = Y[(y0 + 1) * NX + x0], d = Y[(y0 + 1) * NX + x0 + 1];
            return Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fy);
        }

        public Vector3 NormalAt(float x, float z)
        {
            const float h = 1f / Samples;   // one field sample step, wu
            float dx = HeightAt(x + h, z) - HeightAt(x - h, z);
            float dz = HeightAt(x, z + h) - HeightAt(x, z - h);
            // Central differences over 2h with a y component of 4h: with h 1, a rise of 4 across
            // the span tilts the normal 45 degrees.
            return new Vector3(-dx, 2f * h * 2f, -dz).normalized;
        }
        public byte WaterClassAt(float x, float z)
        {
            // Cells are whole-unit squares indexed with z flipped, so a world z just below Height
            // reads row 0; the casts truncate and the clamps keep the edges in range.
            int cx = Mathf.Clamp((int)x, 0, Terrain.Width - 1);
            int cy = Mathf.Clamp((int)(Terrain.Height - z), 0, Terrain.Height - 1);
            return Terrain.Water[cy * Terrain.Width + cx];
        }

        /// <summary>Tree coverage from the generated clutter, bilinearly
        /// interpolated and jittered with noise so the grass-to-woodland
        /// transition does not follow the cell grid.</summary>
        public float TreeCoverAt(float x, float z)
        {
            // Cell centres sit at half units, so the 0.5 shift makes the bilinear weight reach 1
            // at a centre; rows use the same z flip as WaterClassAt.
            float fx = x - 0.5f, fy = Terrain.Height - z - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float dx = fx - x0, dy = fy - y0;
            float a = Tree(x0, y0), b = Tree(x0 + 1, y0);
            float c = Tree(x0, y0 + 1), d = Tree(x0 + 1, y0 + 1);
            float v = Mathf.Lerp(Mathf.Lerp(a, b, dx), Mathf.Lerp(c, d, dx), dy);
            // Fine noise keeps the woodland edge close to the actual tree mass.
            float jitter = Mathf.PerlinNoise(x * 0.45f + 40f, z * 0.45f + 17f) * 0.6f
                         + Mathf.PerlinNoise(x * 1.3f, z * 1.3f + 5f) * 0.4f;
            // Cover is stretched by 1.25 and shifted by up to about 0.275 either way by noise
            // centred on 0.5. For example, v 0.6 with jitter 0.5 gives 0.75, and v 0.8 already
            // reaches 1.
            return Mathf.Clamp01(v * 1.25f + (jitter - 0.5f) * 0.55f);
        }

        float Tree(int tx, int ty)
        {
            // Cells outside the region count as treeless, so cover fades toward the region edge.
            if (tx < 0 || ty < 0 || tx >= Terrain.Width || ty >= Terrain.Height) return 0f;
            return Terrain.Trees[ty * Terrain.Width + tx] ? 1f : 0f;
        }
    }
}
