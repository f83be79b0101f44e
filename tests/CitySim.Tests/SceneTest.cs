using System;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene in static state, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CitySim.Tests
{
    /// <summary>The real Bootstrap on a GameObject, run through the stand-in's frame loop as the player does.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly Bootstrap Boot;

        protected SceneTest()
        {
            Engine.Reset();
            Boot = new GameObject("Bootstrap").AddComponent<Bootstrap>();
        }

        public void Dispose() => Engine.Reset();

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        protected static void Key(KeyCode key)
        {
            Engine.SetKey(key, true);
            Engine.Frame();
            Engine.SetKey(key, false);
        }

        protected static void Pointer(float x, float y)
        {
            Engine.SetPointer(x, y);
            Engine.Frame();
        }

        protected static void Click()
        {
            Engine.SetButton(0, true);
            Engine.Frame();
            Engine.SetButton(0, false);
            Engine.Frame();
        }

        protected static void Drag(int button, float dx, float dy)
        {
            Engine.SetButton(button, true);
            Engine.SetAxis("Mouse X", dx);
            Engine.SetAxis("Mouse Y", dy);
            Engine.Frame();
            Engine.SetButton(button, false);
        }

        protected OrbitCamera Orbit => Boot.RegionCamera.gameObject.GetComponent<OrbitCamera>();

        /// <summary>Asserts that the camera looks at target from pitch degrees and distance away.</summary>
        protected void AssertView(Vector3 target, float pitch, float distance)
        {
            var t = Boot.RegionCamera.transform;
            var forward = t.rotation * Vector3.forward;
            var seen = t.position + forward * distance;
            Assert.Equal(-MathF.Sin(pitch * Mathf.Deg2Rad), forward.y, 3);
            Assert.Equal(target.x, seen.x, 1);
            Assert.Equal(target.y, seen.y, 1);
            Assert.Equal(target.z, seen.z, 1);
        }
    }
}
