/*
 * Drives the player car by reading input from one of three sources, integrating speed in physics
 * steps and moving the transform with one of two steering models. It also animates the wheels,
 * body pitch, lights and engine sound, and handles crashes and flashback snapshots. Initialize
 * must run before Update, FixedUpdate or collision handling do anything. Reset supplies the
 * winning conditions that the input readers consult every frame. Update fills _userInput and then
 * copies it into _userInputLast, so gear-shift and brake-light checks compare against the previous
 * frame. FixedUpdate uses whatever input Update stored last.
 */
using System;
using System.Collections;
using System.Linq;
using Base;
using Cameras;
using Stages;
using UnityEngine;
using UserInterface;
using Profiles;
using Utils;

namespace Cars
{
    /// <summary>
    /// A per-frame snapshot of driver input. Because it is a struct, Set copies the values, so
    /// _userInputLast never shares state with _userInput.
    /// </summary>
    public struct InputHelper
    {
        public float Steer;
        public float Accelerate;
        public float Brake;
        /// <summary>
        /// From the keyboard it comes from GetButtonDown, so it is true only on the frame the
        /// button is pressed.
        /// </summary>
        public bool ShiftGears;
        public bool Park;
        public bool Reset;
        /// <summary>
        /// Always false while braking, so the brake wins when both pedals are pressed.
        /// </summary>
        public bool IsAccelerating;
        public bool IsBraking;

        public void Set(InputHelper input)
        {
            Steer = input.Steer;
            Accelerate = input.Accelerate;
            Brake = input.Brake;
            ShiftGears = input.ShiftGears;
            Park = input.Park;
            Reset = input.Reset;
            IsAccelerating = input.IsAccelerating;
            IsBraking = input.IsBraking;
        }
    }

    public class CarController : BaseBehaviour
    {
        public CameraSmoothFollow CameraController;

        public CarControllerType ControllerType;
        public CarInputAndroid ControllerAndroid;
        public bool NewSteering;
        public GameObject CrashEffect;

        private GameManager _gameManager;
        private ControlsHelper _controls;
        private CarPrefab _carPrefab;
        private CarParts _carParts;
        private Transform _transform;
        private ProfileManager _profileManager;
        private ProfilePlayerCar _playerCar;
        private CarWheel _carWheelTurnFL;
        private CarWheel _carWheelTurnFR;
        private CarWheel _carWheelFL;
        private CarWheel _carWheelFR;
        private CarWheel _carWheelRL;
        private CarWheel _carWheelRR;
        private CarMirror _carMirrorL;
        private CarMirror _carMirrorR;
        private AudioSource _engineSound;

        private InputHelper _userInput;
        private InputHelper _userInputLast;

        private CarCalibrationCalculated _calibration;

        private float _wheelAngleFL;
        private float _wheelAngleFR;

        private Vector3 _frontVector;
        private Vector3 _upVector;

        private SerialWinningConditions _winningConditions;

        /// <summary>
        /// Captured from ControllerAndroid.SteeringGravity in Initialize. FixedUpdate uses it as
        /// the upper bound when scaling steering gravity.
        /// </summary>
        private float _maxSteeringWheelGravity;

        /// <summary>
        /// True only when both shift sounds are assigned.
        /// </summary>
        private bool _actionShiftGearsSound;
        /// <summary>
        /// Saved in Initialize so FlashbackFinish can restore the camera damping after
        /// FlashbackStart overrides it.
        /// </summary>
        private float _cameraDamping;
        private ParticleSystem _crashEffectSystem;

        public bool Initialized { get; private set; }

        public bool IsPaused
        {
            // True if any of the five game manager flags is set. Update and FixedUpdate then skip
            // all input and movement.
            get { return _gameManager.Paused || _gameManager.WaitForConfirm || _gameManager.Crashed || _gameManager.Parked || _gameManager.TooSlow; }
        }

        public enum CarControllerType
        {
            PC,
            Android,
            Mix
        }

