/*
 * Sets up the scene-wide look in one call: a directional key light registered as the render sun,
 * an optional skybox material, trilight ambient colours, exponential fog, and a global
 * post-processing volume with a profile made at runtime. It changes global render settings and the
 * passed camera, creates two new scene objects on every call, and returns the light it made.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace CitySim
{
    /// <summary>
    /// The look of the planning view: a key light with soft shadows, the sky material,
    /// trilight ambient, fog for aerial perspective, and HDR post (ACES tonemapping, bloom,
    /// lifted saturation, vignette).
    /// </summary>
    public static class Atmosphere
    {
        public static Light Build(Camera cam)
        {
            var sunObj = new GameObject("Sun");
            var sun = sunObj.AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.color = new Color(1.0f, 0.95f, 0.84f);
            sun.intensity = 1.55f;
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 0.82f;
            sunObj.transform.rotation = Quaternion.Euler(42f, -32f, 0f);
            // Registering the light as the render sun lets sun-driven sky and lighting follow this
            // light's direction.
            RenderSettings.sun = sun;

            var skyMat = Resources.Load<Material>("Materials/Sky");
            // When the material resource is missing, the sky tweaks and the skybox assignment are
            // skipped and the skybox stays as it was.
            if (skyMat != null)
            {
                skyMat.SetFloat("_AtmosphereThickness", 1.0f);
                skyMat.SetFloat("_SunSize", 0.035f);
                skyMat.SetColor("_SkyTint", new Color(0.50f, 0.62f, 0.85f));
                skyMat.SetColor("_GroundColor", new Color(0.62f, 0.72f, 0.8f));
                RenderSettings.skybox = skyMat;
            }
            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.5f, 0.62f, 0.8f);
            RenderSettings.ambientEquatorColor = new Color(0.5f, 0.55f, 0.55f);
            RenderSettings.ambientGroundColor = new Color(0.26f, 0.28f, 0.24f);

            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Exponential;
            RenderSettings.fogColor = new Color(0.66f, 0.78f, 0.88f);
            // Exponential fog keeps exp(-density × distance) of the surface colour. At 1000 units
            // that is exp(-0.4), about 0.67, so a third of the colour comes from the fog.
            RenderSettings.fogDensity = 0.0004f;

            cam.clearFlags = CameraClearFlags.Skybox;
            cam.allowMSAA = true;
            var extra = cam.GetUniversalAdditionalCameraData();
            // The volume below affects only cameras that have post-processing switched on in their
            // URP camera data, so this flag is what makes the tonemapping, bloom and grading
            // visible.
            extra.renderPostProcessing = true;
            extra.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            extra.antialiasingQuality = AntialiasingQuality.High;

            // Global HDR post.
            var postObj = new GameObject("Post Processing");
            var volume = postObj.AddComponent<Volume>();
            volume.isGlobal = true;
            // The profile is created in memory, not loaded, so each call gets its own profile.
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.Add<Tonemapping>(true).mode.Override(TonemappingMode.ACES);
            var bloom = profile.Add<Bloom>(true);
            bloom.threshold.Override(1.0f);
            bloom.intensity.Override(0.35f);
            bloom.scatter.Override(0.6f);
            var color = profile.Add<ColorAdjustments>(true);
            color.saturation.Override(14f);
            color.contrast.Override(10f);
            color.postExposure.Override(0.15f);
            var vignette = profile.Add<Vignette>(true);
            vignette.intensity.Override(0.22f);
            vignette.smoothness.Override(0.6f);
            volume.sharedProfile = profile;

            return sun;
        }
    }
}
