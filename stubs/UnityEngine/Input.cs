// Stand-in for the Unity engine: input devices, fed by the host through Engine, and the immediate
// mode GUI, whose texts Engine keeps for the host to show.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { R, Escape, W, A, S, D, Q, E, LeftControl, Mouse0, Mouse1, Mouse2 }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Engine.Pressed.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => Engine.Released.Contains(KeyCode.Mouse0 + button);
        /// <summary>"Mouse X", "Mouse Y" and "Mouse ScrollWheel": this frame's movement, 0 when none.</summary>
        public static float GetAxis(string axisName) => Engine.Axes.GetValueOrDefault(axisName);
        /// <summary>The pointer in pixels, origin bottom left.</summary>
        public static Vector3 mousePosition => Engine.Pointer;
    }

    public sealed class Event
    {
        public static Event current { get; } = new Event();

        /// <summary>The pointer in GUI coordinates, origin top left.</summary>
        public Vector2 mousePosition => new Vector2(Engine.Pointer.x, Engine.ScreenHeight - Engine.Pointer.y);
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) => Engine.Drawn.Add(text);
        public static void Box(Rect position, string text) => Engine.Drawn.Add(text);
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIStyle
    {
        public int fontSize;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
    }
}