        /// <summary>
        /// Set to +1 or -1 only by Reset with a serial car, and flipped by gear shifts. Defaults to
        /// 0 before that.
        /// </summary>
        public int Direction { get; private set; }
        /// <summary>
        /// Always non-negative, because CalculateSpeed clamps it at 0. The travel sign comes from
        /// Direction.
        /// </summary>
        public float Speed { get; private set; }
        /// <summary>
        /// Accumulated by both steering methods whatever the direction. Reset zeroes it and
        /// Flashback restores it.
        /// </summary>
        public float LevelDistance { get; private set; }

        #region main method

        private void Awake()
        {
            _userInput = new InputHelper();
            _userInputLast = new InputHelper();

            // CrashEffect must be assigned and carry a ParticleSystem, or this throws.
            _crashEffectSystem = CrashEffect.GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            if (!Initialized || IsPaused) return;

            GetInput();

            UpdateCarParts();

            // Copied after UpdateCarParts, so the edge tests there compare this frame with the
            // previous one.
            _userInputLast.Set(_userInput);
        }

        /// <summary>
        /// Working values for ApplySteering2. _bokB is the turn radius, _srodekObrotu is the turn
        /// centre and _odcinekDrogi is the distance for this step.
        /// </summary>
        private float _angleOuter;
        private float _angleInner;
        private float _bokB;
        private float _bokB2;
        private Vector3 _srodekObrotu;
        private float _odcinekDrogi;

        private void FixedUpdate()
        {
            if (!Initialized || IsPaused) return;

            // Speed is updated first, so the steering below moves the car by this step's speed.
            CalculateSpeed();

            // In realistic mode below speed 10, gravity scales linearly, so Speed 5 gives half the
            // maximum. Otherwise the full captured maximum is used.
            ControllerAndroid.SteeringGravity = !_profileManager.Options.Controls.RealisticMode || Speed > 10 ? _maxSteeringWheelGravity : Speed * 0.1f * _maxSteeringWheelGravity;

            if (NewSteering)
            {
                // Steering left makes the right-side wheels the outer ones, so FR and RR are
                // passed as outer.
                if (_userInput.Steer < 0)
                    ApplySteering2(_carParts.Wheels.FR.Wheel, _carParts.Wheels.FL.Wheel, _carParts.Wheels.RR.Wheel, _carWheelTurnFR, _carWheelTurnFL);
                else
                    ApplySteering2(_carParts.Wheels.FL.Wheel, _carParts.Wheels.FR.Wheel, _carParts.Wheels.RL.Wheel, _carWheelTurnFL, _carWheelTurnFR);
            }
            else
            {
                ApplySteering();
            }

            // Each existing wheel rolls in the current direction every physics step.
            if (_carWheelFL != null) _carWheelFL.UpdateWheelRotation(Direction);
            if (_carWheelFR != null) _carWheelFR.UpdateWheelRotation(Direction);
            if (_carWheelRL != null) _carWheelRL.UpdateWheelRotation(Direction);
            if (_carWheelRR != null) _carWheelRR.UpdateWheelRotation(Direction);
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Ignored before Initialize, once a crash is already recorded, and for the three tags
            // below. Any other contact counts as a crash.
            if (!Initialized) return;
            if (_gameManager.Crashed) return;
            if (collision.gameObject.tag == "IgnoreCrash") return;
            if (collision.gameObject.tag == "CarPart") return;
            if (collision.gameObject.tag == "Cone") return;

            _gameManager.CarCrash(GameManager.PenaltyType.Crash);
            // If contacts is empty, FirstOrDefault returns a default ContactPoint whose point is
            // the origin.
            _gameManager.CarCrashHeatmap(collision.contacts.FirstOrDefault().point);

            CrashEffect.transform.position = collision.contacts.FirstOrDefault().point;
            _crashEffectSystem.Clear();
            _crashEffectSystem.Play(true);
            // Zeroing Speed stops the car at once. The engine pitch drops to the calibrated
            // minimum.
            Speed = 0;

            if (_carParts.Sounds.Engine != null)
                _carParts.Sounds.Engine.pitch = _calibration.EngineSoundPitchMin;
        }

