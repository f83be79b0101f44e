/*
 * Turns a generated height field into renderable terrain and into textures for the terrain and
 * water shaders. Build copies the terrain material, feeds it a tree-cover control map and texture
 * arrays, then cuts the height grid into chunks of at most 128 by 128 cells, each its own mesh
 * sharing that one material. BakeControlMap and BakeDepthMap sample the field at each cell centre
 * into one texel per cell. PaintGround instead paints three texels per cell, colouring each
 * through Ground from height, water class, slope, tree cover and Perlin noise, using the palette
 * colours.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace CitySim
{
    /// <summary>
    /// Builds the island mesh from an already-generated height field: vertices snapped to the
    /// heightfield grid, split into chunks, shaded by a terrain material fed with a tree-cover
    /// control map and texture arrays. Also bakes the water depth map and can paint a flat
    /// ground image from the palette below.
    /// </summary>
    public static class IslandBuilder
    {
        /// <summary>
        /// At 128 quads a chunk has 129 × 129 = 16641 vertices, which fits the 16-bit index format
        /// used in BuildChunk. Values above 255 would exceed that format.
        /// </summary>
        private const int ChunkQuads = 128; // chunk size for frustum culling.

        /// <summary>Several draw calls so Unity frustum-culls per area instead of always
        /// rendering topography you are not looking at.</summary>
        public static GameObject Build(RegionHeightField hf, Material terrainMaterial)
        {
            var holder = new GameObject("Island");
            // Textured terrain: control map plus albedo and normal texture arrays.
            var terrainMat = new Material(terrainMaterial) { name = "Terrain (runtime)" };
            // The material is a copy, so these per-island textures and values leave the caller's
            // material unchanged.
            terrainMat.SetTexture("_Control", BakeControlMap(hf));
            terrainMat.SetTexture("_AlbedoArr", Resources.Load<Texture2DArray>("Terrain/TerrainAlbedo"));
            terrainMat.SetTexture("_NormalArr", Resources.Load<Texture2DArray>("Terrain/TerrainNormal"));
            terrainMat.SetFloat("_LevelHeight", RegionHeightField.LevelHeight);
            terrainMat.SetVector("_RegionSize", new Vector4(hf.RegionWidth, hf.RegionDepth, 0, 0));
            // There is one cell fewer than grid points in each direction. With NX = 300 there are
            // 299 cells, giving chunks at 0, 128 and 256 that are 128, 128 and 43 cells wide; the
            // Min calls size the last one.
            int cellsX = hf.NX - 1, cellsZ = hf.NZ - 1;
            for (int cz = 0; cz < cellsZ; cz += ChunkQuads)
            {
                for (int cx = 0; cx < cellsX; cx += ChunkQuads)
                {
                    int qx = Mathf.Min(ChunkQuads, cellsX - cx);
                    int qz = Mathf.Min(ChunkQuads, cellsZ - cz);
                    var chunk = new GameObject($"Chunk {cx},{cz}");
                    chunk.transform.SetParent(holder.transform, false);
                    chunk.AddComponent<MeshFilter>().sharedMesh = BuildChunk(hf, cx, cz, qx, qz);
                    var mr = chunk.AddComponent<MeshRenderer>();
                    mr.sharedMaterial = terrainMat;
                    mr.shadowCastingMode = ShadowCastingMode.On;
                    mr.receiveShadows = true;
                }
            }
            return holder;
        }

        /// <summary>
        /// Builds one chunk's mesh from the (qx + 1) × (qz + 1) grid points starting at grid point
        /// (ox, oz). Neighbouring chunks share their edge row of points, so positions and normals
        /// match along the seams.
        /// </summary>
        private static Mesh BuildChunk(RegionHeightField hf, int ox, int oz, int qx, int qz)
        {
            int vw = qx + 1, vd = qz + 1;
            var verts = new Vector3[vw * vd];
            var normals = new Vector3[vw * vd];
            var uvs = new Vector2[vw * vd];
            float cell = 1f;
            for (int j = 0; j < vd; j++)
            {
                for (int i = 0; i < vw; i++)
                {
                    int gx = ox + i, gz = oz + j;
                    // One grid step is one world unit, so grid point (gx, gz) sits at world (gx,
                    // gz) and takes its height from the row-major Y array.
                    float wx = gx * cell, wz = gz * cell;
                    verts[j * vw + i] = new Vector3(wx, hf.Y[gz * hf.NX + gx], wz);
                    normals[j * vw + i] = hf.NormalAt(wx, wz);
                    // UVs run from 0 to 1 over the whole region, not the chunk, so every chunk
                    // samples the region-wide control map at the right place.
                    uvs[j * vw + i] = new Vector2(wx / hf.RegionWidth, wz / hf.RegionDepth);
                }
            }
            var tris = new int[qx * qz * 6];
            int t = 0;
            for (int j = 0; j < qz; j++)
            {
                for (int i = 0; i < qx; i++)
                {
                    int a = j * vw + i, b = a + 1, c = a + vw, d = c + 1;
                    // Each cell becomes two triangles. Listing a, c, b winds clockwise when seen
                    // from above, which Unity treats as the front face, so the surface faces up.
                    tris[t++] = a; tris[t++] = c; tris[t++] = b;
                    tris[t++] = b; tris[t++] = c; tris[t++] = d;
                }
            }
            var mesh = new Mesh { name = "IslandChunk", indexFormat = IndexFormat.UInt16 };
            mesh.vertices = verts; mesh.normals = normals; mesh.uv = uvs; mesh.triangles = tris;
            // Tight per-chunk bounds are what let the camera cull chunks that are out of view.
            mesh.RecalculateBounds();
            return mesh;
        }

        // Palette.
        static readonly Color Sand = new Color(0.80f, 0.72f, 0.52f);
        static readonly Color WetSand = new Color(0.56f, 0.49f, 0.34f);
        static readonly Color SeabedShallow = new Color(0.72f, 0.66f, 0.48f);
        static readonly Color SeabedDeep = new Color(0.10f, 0.17f, 0.24f);
        static readonly Color LakeBed = new Color(0.30f, 0.34f, 0.24f);
        static readonly Color GrassLush = new Color(0.27f, 0.45f, 0.16f);
        static readonly Color GrassMid = new Color(0.40f, 0.50f, 0.20f);
        static readonly Color GrassDry = new Color(0.58f, 0.52f, 0.30f);
        static readonly Color Rock = new Color(0.47f, 0.43f, 0.38f);
        static readonly Color RockHigh = new Color(0.62f, 0.59f, 0.55f);
        static readonly Color Forest = new Color(0.09f, 0.26f, 0.09f);

        // Painted ground: base colour, low-frequency dithering and slightly darker green dots.
        // Resolution: TexPerTile texels per terrain cell.
        private const int TexPerTile = 3;

        /// <summary>Control map: R = tree coverage per terrain cell.</summary>
        public static Texture2D BakeControlMap(RegionHeightField hf)
        {
            int w = hf.Terrain.Width, h = hf.Terrain.Height;
            var px = new Color32[w * h];
            for (int z = 0; z < h; z++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Tree cover is read at the cell centre, clamped to 0..1 and scaled to a byte
                    // in the red channel; the other colour channels stay zero.
                    byte tc = (byte)Mathf.RoundToInt(Mathf.Clamp01(hf.TreeCoverAt(x + 0.5f, z + 0.5f)) * 255f);
                    px[z * w + x] = new Color32(tc, 0, 0, 255);
                }
            }
            // With no mipmaps and linear colour space, the shader reads the stored coverage values
            // unchanged.
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false, true)
            {
                name = "TerrainControl",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            tex.SetPixels32(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>Water depth for the water shader: grayscale, 0 at or above water level
        /// .. 1 at maxDepth or deeper, one texel per terrain cell.</summary>
        public static Texture2D BakeDepthMap(RegionHeightField hf, float maxDepth)
        {
            int w = hf.Terrain.Width, h = hf.Terrain.Height;
            var px = new Color32[w * h];
            for (int z = 0; z < h; z++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Depth is the negated height as a fraction of maxDepth. With maxDepth 3.2, a
                    // height of -1.6 gives 0.5 and a byte of 128, while land heights clamp to 0.
                    float d = Mathf.Clamp01(-hf.HeightAt(x + 0.5f, z + 0.5f) / maxDepth);
                    byte v = (byte)Mathf.RoundToInt(d * 255f);
                    px[z * w + x] = new Color32(v, v, v, 255);
                }
            }
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false, true)
            {
                name = "WaterDepth",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            tex.SetPixels32(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>Paints the flat ground image at TexPerTile texels per terrain cell.</summary>
        private static Texture2D PaintGround(RegionHeightField hf)
        {
            int texW = hf.Terrain.Width * TexPerTile;
            int texH = hf.Terrain.Height * TexPerTile;
            var px = new Color32[texW * texH];
            for (int texY = 0; texY < texH; texY++)
            {
                for (int texX = 0; texX < texW; texX++)
                {
                    // The texel centre maps back to world space: with three texels per cell, texX
                    // = 4 gives wx = 1.5, the centre of cell 1.
                    float wx = (texX + 0.5f) / TexPerTile;
                    float wz = (texY + 0.5f) / TexPerTile;
                    px[texY * texW + texX] = Ground(hf, wx, wz, texX, texY);
                }
            }
            // Unlike the data maps, this is a colour image. It gets a mip chain, sRGB sampling and
            // trilinear anisotropic filtering, and Apply(true) builds the mip levels.
            var tex = new Texture2D(texW, texH, TextureFormat.RGBA32, true, false)
            {
                name = "IslandGround",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Trilinear,
                anisoLevel = 8
            };
            tex.SetPixels32(px);
            tex.Apply(true, false);
            return tex;
        }

        static float Noise(float x, float z, float scale, float off)
        {
            // The offset shifts x and z by different amounts (off and 0.7 × off). Each caller
            // passes its own scale and offset, so the noise layers differ.
            return Mathf.PerlinNoise(x * scale + off, z * scale + off * 0.7f);
        }

        static Color Ground(RegionHeightField hf, float wx, float wz, int px, int py)
        {
            // Read interpolated heights and the water class.
            float h = hf.HeightAt(wx, wz);
            byte waterClass = hf.WaterClassAt(wx, wz);
            float broad = Noise(wx, wz, 0.045f, 3.1f);   // patch colour variation
            float fine = Noise(wx, wz, 0.190f, 8.2f);    // dithering
            float dot = Noise(wx, wz, 0.900f, 1.7f);     // the little dark green dots
            // A per-texel brightness factor between 0.93 and 1.07, taken from texel coordinates,
            // so neighbouring texels within one cell vary slightly.
            float cellVar = 0.93f + 0.14f * Mathf.PerlinNoise(px * 0.8f, py * 0.8f);

            if (h < 0f)
            {
                // Water class 2 takes the lake-bed colours; every other class below height 0 uses
                // the seabed blend.
                bool lakeBed = waterClass == 2;
                float d = Mathf.Clamp01(-h / 3.2f);
                Color c = lakeBed
                    ? Color.Lerp(SeabedShallow * 0.8f, LakeBed, d)
                    : Color.Lerp(SeabedShallow, SeabedDeep, Mathf.Sqrt(d));
                return c * (0.9f + 0.2f * fine) * cellVar;
            }

            Vector3 n = hf.NormalAt(wx, wz);
            float slope = 1f - n.y; // 0 flat .. 1 vertical

            // A thin beach band runs from wet sand at 0 to dry sand at 0.12, so h = 0.06 gives an
            // even mix.
            if (h < 0.12f) return Color.Lerp(WetSand, Sand, h / 0.12f) * cellVar;

            // Ground colour, slope-aware.
            float toSand = Mathf.Clamp01((0.75f - h) / 0.6f);
            Color grass = Color.Lerp(Color.Lerp(GrassLush, GrassMid, Mathf.Clamp01(broad * 1.4f + h * 0.05f)),
                                     GrassDry, Mathf.Clamp01((h - 4f) / 9f) * (0.4f + fine * 0.6f));
            grass *= 0.88f + 0.24f * fine;

            // Tree cover blends toward forest, fading out on steep slopes.
            float treeCover = Mathf.Clamp01((hf.TreeCoverAt(wx, wz) - 0.25f) * 2.2f);
            float forest = treeCover * (0.7f + 0.3f * dot) *
                           (1f - Mathf.Clamp01((slope - 0.12f) * 6f));
            Color ground = Color.Lerp(grass, Forest * (0.8f + 0.5f * dot), forest);

            // Rock is slope driven with altitude opening it up higher.
            float rockiness = Mathf.Clamp01((slope - 0.10f) * 5.5f)
                              + Mathf.Clamp01((h - 14f) / 6f) * 0.7f;
            Color rock = Color.Lerp(Rock, RockHigh, Mathf.Clamp01((h - 8f) / 14f)) * (0.85f + 0.3f * dot);
            ground = Color.Lerp(ground, rock, Mathf.Clamp01(rockiness));

            // Forest cuts the sand blend by at most half, so wooded shores stay greener.
            ground = Color.Lerp(ground, Sand, toSand * (1f - forest * 0.5f));
            return ground * cellVar;
        }
    }
}
