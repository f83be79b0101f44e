namespace CitySim.Simulation.Region
{
    /// <summary>
    /// A generated region: Width x Height cells, row 0 at the far edge. Heights holds the
    /// (Width+1) x (Height+1) corner heights in whole levels, row by row; Water and Trees hold one
    /// value per cell.
    /// </summary>
    public sealed class RegionTerrain
    {
        public const byte Land = 0, Sea = 1, Lake = 2;

        public int Width, Height, SeaLevel;
        public int[] Heights;
        /// <summary>Land, Sea (wet and joined to the region's edge) or Lake (wet and enclosed).</summary>
        public byte[] Water;
        /// <summary>True where a tree stands; on land only.</summary>
        public bool[] Trees;
        /// <summary>The zero-based number of the try that made it.</summary>
        public int Attempt;
    }
}