        private void OnCollisionStay(Collision collision)
        {
            // A persisting contact runs the same checks, so it counts as a crash until the Crashed
            // flag stops it.
            OnCollisionEnter(collision);
        }

        #endregion

        #region public methods

        public void Initialize(GameManager gameManager, CarPrefab carPrefab, CarParts carParts, ProfileManager profileManager, ControlsHelper controls, Camera guiCamera, ProfilePlayerCar playerCar)
        {
            // Android input is required in every mode, since later code uses ControllerAndroid in
            // each of them.
            if (ControllerAndroid == null) throw new MissingComponentException("Missing component: CarInputAndroid");

            _transform = transform;
            _gameManager = gameManager;
            _carPrefab = carPrefab;
            _carParts = carParts;
            _profileManager = profileManager;
            _playerCar = playerCar;
            // The calibration depends on the player car and must exist before the wheels below,
            // which need its radii.
            _calibration = carPrefab.Calibration.GetCarCalibration(_playerCar);

            // initialize wheels
            _carWheelTurnFL = InitializeWheel(_carParts.Wheels.FL.Wheel, _calibration.WheelRadius);
            _carWheelTurnFR = InitializeWheel(_carParts.Wheels.FR.Wheel, _calibration.WheelRadius);
            _carWheelFL = InitializeWheel(_carParts.Wheels.FL.Rotation, _calibration.WheelRadius);
            _carWheelFR = InitializeWheel(_carParts.Wheels.FR.Rotation, _calibration.WheelRadius);
            // The rear wheels fall back to the front radius when WheelRadiusRear is not positive.
            _carWheelRL = InitializeWheel(_carParts.Wheels.RL.Rotation, _calibration.WheelRadiusRear > 0 ? _calibration.WheelRadiusRear : _calibration.WheelRadius);
            _carWheelRR = InitializeWheel(_carParts.Wheels.RR.Rotation, _calibration.WheelRadiusRear > 0 ? _calibration.WheelRadiusRear : _calibration.WheelRadius);

            // initialize mirrors
            _carMirrorL = InitializeMirror(_carParts.Mirrors.LeftMirror);
            _carMirrorR = InitializeMirror(_carParts.Mirrors.RightMirror);

            _frontVector = GetAxisVector(_carPrefab.Orientation.Front);
            _upVector = GetAxisVector(_carPrefab.Orientation.Up);

            _actionShiftGearsSound = _carParts.Sounds.ShiftGearBackward != null && _carParts.Sounds.ShiftGearForward != null;

            _cameraDamping = CameraController.RotationDamping;

            // ApplySteering later overwrites the x of this position every physics step.
            _carParts.PivotPoint.localPosition = _calibration.PivotPointPosition;

            rigidbody.mass = _carPrefab.DataSheet.Mass;

            ControllerAndroid.Initialize(_profileManager.Options, controls, guiCamera);
            CameraController.Initialize(controls, guiCamera);

            // Read after ControllerAndroid.Initialize, so the maximum reflects whatever that call
            // set.
            _maxSteeringWheelGravity = ControllerAndroid.SteeringGravity;

            // normalize engine sounds
            _carParts.Sounds.Engine.volume = 0.5f;
            // Starts from the static calibration pitch. UpdateCarParts then uses the upgraded
            // calibration's range.
            _carParts.Sounds.Engine.pitch = _carPrefab.Calibration.Static.EngineSoundPitchMin;

            // Set last, so Update, FixedUpdate and collisions stay inert until every field above
            // is assigned.
            Initialized = true;
        }

