/*
 * Turns the on-screen touch controls in ControlsHelper into car input: a steering value from
 * dragging around a wheel, plus throttle, brake and gear-shift flags. Initialize must run first;
 * until then every getter returns 0 or false and Update does nothing. While the wheel control is
 * active, Update adds each frame's change in the touch's angle around the wheel centre to
 * Rotation, clamped to ±MaxRotation. Once the wheel is released, Rotation drifts back toward zero
 * at SteeringGravity per second.
 */
namespace Cars
{
    using UnityEngine;

    using Base;
    using Profiles;
    using UserInterface;

    public class CarInputAndroid : BaseBehaviour
    {
        /// <summary>
        /// Rate, in degrees per second, at which Rotation returns toward zero while the wheel is
        /// not touched.
        /// </summary>
        public float SteeringGravity;
        /// <summary>
        /// Bound on Rotation in both directions.
        /// </summary>
        public float MaxRotation;

        private bool _initialized;
        private ProfileOptions _options;
        private ControlsHelper _controls;
        private float _rotation;
        private float _lastAngle;
        private float _currentAngle;
        /// <summary>
        /// True until the first active frame of a touch has sampled its starting angle, so grabbing
        /// the wheel never makes it jump.
        /// </summary>
        private bool _firstPhase;
        private Vector2 _steeringWheelCenter;
        private Transform _steeringWheelTransform;


        public float Acceleration
        {
            get
            {
                if (!_initialized) return 0f;

                if (_options.Controls.AccelerationOnPress)
                {
                    // In on-press mode, any non-zero vertical position gives full throttle.
                    return _controls.Accelerator.Position.y != 0f ? 1 : 0;
                }

                if (_options.Controls.AccelerationInvert)
                {
                    // Only negative y counts here, and the sign is flipped: y = -0.5 gives -0.65,
                    // clamped to -0.65, returned as 0.65; full throttle from about y = -0.77.
                    return -Mathf.Clamp(_controls.Accelerator.Position.y*1.3f, -1f, 0f);
                }

                // For example, y = 0.5 gives 0.65, y = 0.8 clamps to 1, and any negative y gives
                // 0.
                return Mathf.Clamp(_controls.Accelerator.Position.y*1.3f, 0f, 1f);
            }
        }

        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public bool Accelerate
        {
            get { return _initialized && _controls.Accelerator.Active; }
        }

        public bool Brake
        {
            get { return _initialized && _controls.Brakes.Active; }
        }

        public bool ShiftGears
        {
            get { return _initialized && _controls.Gears.Active; }
        }

        void Update()
        {
            if (!_initialized) return;

            if (_controls.SteeringWheel.Active)
            {
                if (_firstPhase)
                {
                    _currentAngle = GetAngle(_controls.SteeringWheel.CurrentPosition);
                    _lastAngle = _currentAngle;
                    _firstPhase = false;
                }
                else
                {
                    _lastAngle = _currentAngle;
                    _currentAngle = GetAngle(_controls.SteeringWheel.CurrentPosition);

                    // DeltaAngle returns last minus current, wrapped into [-180, 180]. Crossing
                    // the ±180 seam (current -170, last 170) therefore adds -20 rather than 340.
                    // Counter-clockwise drags lower the rotation.
                    _rotation += Mathf.DeltaAngle(_currentAngle, _lastAngle);
                    _rotation = Mathf.Clamp(_rotation, -MaxRotation, MaxRotation);
                }
            }
            else
            {
                // Clearing the angles and re-arming the first phase makes the next touch start
                // fresh.
                _lastAngle = 0f;
                _currentAngle = 0f;
                _firstPhase = true;

                if (_rotation < 0f)
                {
                    // Example: rotation -10, gravity 90, deltaTime 0.05 gives -5.5. The upper
                    // clamp of 0 stops the return from overshooting past centre.
                    _rotation = Mathf.Clamp(_rotation + (SteeringGravity*Time.deltaTime), -MaxRotation, 0f);
                }
                else if (_rotation > 0)
                {
                    _rotation = Mathf.Clamp(_rotation - (SteeringGravity*Time.deltaTime), 0f, MaxRotation);
                }
            }
        }

        public void Initialize(ProfileOptions options, ControlsHelper controls, Camera guiCamera)
        {
            _options = options;
            _controls = controls;
            _firstPhase = true;

            _steeringWheelTransform = controls.SteeringWheel.transform;
            // If the layout is rebuilt inverted, the wheel transform may change, so the cached
            // reference is refreshed. The handler is never unsubscribed.
            _controls.OnRefreshedInvertedLayout += () => _steeringWheelTransform = _controls.SteeringWheel.transform;

            _initialized = true;
        }

        float GetAngle(Vector3 position)
        {
            // The centre is recomputed on every call because the layout can change. Its local
            // position is scaled by HeightScale before it is compared with the touch position.
            _steeringWheelCenter = _steeringWheelTransform.localPosition*UserInterfaceHelper.HeightScale;

            if (_options.Graphics.InvertLayout)
            {
                // With an inverted layout, the centre is mirrored across the screen width.
                _steeringWheelCenter.x = Screen.width - _steeringWheelCenter.x;
            }

            // Returns the angle of the touch around the centre in degrees, in (-180, 180],
            // measured counter-clockwise from the +x axis.
            return Mathf.Atan2(position.y - _steeringWheelCenter.y, position.x - _steeringWheelCenter.x)*Mathf.Rad2Deg;
        }
    }
}
