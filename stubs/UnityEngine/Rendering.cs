// Stand-in for the Unity engine: cameras, lights, renderers, meshes, materials, textures and the
// URP types. Nothing is drawn; what only renders keeps the values set on it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's camera, light, renderer, mesh, material, texture and URP volume types as
    /// holders of the values set on them. The only behaviour carried out is finding Camera.main,
    /// casting screen rays, storing line positions and material values, and adding camera data and
    /// volume components; nothing is drawn.
    /// </summary>
    public enum CameraClearFlags { Skybox }
    public enum LightType { Directional }
    public enum LightShadows { Soft }
    public enum FogMode { Exponential }
    public enum LineAlignment { View }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Bilinear, Trilinear }

    public sealed class Camera : Component
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public CameraClearFlags clearFlags;
        public bool allowMSAA;

        /// <summary>The first live camera on an active object tagged MainCamera.</summary>
        public static Camera main => Engine.Objects.Where(o => o.tag == "MainCamera" && o.ActiveInHierarchy)
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>The ray from the near plane through a pixel of the screen (origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pixel)
        {
            float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float sx = (pixel.x / Engine.ScreenWidth * 2f - 1f) * tan * Engine.ScreenWidth / Engine.ScreenHeight;
            float sy = (pixel.y / Engine.ScreenHeight * 2f - 1f) * tan;
            var through = transform.rotation * new Vector3(sx, sy, 1f);
            return new Ray(transform.position + through * nearClipPlane, through);
        }
    }

    public sealed class AudioListener : Component { }
    public sealed class Collider : Component { }

    public sealed class Light : Component
    {
        public LightType type;
        public Color color;
        public float intensity, shadowStrength;
        public LightShadows shadows;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public float startWidth, endWidth;
        public Color startColor, endColor;
        public bool useWorldSpace, loop;
        public LineAlignment alignment;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public void SetPositions(Vector3[] positions) => positions.CopyTo(_positions, 0);
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public int[] triangles;
        public IndexFormat indexFormat;

        /// <summary>Bounds serve only the renderer, which this stand-in has not.</summary>
        public void RecalculateBounds() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>For Resources.Load: a material asset named after its file.</summary>
        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (var value in source._values) _values[value.Key] = value.Value;
        }

        public void SetFloat(string property, float value) => _values[property] = value;
        public void SetColor(string property, Color value) => _values[property] = value;
        public void SetVector(string property, Vector4 value) => _values[property] = value;
        public void SetTexture(string property, Texture value) => _values[property] = value;
        public Texture GetTexture(string property) => _values.TryGetValue(property, out var t) ? t as Texture : null;
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public int anisoLevel;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] _pixels;

        /// <summary>
        /// format, mipChain and linear are ignored here, whereas Unity uses them to choose the
        /// pixel format, the mipmaps and the colour space.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }

        public void SetPixels32(Color32[] pixels) => _pixels = (Color32[])pixels.Clone();
        /// <summary>
        /// Before any SetPixels32 this gives null, whereas Unity gives width times height pixels.
        /// </summary>
        public Color32[] GetPixels32() => _pixels;
        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Texture2DArray : Texture
    {
        internal Texture2DArray() { }
    }

    public static class RenderSettings
    {
        public static Light sun;
        public static Material skybox;
        public static AmbientMode ambientMode;
        public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor, fogColor;
        public static bool fog;
        public static FogMode fogMode;
        public static float fogDensity;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt16 }
    public enum AmbientMode { Trilight }

    public sealed class Volume : MonoBehaviour
    {
        public bool isGlobal;
        public VolumeProfile sharedProfile;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// overrides is ignored here, whereas URP marks every parameter of the new component
        /// overridden when it is true. A second component of one type is also added here, whereas
        /// URP throws InvalidOperationException.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public sealed class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { SubpixelMorphologicalAntiAliasing }
    public enum AntialiasingQuality { High }
    public enum TonemappingMode { ACES }

    public sealed class UniversalAdditionalCameraData : Component
    {
        public bool renderPostProcessing;
        public AntialiasingMode antialiasing;
        public AntialiasingQuality antialiasingQuality;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.gameObject.GetComponent<UniversalAdditionalCameraData>()
               ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public readonly VolumeParameter<TonemappingMode> mode = new VolumeParameter<TonemappingMode>();
    }

    public sealed class Bloom : VolumeComponent
    {
        public readonly VolumeParameter<float> threshold = new VolumeParameter<float>(),
            intensity = new VolumeParameter<float>(), scatter = new VolumeParameter<float>();
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public readonly VolumeParameter<float> saturation = new VolumeParameter<float>(),
            contrast = new VolumeParameter<float>(), postExposure = new VolumeParameter<float>();
    }

    public sealed class Vignette : VolumeComponent
    {
        public readonly VolumeParameter<float> intensity = new VolumeParameter<float>(),
            smoothness = new VolumeParameter<float>();
    }
}
