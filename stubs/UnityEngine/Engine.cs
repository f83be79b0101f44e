// Stand-in only, no Unity type: the part of the Unity player that runs frames, feeds the devices and
// keeps what the GUI drew, for the example host and the tests.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const int ScreenWidth = 1280, ScreenHeight = 720;
        public const float FrameStep = 1f / 60f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> Pending = new List<Object>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Pressed = new HashSet<KeyCode>(),
            Released = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static readonly List<string> Drawn = new List<string>();
        internal static Vector3 Pointer;

        /// <summary>The texts of every label and box drawn in the last frame.</summary>
        public static IReadOnlyList<string> Texts => Drawn;

        /// <summary>A key goes down or up; the change is seen by the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down ? Held.Add(key) : Held.Remove(key)) (down ? Pressed : Released).Add(key);
        }

        public static void SetButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetPointer(float x, float y) => Pointer = new Vector3(x, y, 0f);
        /// <summary>An axis's value for the next frame only.</summary>
        public static void SetAxis(string name, float value) => Axes[name] = value;

        /// <summary>One frame: Start for each behaviour that has not had it, then Update, then OnGUI, on
        /// every live behaviour of an active object; then the deferred destroys.</summary>
        public static void Frame()
        {
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.Started).ToList()).Count > 0)
                foreach (var b in fresh)
                {
                    b.Started = true;
                    Call(b, "Start");
                }
            foreach (var b in Behaviours()) Call(b, "Update");
            Drawn.Clear();
            foreach (var b in Behaviours()) Call(b, "OnGUI");
            foreach (var o in Pending) Object.DestroyImmediate(o);
            Pending.Clear();
            Pressed.Clear();
            Released.Clear();
            Axes.Clear();
        }

        /// <summary>Destroys every object and forgets all input: a new, empty scene.</summary>
        public static void Reset()
        {
            foreach (var o in Objects.ToList()) Object.DestroyImmediate(o);
            Pending.Clear();
            Held.Clear();
            Pressed.Clear();
            Released.Clear();
            Axes.Clear();
            Drawn.Clear();
            Pointer = Vector3.zero;
        }

        static IEnumerable<MonoBehaviour> Behaviours()
            => Objects.Where(o => o.ActiveInHierarchy).SelectMany(o => o.Components.OfType<MonoBehaviour>()).ToList();

        static void Call(MonoBehaviour b, string message)
        {
            if (b.destroyed || !b.gameObject.ActiveInHierarchy || !b.Started) return;
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
