/*
 * Draws a Cols by Rows grid of square plots over the region's terrain with LineRenderers and turns
 * the mouse into hover and click events on those plots. Build creates the border lines and a
 * hidden hover outline as children of this object. Each frame, Update casts the mouse ray with
 * Raycast, converts the ground hit into a plot index, and redraws or hides the outline through
 * ShowHover. When the left button is released without Left Ctrl held, Update passes that index to
 * PlotClicked if a handler is set. Every vertex is placed through Drape, which reads Field, so
 * Field must be set before Build, and Build must run before the first Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace CitySim
{
    /// <summary>
    /// Cadastral plot grid drawn over one region. Mouse-move highlights the
    /// hovered plot and a plain click selects it; a click with Left Ctrl held
    /// does not select. Lines ride the terrain with a small lift.
    /// </summary>
    public sealed class PlotOverlay : MonoBehaviour
    {
        /// <summary>
        /// Height source for draping and ray marching; its RegionWidth and RegionDepth also bound
        /// the raycast.
        /// </summary>
        public RegionHeightField Field;
        public Material LineMaterial;
        public int Cols = 3, Rows = 2;
        public int PlotSize = 256;
        /// <summary>
        /// Receives the 0-based plot index, counted row by row from the high-z edge, the same
        /// numbering PlotCentre decodes.
        /// </summary>
        public Action<int> PlotClicked;
        LineRenderer _hover;
        /// <summary>
        /// Plot under the mouse this frame, or -1; reset and recomputed on every Update.
        /// </summary>
        public int Hovered = -1;

        /// <summary>Builds the static cadastre once; the hover outline is a
        /// child that is rebuilt while the mouse moves.</summary>
        public void Build()
        {
            // Cadastral lines are sampled finely (every 2 wu) so they follow
            // the terrain slope instead of floating above the ground.
            for (int c = 0; c <= Cols; c++)
                MakeLine($"Border V{c}", c * PlotSize, 0, c * PlotSize, Rows * PlotSize, 1.1f,
                         new Color(1f, 1f, 1f, 0.35f));
            for (int r = 0; r <= Rows; r++)
                MakeLine($"Border H{r}", 0, r * PlotSize, Cols * PlotSize, r * PlotSize, 1.1f,
                         new Color(1f, 1f, 1f, 0.35f));
            _hover = MakeLoop("Hover", new Color(1f, 0.92f, 0.45f, 0.95f), 2f);
            _hover.gameObject.SetActive(false);
        }

        LineRenderer MakeLine(string name, float x0, float z0, float x1, float z1, float width, Color c)
        {
            var lr = NewLine(name, width, c);
            // One vertex per 2 wu along the longer axis: a vertical border 512 wu long (Rows 2,
            // PlotSize 256) gets 256 steps and 257 draped points.
            int steps = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(x1 - x0), Mathf.Abs(z1 - z0)) / 2f);
            lr.positionCount = steps + 1;
            for (int i = 0; i <= steps; i++)
                lr.SetPosition(i, Drape(Mathf.Lerp(x0, x1, i / (float)steps),
                                        Mathf.Lerp(z0, z1, i / (float)steps)));
            return lr;
        }

        LineRenderer MakeLoop(string name, Color c, float width)
        {
            var lr = NewLine(name, width, c);
            // The outline is closed by its points instead, because ShowHover's last side ends back
            // on the first corner.
            lr.loop = false;
            return lr;
        }

        LineRenderer NewLine(string name, float width, Color c)
        {
            var go = new GameObject(name);
            // Lines become children without moving them, but their positions are given in world
            // space, and all of them share LineMaterial rather than getting copies.
            go.transform.SetParent(transform, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = LineMaterial;
            lr.startWidth = width;
            lr.endWidth = width;
            lr.startColor = c;
            lr.endColor = c;
            lr.useWorldSpace = true;
            lr.alignment = LineAlignment.View;
            lr.shadowCastingMode = ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        Vector3 Drape(float x, float z)
        {
            float y = Field.HeightAt(x, z);
            // Ground below 0.05 is raised to 0.05, then every point is lifted 0.35, so lines stay
            // visible over water-level or flat ground.
            return new Vector3(x, Mathf.Max(y, 0.05f) + 0.35f, z);
        }

        public Vector3 PlotCentre(int index)
        {
            // Row 0 is the high-z edge: with Cols 3, Rows 2 and PlotSize 256, index 4 gives c 1, r
            // 1 and a centre of (384, 0, 128). The y value is left at 0.
            int c = index % Cols, r = index / Cols;
            return new Vector3((c + 0.5f) * PlotSize, 0f, (Rows - r - 0.5f) * PlotSize);
        }

        public string PlotName(int index) => $"Plot {index + 1}";

        void Update()
        {
            if (Camera.main == null) return;
            Hovered = -1;
            Vector3 hit;
            if (Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                int c = Mathf.FloorToInt(hit.x / PlotSize);
                // z is flipped to match PlotCentre: a hit at z 300 falls in band 1, which with
                // Rows 2 is row 0.
                int r = Rows - 1 - Mathf.FloorToInt(hit.z / PlotSize);
                if (c >= 0 && c < Cols && r >= 0 && r < Rows)
                    Hovered = r * Cols + c;
            }
            ShowHover(Hovered);
            // Fires only on the frame the left button is released over a plot, and not while Left
            // Ctrl is held.
            if (Hovered >= 0 && Input.GetMouseButtonUp(0) && !Input.GetKey(KeyCode.LeftControl)
                && PlotClicked != null) PlotClicked(Hovered);
        }

        void ShowHover(int index)
        {
            // Relies on _hover having been created by Build.
            if (index < 0) { _hover.gameObject.SetActive(false); return; }
            _hover.gameObject.SetActive(true);
            int c = index % Cols, r = index / Cols;
            float x0 = c * PlotSize, x1 = x0 + PlotSize, z1 = (Rows - r) * PlotSize, z0 = z1 - PlotSize;
            var pts = new List<Vector3>();
            // The four sides are walked in order at 8 wu spacing, each ending where the next
            // begins. PlotSize 256 gives 33 points per side and 132 in all, rebuilt on every frame
            // the mouse is over a plot.
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x0 + s, z0));
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x1, z0 + s));
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x1 - s, z1));
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x0, z1 - s));
            _hover.positionCount = pts.Count;
            _hover.SetPositions(pts.ToArray());
        }

        /// <summary>March a ray against the terrain surface; returns the world
        /// hit point, which for the 2.5D cameras equals the ground click.</summary>
        public bool Raycast(Ray ray, out Vector3 hit)
        {
            hit = Vector3.zero;
            // Fixed 2 wu steps out to 1400 wu. The returned point is the first sample at or below
            // ground, not an interpolated intersection, so it can lie up to one step past the
            // surface.
            const float maxDist = 1400f, step = 2f;
            Vector3 p = ray.origin;
            float prevAbove = 1f;
            for (float t = 0; t < maxDist; t += step)
            {
                p = ray.origin + ray.direction * t;
                // Samples more than 20 wu outside the region are skipped. After the first 50 wu,
                // an outside sample resets the memory to "above", so re-entering below ground does
                // not register as a crossing.
                if (p.x < -20 || p.z < -20 || p.x > Field.RegionWidth + 20 || p.z > Field.RegionDepth + 20)
                {
                    if (t > 50) prevAbove = 1f;   // left the area: clear the
                    continue;                     // crossing memory, no false hits
                }
                // Samples inside the 20 wu margin read the terrain at the clamped region edge, and
                // any height below 0 counts as 0.
                float gy = Mathf.Max(0f, Field.HeightAt(
                    Mathf.Clamp(p.x, 0, Field.RegionWidth), Mathf.Clamp(p.z, 0, Field.RegionDepth)));
                float above = p.y - gy;
                // prevAbove starts positive, so a ray whose first in-range sample is already below
                // ground reports a hit at that sample.
                if (above <= 0f && prevAbove > 0f) { hit = p; return true; }
                prevAbove = above;
            }
            return false;
        }
    }
}