        public void Reset(SerialCar serialCar, SerialWinningConditions winningConditions)
        {
            _userInput = new InputHelper();
            _userInputLast = new InputHelper();
            // GetInput_Android, GetInput_PC and GetInput_Mixed read these conditions every frame.
            _winningConditions = winningConditions;
            LevelDistance = 0;
            Speed = 0;

            _carParts.RotatableBody.localRotation = Quaternion.Euler(Vector3.zero);

            // Without a serial car, the position, rotation, Direction and camera keep their
            // previous values.
            if (serialCar != null)
            {
                _transform.localPosition = serialCar.Position;
                _transform.localRotation = Quaternion.Euler(serialCar.Rotation);
                Direction = serialCar.CarDirection == SerialCar.CarDirectionType.Forward ? 1 : -1;
                CameraController.CarDirection = Direction;
                CameraController.Reset();
            }

            // Centres the on-screen steering control so the first frame after Reset reads no
            // steering.
            ControllerAndroid.Rotation = 0;

            UserInterfaceHelper.Managers.AppGameGui.Controls.RefreshSteeringWheel(0);
            UserInterfaceHelper.Managers.AppGameGui.Controls.RefreshPedals(_userInput.Accelerate, _userInput.Brake);
            UserInterfaceHelper.Managers.AppGameGui.Controls.RefreshGears(Direction);

            if (_carMirrorL != null) _carMirrorL.ResetMirror();
            if (_carMirrorR != null) _carMirrorR.ResetMirror();

            UpdateLights();
        }

        #endregion

        #region private methods

        private void GetInput()
        {
            switch (ControllerType)
            {
                case CarControllerType.PC:
                    GetInput_PC();
                    break;
                case CarControllerType.Android:
                    GetInput_Android();
                    break;
                case CarControllerType.Mix:
                    GetInput_Mixed();
                    break;
                default:
                    // Any value outside the three defined modes throws here every frame.
                    throw new ArgumentOutOfRangeException();
            }

            UserInterfaceHelper.Managers.AppGameGui.Controls.RefreshPedals(_userInput.Accelerate, _userInput.Brake);
            // Shows the speed-damped steer, not the raw input.
            UserInterfaceHelper.Managers.AppGameGui.Controls.RefreshSteeringWheel(_userInput.Steer * ControllerAndroid.MaxRotation);
        }

        private void GetInput_Android()
        {
            if (_profileManager.Options.Controls.TiltSteering)
                _userInput.Steer = Mathf.Clamp(Input.acceleration.x * 4, -1, 1);
            else
                _userInput.Steer = ControllerAndroid.Rotation / ControllerAndroid.MaxRotation;

            if (Speed > 10)
                _userInput.Steer *= Mathf.Clamp(1 - (Speed - 10) / 40 * 0.3f, 0.7f, 1);
            _userInput.Accelerate = ControllerAndroid.Accelerate ? _calibration.AccelerationCurve.Evaluate(ControllerAndroid.Acceleration) : 0;
            // The on-screen brake is all or nothing.
            _userInput.Brake = ControllerAndroid.Brake && _winningConditions.CanBrake ? 1 : 0;
            _userInput.ShiftGears = ControllerAndroid.ShiftGears && _winningConditions.CanShiftGears;

            _userInput.IsBraking = _userInput.Brake > 0;
            _userInput.IsAccelerating = _userInput.Accelerate > 0 && !_userInput.IsBraking;

            if (_userInput.IsAccelerating) OnAccelerated();
            if (_userInput.IsBraking) OnBraked();
            if (_userInput.ShiftGears) OnShiftedGears();
        }

        private void GetInput_PC()
        {
            _userInput.Steer = Input.GetAxis("Horizontal");
            var speedLimitBeginning = 10;
            if (Speed > speedLimitBeginning)
                _userInput.Steer *= Mathf.Clamp(1 - (Speed - speedLimitBeginning) / 40 * 0.3f, 0.7f, 1);
            _userInput.Accelerate = _calibration.AccelerationCurve.Evaluate(Input.GetAxis("Accelerate"));
            // When braking is not allowed, Brake keeps its previous value, which Reset sets to 0.
            if (_winningConditions.CanBrake) _userInput.Brake = Input.GetAxis("Brake");
            if (_winningConditions.CanShiftGears) _userInput.ShiftGears = Input.GetButtonDown("Shifter");

            _userInput.IsBraking = _userInput.Brake > 0;
            _userInput.IsAccelerating = _userInput.Accelerate > 0 && !_userInput.IsBraking;

            if (_userInput.IsAccelerating) OnAccelerated();
            if (_userInput.IsBraking) OnBraked();
            if (_userInput.ShiftGears) OnShiftedGears();
        }

