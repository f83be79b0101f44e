/*
 * Orbit camera that keeps two sets of view values. The public Target, Yaw, Pitch and Distance are
 * goals, and the private _target, _yaw, _pitch and _dist are what Apply places the camera from.
 * Each frame, either a FlyTo glide runs and blocks input, or input moves the goals and the shown
 * values chase them. SnapTo sets both sets at once and ends any glide.
 */
using UnityEngine;

namespace CitySim
{
    /// <summary>
    /// Classic map controls: right-drag rotate, wheel zoom toward target, WASD pan,
    /// Q/E turn. Yaw/pitch/distance lerp toward their targets so FlyTo glides instead of
    /// snapping, and the target is clamped to the playable region.
    /// </summary>
    public sealed class OrbitCamera : MonoBehaviour
    {
        public Camera Cam;
        public Vector3 Target = new Vector3(384f, 0f, 256f);
        public float Yaw = 0f, Pitch = 52f, Distance = 660f;
        public float MinDistance = 60f, MaxDistance = 1100f;
        public Vector2 Bounds = new Vector2(768f, 512f);
        public bool InputEnabled = true;

        private Vector3 _target;
        private float _yaw, _pitch, _dist;
        private Vector3 _from, _toTarget;
        private float _fromDist, _toDist, _toYaw, _fromYaw, _toPitch, _fromPitch;
        /// <summary>
        /// _t is the glide's progress from 0 to 1; starting at 1 means no glide is running.
        /// </summary>
        private float _t = 1f, _dur = 1f;

        private void Start()
        {
            _target = Target;
            _yaw = Yaw; _pitch = Pitch; _dist = Distance;
            Apply();
        }

        public void SnapTo(Vector3 target, float yaw, float pitch, float dist)
        {
            Target = target; Yaw = yaw; Pitch = pitch; Distance = dist;
            _target = target; _yaw = yaw; _pitch = pitch; _dist = dist; _t = 1f;
            Apply();
        }

        public void FlyTo(Vector3 target, float yaw, float pitch, float dist, float seconds)
        {
            _from = _target; _fromDist = _dist; _fromYaw = _yaw; _fromPitch = _pitch;
            _toTarget = target; _toDist = dist; _toYaw = yaw; _toPitch = pitch;
            // The minimum keeps the division by _dur in Update away from zero. The goals are also
            // set to the end pose, so the chase after the glide has nothing left to do.
            _t = 0f; _dur = Mathf.Max(0.05f, seconds);
            Target = target; Yaw = yaw; Pitch = pitch; Distance = dist;
        }

        public bool Flying => _t < 1f;

        private void Update()
        {
            if (_t < 1f)
            {
                _t = Mathf.Min(1f, _t + Time.unscaledDeltaTime / _dur);
                // Smoothstep eases in and out: _t = 0.25 gives s ≈ 0.16, and _t = 0.5 gives 0.5.
                float s = _t * _t * (3f - 2f * _t);
                _target = Vector3.Lerp(_from, _toTarget, s);
                _dist = Mathf.Lerp(_fromDist, _toDist, s);
                _yaw = Mathf.LerpAngle(_fromYaw, _toYaw, s);
                _pitch = Mathf.Lerp(_fromPitch, _toPitch, s);
                Apply();
                return;
            }
            if (InputEnabled) HandleInput();
            // Frame-rate independent chase: at 60 fps k is about 0.15, so each frame closes
            // roughly 15% of the remaining gap. Unscaled time keeps the camera moving when the
            // time scale changes.
            float k = 1f - Mathf.Exp(-10f * Time.unscaledDeltaTime);
            _target = Vector3.Lerp(_target, Target, k);
            _yaw = Mathf.LerpAngle(_yaw, Yaw, k);
            _pitch = Mathf.Lerp(_pitch, Pitch, k);
            _dist = Mathf.Lerp(_dist, Distance, k);
            Apply();
        }

        private void HandleInput()
        {
            float dt = Time.unscaledDeltaTime;
            Vector3 fwd = Quaternion.Euler(0, Yaw, 0) * Vector3.forward;
            Vector3 right = Quaternion.Euler(0, Yaw, 0) * Vector3.right;
            // Pan speed grows with zoom distance: at 660 units and 60 fps, a held key moves the
            // target about 9.9 units per frame.
            float speed = Distance * 0.9f * dt;

            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move += fwd;
            if (Input.GetKey(KeyCode.S)) move -= fwd;
            if (Input.GetKey(KeyCode.D)) move += right;
            if (Input.GetKey(KeyCode.A)) move -= right;
            Target += move * speed;

            if (Input.GetKey(KeyCode.Q)) Yaw -= 60f * dt;
            if (Input.GetKey(KeyCode.E)) Yaw += 60f * dt;

            if (Input.GetMouseButton(1))
            {
                Yaw += Input.GetAxis("Mouse X") * 3.0f;
                Pitch = Mathf.Clamp(Pitch - Input.GetAxis("Mouse Y") * 2.0f, 25f, 88f);
            }
            if (Input.GetMouseButton(2) || (Input.GetMouseButton(0) && Input.GetKey(KeyCode.LeftControl)))
            {
                float px = Distance * 0.0022f;
                Target -= (right * Input.GetAxis("Mouse X") + fwd * Input.GetAxis("Mouse Y")) * px * 3f;
            }
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (Mathf.Abs(scroll) > 0.0001f)
                Distance = Mathf.Clamp(Distance * Mathf.Exp(-scroll * 3.2f), MinDistance, MaxDistance);

            // Only x and z are clamped, so the target height is whatever the last caller set.
            Target.x = Mathf.Clamp(Target.x, 0f, Bounds.x);
            Target.z = Mathf.Clamp(Target.z, 0f, Bounds.y);
        }

        private void Apply()
        {
            var rot = Quaternion.Euler(_pitch, _yaw, 0f);
            transform.rotation = rot;
            // The camera backs off from the target along the view direction; at pitch 90 it sits
            // straight above the target.
            transform.position = _target - rot * Vector3.forward * _dist;
        }
    }
}
