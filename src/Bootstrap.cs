/*
 * Scene entry that builds a generated island and lets the user look around it. Start reads an
 * optional seed from the command line, then Init makes the camera with its orbit controller and
 * atmosphere and calls BuildIsland. BuildIsland generates terrain from options loaded from a data
 * resource, then places the island mesh, a sea quad with a baked depth map and a plot overlay
 * under one World object. Plot clicks, key presses and the on-screen labels share the _selected
 * index and the _status text.
 */
using System.Diagnostics;
using CitySim.Simulation.Core;
using CitySim.Simulation.Region;
using UnityEngine;
using UnityEngine.Rendering;

namespace CitySim
{
    /// <summary>
    /// Scene entry: generates an island from a seed, builds mesh + sea + plot overlay,
    /// drives the camera, and runs the region debug UI (regenerate, fly-to-plot).
    /// </summary>
    public sealed class Bootstrap : MonoBehaviour
    {
        public ulong Seed = 20261011UL;

        private RegionHeightField _field;
        private RegionTerrain _terrain;
        private RegionTerrainOptions _options;
        private GameObject _world;
        private OrbitCamera _orbit;
        private PlotOverlay _plots;
        private string _status = "";
        private int _selected = -1;
        private Camera _cam;

        public Camera RegionCamera => _cam;

        private void Start()
        {
            Application.targetFrameRate = 60;
            // Args are read before Init so that a -seed value replaces the Seed field before the
            // first island is generated.
            ParseArgs();
            Init();
        }

        /// <summary>Scene-agnostic entry, also callable by a harness after setting Seed.</summary>
        public void Init()
        {
            var camObj = new GameObject("Region Camera") { tag = "MainCamera" };
            _cam = camObj.AddComponent<Camera>();
            _cam.fieldOfView = 38f;
            _cam.nearClipPlane = 1f;
            _cam.farClipPlane = 9000f;
            camObj.AddComponent<AudioListener>();
            _orbit = camObj.AddComponent<OrbitCamera>();
            _orbit.Cam = _cam;
            Atmosphere.Build(_cam);

            BuildIsland(Seed);
        }

        private void ParseArgs()
        {
            var args = System.Environment.GetCommandLineArgs();
            // Stopping one short of the end guarantees args[i + 1] exists. A seed that does not
            // parse is skipped, and with several -seed pairs the last valid one wins.
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "-seed" && ulong.TryParse(args[i + 1], out var seed)) Seed = seed;
        }

