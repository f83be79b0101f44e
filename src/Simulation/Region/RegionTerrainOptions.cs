using CitySim.Simulation.Core;

namespace CitySim.Simulation.Region
{
    /// <summary>
    /// The region's plot grid and the terrain generator's settings, from the terrain table. The region
    /// is Cols x PlotSize cells wide and Rows x PlotSize deep.
    /// </summary>
    public sealed class RegionTerrainOptions
    {
        public int Cols, Rows, PlotSize;
        /// <summary>Cells whose four corners average below this level are wet.</summary>
        public int SeaLevel;
        /// <summary>The level of the highest possible corner.</summary>
        public int MaxHeight;
        public int Attempts;
        /// <summary>A usable island's land cells, as a share of all cells.</summary>
        public float MinLandShare, MaxLandShare;
        /// <summary>Noise frequency per cell, and the number of octaves summed.</summary>
        public float NoiseScale;
        public int Octaves;
        /// <summary>Where the falloff toward the edges begins, as a share of the way from the centre.</summary>
        public float FalloffStart;
        public float TreeDensity, TreeScale;

        public int Width => Cols * PlotSize;
        public int Height => Rows * PlotSize;

        public static RegionTerrainOptions FromTable(DataTable table) => new RegionTerrainOptions
        {
            Cols = table.GetInt("cols"),
            Rows = table.GetInt("rows"),
            PlotSize = table.GetInt("plotSize"),
            SeaLevel = table.GetInt("seaLevel"),
            MaxHeight = table.GetInt("maxHeight"),
            Attempts = table.GetInt("attempts"),
            MinLandShare = table.GetFloat("minLandShare"),
            MaxLandShare = table.GetFloat("maxLandShare"),
            NoiseScale = table.GetFloat("noiseScale"),
            Octaves = table.GetInt("octaves"),
            FalloffStart = table.GetFloat("falloffStart"),
            TreeDensity = table.GetFloat("treeDensity"),
            TreeScale = table.GetFloat("treeScale")
        };
    }
}