        private void GetInput_Mixed()
        {
            _userInput.Steer = Input.GetAxis("Horizontal");
            // The keyboard axis takes priority. The on-screen wheel is used only when the axis is
            // exactly 0.
            if (_userInput.Steer == 0)
                _userInput.Steer = ControllerAndroid.Rotation / ControllerAndroid.MaxRotation;
            var speedLimitBeginning = 10;
            if (Speed > speedLimitBeginning)
                _userInput.Steer *= Mathf.Clamp(1 - (Speed - speedLimitBeginning) / 40 * 0.3f, 0.7f, 1);
            _userInput.Accelerate = ControllerAndroid.Accelerate
                                        ? _calibration.AccelerationCurve.Evaluate(ControllerAndroid.Acceleration)
                                        : _calibration.AccelerationCurve.Evaluate(Input.GetAxis("Accelerate"));
            // The on-screen brake, when pressed, overrides the keyboard axis with full braking.
            if (_winningConditions.CanBrake) _userInput.Brake = ControllerAndroid.Brake ? 1 : Input.GetAxis("Brake");
            if (_winningConditions.CanShiftGears)
                _userInput.ShiftGears = ControllerAndroid.ShiftGears || Input.GetButtonDown("Shifter");

            _userInput.IsBraking = _userInput.Brake > 0;
            _userInput.IsAccelerating = _userInput.Accelerate > 0 && !_userInput.IsBraking;

            if (_userInput.IsAccelerating) OnAccelerated();
            if (_userInput.IsBraking) OnBraked();
            if (_userInput.ShiftGears) OnShiftedGears();
        }