        public void BuildIsland(ulong seed)
        {
            // Everything from an earlier island hangs under _world, so destroying it removes the
            // old mesh, sea and plots before a new set is built.
            if (_world != null) Destroy(_world);

            Seed = seed;
            var json = Resources.Load<TextAsset>("data/region/terrain.json");
            _options = RegionTerrainOptions.FromTable(DataTable.Parse(json.text));

            var sw = Stopwatch.StartNew();
            var result = RegionGenerator.Generate(_options, seed);
            if (!result.Success)
            {
                _status = $"Seed {seed} did not make a usable island.";
                // Returns before creating any new object, so no world is built and the status
                // label shows the failure.
                return;
            }
            _terrain = result.Terrain;
            _field = new RegionHeightField(_terrain);

            _world = new GameObject("World");
            var island = IslandBuilder.Build(_field, Resources.Load<Material>("Materials/Terrain"));
            island.transform.SetParent(_world.transform, false);

            // Sea: a large quad at water level with depth-shaded water.
            var sea = GameObject.CreatePrimitive(PrimitiveType.Quad);
            sea.name = "Sea";
            // Removing the quad's collider keeps the sea out of physics queries.
            Object.DestroyImmediate(sea.GetComponent<Collider>());
            sea.transform.SetParent(_world.transform, false);
            sea.transform.position = new Vector3(_terrain.Width / 2f, 0, _terrain.Height / 2f);
            // The quad lies in its XY plane facing -Z; turned 90° about X it lies flat, facing up.
            sea.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // Both axes of its plane use Width, so the sea is square and at least twice the
            // island's size on each side.
            sea.transform.localScale = new Vector3(_terrain.Width * 2f, _terrain.Width * 2f, 1f);
            var mr = sea.GetComponent<MeshRenderer>();
            var water = new Material(Resources.Load<Material>("Materials/Water")) { name = "Water (runtime)" };
            // The same depth range, 3.2, is used for baking and as _MaxDepth, so the shader's 0..1
            // depth maps back to the same world depth. The two values need to change together.
            water.SetTexture("_DepthMap", IslandBuilder.BakeDepthMap(_field, 3.2f));
            // This is the world rectangle the depth map covers: origin at 0,0, one texel per
            // terrain cell, out to Width by Height.
            water.SetVector("_MapRect", new Vector4(0f, 0f, _terrain.Width, _terrain.Height));
            water.SetFloat("_MaxDepth", 3.2f);
            water.SetFloat("_FoamWidth", 0.3f);
            mr.sharedMaterial = water;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;

            var plotsObj = new GameObject("Plots");
            plotsObj.transform.SetParent(_world.transform, false);
            _plots = plotsObj.AddComponent<PlotOverlay>();
            _plots.Field = _field;
            _plots.LineMaterial = Resources.Load<Material>("Materials/Line");
            _plots.Cols = _options.Cols;
            _plots.Rows = _options.Rows;
            _plots.PlotSize = _options.PlotSize;
            _plots.Build();
            // The click callback is the only link from the overlay back to camera and status
            // handling here.
            _plots.PlotClicked = OnPlotClicked;

            _orbit.Bounds = new Vector2(_terrain.Width, _terrain.Height);
            _orbit.MinDistance = 60f;
            _orbit.MaxDistance = _terrain.Width * 1.4f;
            // Overview pose: the target is the island centre pulled 20 units toward -Z, and the
            // distance is 0.86 × Width, so a width of 768 gives about 660. Escape in Update flies
            // back to this same pose.
            _orbit.SnapTo(new Vector3(_terrain.Width / 2f, 0f, _terrain.Height / 2f - 20f),
                          yaw: 0f, pitch: 52f, dist: _terrain.Width * 0.86f);
            _selected = -1;
            // Shows Attempt + 1, so an Attempt of 0 reads as attempt 1.
            _status = $"Island {seed} ready ({sw.ElapsedMilliseconds} ms, attempt {_terrain.Attempt + 1})";
            UnityEngine.Debug.Log(_status);
        }

        public void SetView(float yaw, float pitch, float dist, Vector3 target)
        {
            _orbit.SnapTo(target, yaw, pitch, dist);
        }

        private void OnPlotClicked(int index)
        {
            _selected = index;
            var c = _plots.PlotCentre(index);
            // The aim height is the terrain height at the plot centre, raised to 0 where the
            // ground lies under water so the camera aims at the sea surface.
            c.y = Mathf.Max(0f, _field.HeightAt(c.x, c.z));
            _orbit.FlyTo(c, yaw: 0f, pitch: 62f, dist: _options.PlotSize * 0.95f, seconds: 1.4f);
            _status = $"{_plots.PlotName(index)}: free. Founding and the city view come in a later step.";
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.R))
                BuildIsland((ulong)Random.Range(1, int.MaxValue));
            // Escape acts only while a plot is selected. It clears the selection and glides back
            // to the overview pose used by BuildIsland.
            if (Input.GetKeyDown(KeyCode.Escape) && _selected >= 0)
            {
                _selected = -1;
                _orbit.FlyTo(new Vector3(_terrain.Width / 2f, 0f, _terrain.Height / 2f - 20f),
                             yaw: 0f, pitch: 52f, dist: _terrain.Width * 0.86f, seconds: 1.2f);
            }
        }

        private void OnGUI()
        {
            var style = new GUIStyle(GUI.skin.label) { fontSize = 15 };
            GUI.Label(new Rect(14, 10, 900, 24), $"CitySim region view   seed {Seed}", style);
            GUI.Label(new Rect(14, 32, 900, 24),
                "Right drag: rotate   Wheel: zoom   WASD: move   Q/E: turn   Click a plot: zoom in   Esc: back   R: new island",
                style);
            GUI.Label(new Rect(14, 54, 1200, 24), _status, style);
            // The hover tooltip is hidden while a plot is selected and is drawn offset below and
            // right of the mouse.
            if (_plots != null && _plots.Hovered >= 0 && _selected < 0)
            {
                var mp = Event.current.mousePosition;
                GUI.Box(new Rect(mp.x + 16, mp.y + 12, 150, 28),
                    _plots.PlotName(_plots.Hovered) + "  (free)");
            }
        }
    }
}
