/*
 * Runs the Bootstrap scene through SceneTest's frame loop and checks the region view. The tests
 * cover the island built for the default seed 20261011, the sea plane, the seed read from the
 * player's command line, reseeding with R, hovering and clicking plots, Escape, and the orbit
 * camera's turn, zoom and pan limits. Most tests run one frame before checking what start-up
 * built. Camera placement is checked with AssertView, which takes the point the camera looks at
 * from a given distance along its forward.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

namespace CitySim.Tests
{
    public class RegionViewTests : SceneTest
    {
        /// <summary>
        /// x 384 is the middle of the 768-wide region.
        /// </summary>
        static readonly Vector3 Overview = new Vector3(384f, 0f, 236f);
        const string Selected = "Plot 5: free. Founding and the city view come in a later step.";

        [Fact]
        public void StartBuildsTheIslandOfTheDefaultSeed()
        {
            Engine.Frame();
            Assert.Contains("CitySim region view   seed 20261011", Engine.Texts);
            Assert.Contains(Engine.Texts, t => t.StartsWith("Island 20261011 ready ("));
            var island = GameObject.Find("Island");
            Assert.Equal(24, island.transform.childCount);
            var control = (Texture2D)island.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>()
                .sharedMaterial.GetTexture("_Control");
            // The control texture matches the 768 by 512 cells of the region.
            Assert.Equal((768, 512), (control.width, control.height));
            Assert.NotNull(GameObject.Find("Sea").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_DepthMap"));
            Assert.NotNull(GameObject.Find("Plots").GetComponent<PlotOverlay>());
            // The overview looks down at 52 degrees from 0.86 of the region width, 768 × 0.86 =
            // 660.48 units.
            AssertView(Overview, 52f, 768f * 0.86f);
        }

        [Fact]
        public void SeaLiesFlatAtWaterLevelAroundTheRegion()
        {
            Engine.Frame();
            var sea = GameObject.Find("Sea").transform;
            // The quad's corners, at ±0.5 of its x and y scale and rotated into the world, must
            // lie at height 0 and span 1536 units on both x and z around (384, 256). With corner
            // −0.5 that puts x at −384 and z at −512, so the sea reaches a further 768 units past
            // the region's centre on each side. Local y landing on world z means the quad is
            // turned to lie flat.
            foreach (var corner in new[] { -0.5f, 0.5f })
            {
                var p = sea.position + sea.rotation * new Vector3(corner * sea.localScale.x, corner * sea.localScale.y, 0f);
                Assert.Equal(0f, p.y, 3);
                Assert.Equal(384f + corner * 1536f, p.x, 2);
                Assert.Equal(256f + corner * 1536f, p.z, 2);
            }
        }

        [Fact]
        public void PlayerTakesTheSeedFromTheCommandLineAndIgnoresATrailingSeed()
        {
            // Starts the built player as a separate dotnet process with its input and output
            // redirected. The final "-seed" has no value after it and must not replace the 7.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "CitySim.Player.dll"), "-seed", "7", "-seed" })
                start.ArgumentList.Add(arg);
            using var player = Process.Start(start);
            // The player is scripted to run one frame, then its input is closed. It must then exit
            // with code 0, or ReadToEnd and WaitForExit would not return.
            player.StandardInput.WriteLine("frames 1");
            player.StandardInput.Close();
            string screen = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            Assert.Equal(0, player.ExitCode);
            // The "\n" makes the title end its line straight after the seed.
            Assert.Contains("CitySim region view   seed 7\n", screen);
            Assert.Contains("Island 7 ready (", screen);
        }

        [Fact]
        public void RReplacesTheIslandWithThatOfANewSeed()
        {
            Engine.Frame();
            var (oldWorld, oldIsland) = (GameObject.Find("World"), GameObject.Find("Island"));
            Key(KeyCode.R);
            // Both old objects must be gone once the frame that handled R is over.
            Assert.True(oldWorld == null && oldIsland == null);
            Assert.NotEqual(20261011UL, Boot.Seed);
            Assert.Contains($"CitySim region view   seed {Boot.Seed}", Engine.Texts);
            Assert.Contains(Engine.Texts, t => t.StartsWith($"Island {Boot.Seed} ready ("));
        }

        [Fact]
        public void HoverShowsThePlotUnderThePointerAndNoneOffTheGrid()
        {
            Engine.Frame();
            // Plot 5 lies under the pointer at (640, 360) in the overview. From 200 pixels higher,
            // any of plots 1 to 3 is accepted, and at y 719 the pointer is off the grid, so no
            // plot label shows.
            Pointer(640, 360);
            Assert.Contains("Plot 5  (free)", Engine.Texts);
            Pointer(640, 560);
            Assert.Contains(Engine.Texts, t => t is "Plot 1  (free)" or "Plot 2  (free)" or "Plot 3  (free)");
            Pointer(640, 719);
            Assert.DoesNotContain(Engine.Texts, t => t.EndsWith("(free)"));
        }

        [Fact]
        public void ClickSelectsTheHoveredPlotAndFliesToIt()
        {
            Engine.Frame();
            Pointer(640, 360);
            // Click takes two frames, pressing and then releasing, and the selection text replaces
            // the hover label.
            Click();
            Assert.Contains(Selected, Engine.Texts);
            Assert.DoesNotContain("Plot 5  (free)", Engine.Texts);
            // After 90 frames the flight must be over. Its centre (384, 128) is the middle of the
            // 256-unit plot in the middle column and the row from z 0 to 256.
            Frames(90);
            var centre = new Vector3(384f, 0f, 128f);
            // The terrain height is clamped at 0, so over water the target stays at sea level.
            centre.y = Mathf.Max(0f, GameObject.Find("Plots").GetComponent<PlotOverlay>().Field.HeightAt(384f, 128f));
            // The plot view is pitched at 62 degrees, from 0.95 of the plot size, 256 × 0.95 =
            // 243.2 units.
            AssertView(centre, 62f, 256f * 0.95f);
        }

        [Fact]
        public void ClickWithLeftControlHeldSelectsNothing()
        {
            Engine.Frame();
            Pointer(640, 360);
            // LeftControl stays held for the rest of the test, and the click must neither select a
            // plot nor start a flight.
            Engine.SetKey(KeyCode.LeftControl, true);
            Click();
            Assert.DoesNotContain(Selected, Engine.Texts);
            Assert.Contains("Plot 5  (free)", Engine.Texts);
            Assert.False(Orbit.Flying);
        }

        [Fact]
        public void EscapeFliesBackToTheOverviewOnlyWhenAPlotIsSelected()
        {
            Engine.Frame();
            // With no plot selected, Escape must leave this snapped view, at pitch 40 and distance
            // 300 around (100, 0, 100), where it is.
            Orbit.SnapTo(new Vector3(100f, 0f, 100f), 10f, 40f, 300f);
            Key(KeyCode.Escape);
            Frames(90);
            AssertView(new Vector3(100f, 0f, 100f), 40f, 300f);

            Pointer(640, 360);
            Click();
            Frames(90);
            // Once a plot is selected, Escape flies back to the overview.
            Key(KeyCode.Escape);
            Frames(90);
            AssertView(Overview, 52f, 768f * 0.86f);
        }

        [Fact]
        public void RightDragTurnsAndTheWheelZoomsWithinTheirLimits()
        {
            Engine.Frame();
            // A one-frame right drag gives yaw 30 and pitch 25. A Mouse Y of −100 from there
            // raises the pitch to 88, where the test expects it to stop.
            Drag(1, 10f, 100f);
            Assert.Equal((30f, 25f), (Orbit.Yaw, Orbit.Pitch));
            Drag(1, 0f, -100f);
            Assert.Equal(88f, Orbit.Pitch);
            // A wheel of ±5 in a single frame must end exactly on MinDistance or MaxDistance, so
            // the distance is clamped at both ends.
            Engine.SetAxis("Mouse ScrollWheel", 5f);
            Engine.Frame();
            Assert.Equal(Orbit.MinDistance, Orbit.Distance);
            Engine.SetAxis("Mouse ScrollWheel", -5f);
            Engine.Frame();
            Assert.Equal(Orbit.MaxDistance, Orbit.Distance);
            Frames(120);
            // After 120 frames, turning and zooming must not have moved the target from the
            // overview point.
            AssertView(Overview, 88f, Orbit.MaxDistance);
        }

        [Fact]
        public void KeysAndMiddleDragPanAndTurnWithTheTargetKeptOverTheRegion()
        {
            Engine.Frame();
            // W and D held together for 10 frames must move the target toward larger z and larger
            // x.
            Engine.SetKey(KeyCode.W, true);
            Engine.SetKey(KeyCode.D, true);
            Frames(10);
            Assert.True(Orbit.Target.z > Overview.z && Orbit.Target.x > Overview.x);
            Engine.SetKey(KeyCode.W, false);
            Engine.SetKey(KeyCode.D, false);
            Engine.SetKey(KeyCode.Q, true);
            Frames(30);
            // 30 frames of Q turn the yaw to −30 degrees.
            Assert.Equal(-30f, Orbit.Yaw, 2);
            Engine.SetKey(KeyCode.Q, false);
            float x = Orbit.Target.x;
            Drag(2, 50f, 0f);
            // A middle drag of 50 on Mouse X moves the target toward smaller x.
            Assert.True(Orbit.Target.x < x);
            Engine.SetKey(KeyCode.S, true);
            Frames(300);
            // Holding S after the turn drives the target to (768, 0), the region's largest x and
            // smallest z, where it stays clamped.
            Assert.Equal((768f, 0f), (Orbit.Target.x, Orbit.Target.z));
        }

        [Fact]
        public void HarnessCallsBuildAndPlaceTheView()
        {
            Boot.Seed = 42;
            // Init is called directly here, without a frame.
            Boot.Init();
            Assert.Equal(24, GameObject.Find("Island").transform.childCount);
            var target = new Vector3(200f, 5f, 300f);
            // AssertView reads 30 as the pitch and 150 as the distance, so the first argument acts
            // as the yaw. A yaw of 90 turns the horizontal part of forward fully onto +x, so
            // forward.x is cos 30°, about 0.866, which the last assert divides out to give 1.
            Boot.SetView(90f, 30f, 150f, target);
            AssertView(target, 30f, 150f);
            Assert.Equal(1f, (Boot.RegionCamera.transform.rotation * Vector3.forward).x / MathF.Cos(30f * Mathf.Deg2Rad), 3);
        }
    }
}