        private void UpdateCarParts()
        {
            // Volume runs from 0.5 at rest to 1 at MaxSpeed, and pitch rises linearly between the
            // calibrated minimum and maximum. At half MaxSpeed the volume is 0.75.
            _carParts.Sounds.Engine.volume = Speed / _calibration.MaxSpeed * 0.5f + 0.5f;
            _carParts.Sounds.Engine.pitch = Speed/_calibration.MaxSpeed*(_calibration.EngineSoundPitchMax-_calibration.EngineSoundPitchMin) +_calibration.EngineSoundPitchMin;
            // Reacts only on the rising edge, so holding the input shifts once.
            if (_userInput.ShiftGears && !_userInputLast.ShiftGears)
            {
                // Direction flips only when nearly stopped. Otherwise only the grind sound plays
                // and the gear is unchanged.
                if (Speed < 1)
                {
                    Direction *= -1;
                    CameraController.CarDirection = Direction;
                    UserInterfaceHelper.Managers.AppGameGui.Controls.RefreshGears(Direction);

                    if (_actionShiftGearsSound)
                    {
                        if (Direction < 0)
                            _carParts.Sounds.ShiftGearBackward.Play();
                        else
                            _carParts.Sounds.ShiftGearForward.Play();
                    }
                }
                else
                {
                    _carParts.Sounds.ShiftGearGrind.Play();
                }
            }

            if (_carParts.RotatableBody != null)
            {
                float angle = 0;

                // Braking pitches the body by Brake times the calibrated angle, using the
                // accelerate angle when reversing. Braking at rest gives no pitch.
                if (_userInput.IsBraking)
                {
                    if (Speed > 0)
                    {
                        angle = _userInput.Brake;
                        if (Direction > 0)
                            angle *= _calibration.BodyRotationOnBrake;
                        else
                            angle *= _calibration.BodyRotationOnAccelerate;
                    }
                }
                else if (_userInput.IsAccelerating)
                {
                    angle = _userInput.Accelerate;
                    if (Direction > 0)
                    {
                        angle *= _calibration.BodyRotationOnAccelerate;
                        // The pitch fades as speed nears its maximum. Full pedal at half MaxSpeed
                        // gives half of BodyRotationOnAccelerate.
                        angle *= 1 - (Speed / _calibration.MaxSpeed);
                    }
                    else
                    {
                        angle *= _calibration.BodyRotationOnBrake;
                        angle *= 1 - (Speed / _calibration.MaxReverseSpeed);
                    }
                }

                var bodyRotation = new Vector3(angle,
                                               _carParts.RotatableBody.localEulerAngles.y,
                                               _carParts.RotatableBody.localEulerAngles.z);
                var rotateArgs = new Hashtable();
                rotateArgs.Add("rotation", bodyRotation);
                rotateArgs.Add("islocal", true);
                rotateArgs.Add("time", 0.9f);
                // Called every frame, so iTween eases toward the target pitch over 0.9 seconds
                // while keeping y and z.
                iTween.RotateUpdate(_carParts.RotatableBody.gameObject, rotateArgs);
            }

            // With the old model, the wheel yaw angles computed in ApplySteering during
            // FixedUpdate are applied here.
            if (!NewSteering)
            {
                if (_carWheelTurnFL != null) _carWheelTurnFL.UpdateWheelTurning(_wheelAngleFL);
                if (_carWheelTurnFR != null) _carWheelTurnFR.UpdateWheelTurning(_wheelAngleFR);
            }

            // Lights refresh only when the braking state changes or a shift is requested. This
            // runs after the direction flip above, so the reverse lights match it.
            if (_userInput.IsBraking != _userInputLast.IsBraking || _userInput.ShiftGears)
            {
                UpdateLights();
            }
        }

        private void UpdateLights()
        {
            _carParts.Lights.StopLightsOn.SetActive(_userInput.IsBraking);
            _carParts.Lights.StopLightsOff.SetActive(!_userInput.IsBraking);
            _carParts.Lights.ReverseLightsOn.SetActive(Direction < 0);
            _carParts.Lights.ReverseLightsOff.SetActive(Direction > 0);
        }

        private void CalculateSpeed()
        {
            if (_userInput.IsBraking)
            {
                // Braking lowers speed by Brake × BrakingPower × deltaTime. Inside FixedUpdate,
                // Time.deltaTime returns the fixed step.
                if (Speed > 0)
                {
                    Speed -= _userInput.Brake * _calibration.BrakingPower * Time.deltaTime;
                }
            }
            else if (_userInput.IsAccelerating)
            {
                // The cap scales with the pedal, so MaxSpeed 100 at half pedal caps speed at 50.
                var maxSpeed = (Direction > 0 ? _calibration.MaxSpeed : _calibration.MaxReverseSpeed) * _userInput.Accelerate;
                if (Speed < maxSpeed)
                {
                    Speed += _userInput.Accelerate *  _calibration.AccelerationPower * Time.deltaTime;
                    if (Speed > maxSpeed) Speed = maxSpeed;
                }

                // Easing off the pedal lowers the cap, and drag then pulls the speed down toward
                // it.
                if (Speed > maxSpeed)
                {
                    Speed -= _calibration.DragPower * Time.deltaTime;
                }
            }
            else
            {
                if (Speed > 0)
                {
                    Speed -= _calibration.DragPower * Time.deltaTime;
                    // Coasting snaps speeds below 0.1 to zero.
                    if (Speed < 0.1) Speed = 0;
                }
            }

            if (Speed < 0) Speed = 0;
        }

