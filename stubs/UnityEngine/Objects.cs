// Stand-in for the Unity engine: objects, game objects, components and their transforms, assets
// loaded from Resources/, and the small static services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>Takes effect at the end of the frame (Engine.Frame).</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.Pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null) obj.Kill();
        }

        internal virtual void Kill() => destroyed = true;

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
            => a is null || b is null ? (a is null || a.destroyed) && (b is null || b.destroyed) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public enum PrimitiveType { Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool Active = true;

        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        internal bool ActiveInHierarchy => Active && (transform.Parent == null || transform.Parent.gameObject.ActiveInHierarchy);

        public void SetActive(bool value) => Active = value;

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>The first live, active game object of that name.</summary>
        public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name && o.ActiveInHierarchy);

        /// <summary>A one-unit quad in its local XY plane facing -Z, with a mesh, a renderer and a collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                name = type.ToString(),
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                                   new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
                triangles = new[] { 0, 3, 1, 3, 0, 2 }
            };
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        /// <summary>Takes the children and the components with it.</summary>
        internal override void Kill()
        {
            foreach (var child in transform.Children.ToList()) child.gameObject.Kill();
            transform.SetParent(null, true);
            foreach (var component in Components) component.destroyed = true;
            Engine.Objects.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        internal override void Kill()
        {
            destroyed = true;
            gameObject.Components.Remove(this);
        }
    }

    /// <summary>Position and rotation are kept in world space: the scripts parent only to objects
    /// that stay at the origin, unturned and unscaled.</summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        internal Transform Parent;

        public Vector3 position;
        public Quaternion rotation = new Quaternion(0f, 0f, 0f, 1f);
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Parent?.Children.Remove(this);
            Parent = parent;
            parent?.Children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>The file under the output's Resources/ whose path without its last extension equals
        /// path; null where there is none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(dir)
                ? Directory.EnumerateFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            if (file == null) return null;
            var asset = typeof(T) == typeof(TextAsset)
                ? new TextAsset(File.ReadAllText(file))
                : (Object)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileName(path);
            return asset as T;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public static class Time
    {
        public static float unscaledDeltaTime => Engine.FrameStep;
    }
}
