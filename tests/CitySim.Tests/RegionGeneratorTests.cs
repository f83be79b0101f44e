/*
 * Checks the region generator against the shipped terrain table. The tests cover the frame sizes
 * the table gives, that a seed always yields the same terrain, how sea, lakes and trees are laid
 * out, and failure when the land-share bounds cannot be met. Each test builds its options through
 * Table from terrain.json.txt under Resources next to the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CitySim.Simulation.Core;
using CitySim.Simulation.Region;
using Xunit;

namespace CitySim.Tests
{
    public class RegionGeneratorTests
    {
        /// <summary>
        /// Each call parses the file again and returns a fresh options object, so a test that
        /// changes MinLandShare leaves the other tests untouched.
        /// </summary>
        static RegionTerrainOptions Table() => RegionTerrainOptions.FromTable(DataTable.Parse(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "data", "region", "terrain.json.txt"))));

        [Fact]
        public void TerrainTableGivesTheRegionBootstrapFrames()
        {
            var options = Table();
            // Three columns and two rows of 256-unit plots make a 768 by 512 region, the sizes
            // checked again below.
            Assert.Equal((3, 2, 256), (options.Cols, options.Rows, options.PlotSize));
            // A table that lacks the other keys throws KeyNotFoundException instead of falling
            // back to defaults.
            Assert.Throws<KeyNotFoundException>(() => RegionTerrainOptions.FromTable(DataTable.Parse("{\"cols\": 3}")));
        }

        [Fact]
        public void SameSeedGivesTheSameTerrainAndAnotherSeedAnother()
        {
            var options = Table();
            var a = RegionGenerator.Generate(options, 42).Terrain;
            var b = RegionGenerator.Generate(options, 42).Terrain;
            var c = RegionGenerator.Generate(options, 43).Terrain;
            Assert.Equal(a.Heights, b.Heights);
            Assert.Equal(a.Water, b.Water);
            Assert.Equal(a.Trees, b.Trees);
            // Only the heights are compared for the other seed.
            Assert.NotEqual(a.Heights, c.Heights);
        }

        [Fact]
        public void SeaIsJoinedToTheEdgeLakesAreNotAndTreesStandOnLand()
        {
            var options = Table();
            var result = RegionGenerator.Generate(options, 20261011);
            var t = result.Terrain;
            Assert.True(result.Success);
            // The heights take 769 by 513 values, one more per axis than the 768 by 512 cells that
            // water and trees share.
            Assert.Equal((769 * 513, 768 * 512), (t.Heights.Length, t.Water.Length));

            // Flood the wet cells from the edge, independently of the generator.
            var joined = new bool[t.Water.Length];
            var open = new Stack<int>();
            // Every border cell must be sea, and each one seeds the flood.
            for (int i = 0; i < t.Water.Length; i++)
            {
                int x = i % t.Width, y = i / t.Width;
                bool edge = x == 0 || y == 0 || x == t.Width - 1 || y == t.Height - 1;
                if (edge) Assert.Equal(RegionTerrain.Sea, t.Water[i]);
                if (edge) open.Push(i);
            }
            // Depth-first flood over the four neighbours through any cell that is not land. The x
            // checks stop steps from wrapping into the next row, and the index checks stop steps
            // past the first and last rows.
            while (open.Count > 0)
            {
                int i = open.Pop(), x = i % t.Width;
                if (joined[i] || t.Water[i] == RegionTerrain.Land) continue;
                joined[i] = true;
                if (x > 0) open.Push(i - 1);
                if (x < t.Width - 1) open.Push(i + 1);
                if (i >= t.Width) open.Push(i - t.Width);
                if (i + t.Width < t.Water.Length) open.Push(i + t.Width);
            }
            for (int i = 0; i < t.Water.Length; i++)
            {
                // A wet cell must be sea exactly when the flood reached it. So a lake is water
                // that land cuts off from the border, and no sea is enclosed.
                if (t.Water[i] != RegionTerrain.Land) Assert.Equal(joined[i], t.Water[i] == RegionTerrain.Sea);
                if (t.Trees[i]) Assert.Equal(RegionTerrain.Land, t.Water[i]);
            }
            Assert.Contains(RegionTerrain.Lake, t.Water);
            Assert.Contains(true, t.Trees);
            // The share of land cells must fall inside the table's bounds, which the next test
            // breaks on purpose.
            float land = t.Water.Count(w => w == RegionTerrain.Land) / (float)t.Water.Length;
            Assert.InRange(land, options.MinLandShare, options.MaxLandShare);
        }

        [Fact]
        public void BoundsThatNoIslandMeetsFail()
        {
            var options = Table();
            options.MinLandShare = 0.9f;
            // An island that cannot meet the bounds is reported through Success rather than by an
            // exception.
            Assert.False(RegionGenerator.Generate(options, 20261011).Success);
        }
    }
}