        /// <summary>
        /// The outer and inner front wheels turn by their own calibrated maxima. The car then
        /// rotates around a centre beside the outer rear wheel.
        /// </summary>
        private void ApplySteering2(Transform frontOuter, Transform frontInner, Transform rearOuter, CarWheel wheelOuter, CarWheel wheelInner)
        {
            if (wheelOuter != null)
                wheelOuter.UpdateWheelTurning(_calibration.OuterWheelMaxAngle * _userInput.Steer);

            if (wheelInner != null)
                wheelInner.UpdateWheelTurning(_calibration.InnerWheelMaxAngle * _userInput.Steer);

            // The radius is wheelbase / tan(outer angle × steer), with the angle enlarged by 1.1
            // in reverse. Wheelbase 2.5 at 30° gives about 4.33. The sign follows steer, so the
            // centre moves to the turning side.
            _bokB = _carPrefab.DataSheet.Wheelbase / Mathf.Tan(_calibration.OuterWheelMaxAngle * _userInput.Steer*Mathf.Deg2Rad*(Direction < 0 ? 1.1f : 1));
            _srodekObrotu = rearOuter.position + rearOuter.right * _bokB;

             _odcinekDrogi = Speed * kmh2ms * Time.deltaTime;
            LevelDistance += _odcinekDrogi;

            // The arc length over the radius gives the turn angle, so 0.1 over 4.33 is about
            // 1.32°. With no steer, tan 0 would make the radius infinite, so the car simply
            // translates.
            if (_userInput.Steer > 0 || _userInput.Steer < 0)
                _transform.RotateAround(_srodekObrotu, _upVector, _odcinekDrogi * Direction / _bokB * Mathf.Rad2Deg);
            else
                _transform.Translate(_frontVector * _odcinekDrogi * Direction);
        }

        private void ApplySteering()
        {
            // Speed is converted with kmh2ms and multiplied by the step time to get this step's
            // distance.
            var drivenDistance = Speed * kmh2ms * Time.deltaTime;
            LevelDistance += drivenDistance;
            _transform.Translate(_frontVector * (drivenDistance * Direction));
            // The turn angle is proportional to Speed and the step count, not to deltaTime. It is
            // taken around the pivot placed on the previous step, because the pivot moves below.
            _transform.RotateAround(_carParts.PivotPoint.position,
                                    _upVector,
                                    _userInput.Steer * _calibration.OuterWheelMaxAngle * Mathf.Deg2Rad * Speed * Direction * _calibration.MaxAngleTurningCalibration *
                                    (Direction < 0 ? _calibration.ReversedTurnCalibration : 1));

            // Stored for UpdateCarParts to apply during Update, with the inner and outer maxima
            // chosen the same way as in ApplySteering2.
            _wheelAngleFL = (_userInput.Steer < 0 ? _calibration.InnerWheelMaxAngle : _calibration.OuterWheelMaxAngle) * _userInput.Steer;
            _wheelAngleFR = (_userInput.Steer > 0 ? _calibration.InnerWheelMaxAngle : _calibration.OuterWheelMaxAngle) * _userInput.Steer;

            _carParts.PivotPoint.localPosition = new Vector3(_carPrefab.DataSheet.TrackRear * 0.5f * _userInput.Steer,
                                                             _carParts.PivotPoint.localPosition.y,
                                                             _carParts.PivotPoint.localPosition.z);
        }

        /// <summary>
        /// Returns null for a missing transform, which is why callers null-check the wheels.
        /// Otherwise it adds a new CarWheel component each time it is called.
        /// </summary>
        private CarWheel InitializeWheel(Transform wheel, float radius)
        {
            if (wheel == null) return null;
            var carWheel = (CarWheel) wheel.gameObject.AddComponent(typeof (CarWheel));
            carWheel.InitializeWheel(_carPrefab.Orientation.WheelTurn, _carPrefab.Orientation.WheelRotate, radius);
            return carWheel;
        }

        /// <summary>
        /// Returns null for a missing mirror. Otherwise it attaches and initialises a CarMirror
        /// relative to the mirrors' parent.
        /// </summary>
        private CarMirror InitializeMirror(GameObject mirror)
        {
            if (mirror == null) return null;
            var carMirror = (CarMirror) mirror.AddComponent(typeof (CarMirror));
            carMirror.InitializeMirror(_gameManager, _carParts.Mirrors.Parent.transform);
            return carMirror;
        }

        #endregion

        #region flashback methods

        /// <summary>
        /// Reads every wheel and mirror wrapper without null checks, so it expects Initialize to
        /// have created all of them.
        /// </summary>
        public CarFlashback MaintainFlashback()
        {
            return new CarFlashback
                   {
                       Distance = LevelDistance,
                       Position = _transform.localPosition,
                       Rotation = _transform.localRotation,
                       SteerLeft = _carWheelTurnFL.Rotation,
                       SteerRight = _carWheelTurnFR.Rotation,
                       FrontLeftWheel = _carWheelFL.Rotation,
                       FrontRightWheel = _carWheelFR.Rotation,
                       RearLeftWheel = _carWheelRL.Rotation,
                       RearRightWheel = _carWheelRR.Rotation,
                       LeftMirrorBroken = _carMirrorL.Broken,
                       LeftMirrorPosition = _carMirrorL.Position,
                       LeftMirrorRotation = _carMirrorL.Rotation,
                       RightMirrorBroken = _carMirrorR.Broken,
                       RightMirrorPosition = _carMirrorR.Position,
                       RightMirrorRotation = _carMirrorR.Rotation
                   };
        }

        /// <summary>
        /// Very high damping and parenting the camera to the car make it follow the restored poses
        /// rigidly during playback.
        /// </summary>
        public void FlashbackStart()
        {
            _carMirrorL.FlashbackStart();
            _carMirrorR.FlashbackStart();
            CameraController.RotationDamping = 1000;
            CameraController.FlashbackMode = true;
            CameraController.transform.parent = _transform;
            _carParts.Sounds.Engine.Stop();
        }

        /// <summary>
        /// Applies one snapshot from MaintainFlashback. It is meant to be called between
        /// FlashbackStart and FlashbackFinish.
        /// </summary>
        public void Flashback(CarFlashback fb)
        {
            LevelDistance = fb.Distance;
            _transform.localPosition = fb.Position;
            _transform.localRotation = fb.Rotation;
            _carWheelTurnFL.Rotation = fb.SteerLeft;
            _carWheelTurnFR.Rotation = fb.SteerRight;
            _carWheelFL.Rotation = fb.FrontLeftWheel;
            _carWheelFR.Rotation = fb.FrontRightWheel;
            _carWheelRL.Rotation = fb.RearLeftWheel;
            _carWheelRR.Rotation = fb.RearRightWheel;
            _carMirrorL.Flashback(fb.LeftMirrorPosition, fb.LeftMirrorRotation, fb.LeftMirrorBroken);
            _carMirrorR.Flashback(fb.RightMirrorPosition, fb.RightMirrorRotation, fb.RightMirrorBroken);
        }

        /// <summary>
        /// Undoes FlashbackStart by restoring the saved damping, detaching the camera and
        /// restarting the engine sound.
        /// </summary>
        public void FlashbackFinish()
        {
            _carMirrorL.FlashbackFinish();
            _carMirrorR.FlashbackFinish();

            CameraController.RotationDamping = _cameraDamping;
            CameraController.FlashbackMode = false;
            CameraController.transform.parent = null;
            _carParts.Sounds.Engine.Play();
        }

        #endregion

        #region callbacks

        /// <summary>
        /// Raised every frame the input is held, not only when it changes.
        /// </summary>
        public event EventHandler Accelerated;
        public event EventHandler Braked;
        public event EventHandler ShiftedGears;

        private void OnAccelerated()
        {
            if (Accelerated != null)
                Accelerated(this, new EventArgs());
        }

        private void OnBraked()
        {
            if (Braked != null)
                Braked(this, new EventArgs());
        }

        private void OnShiftedGears()
        {
            if (ShiftedGears != null)
                ShiftedGears(this, new EventArgs());
        }

        #endregion
    }
}
