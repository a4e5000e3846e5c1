/*
 * Follows a car with a camera. After Initialize supplies the GUI camera and the control helper,
 * Update reads touches that hit TouchLook objects: one finger drags free look, and two fingers
 * pinch Distance. It also reads the camera icon control, which picks a fixed view or, on a quick
 * tap, a top view; views and CarDirection set StartAngle, the yaw and pitch offsets from Target.
 * FixedUpdate raycasts from Target toward the camera to pull it in front of obstacles and eases it
 * to the orbit position; in FlashbackMode it places the camera from StartAngle alone, relative to
 * its parent.
 */
using Base;
using UnityEngine;
using UserInterface.Dragging;

namespace Cameras
{
    public class CameraSmoothFollow : BaseBehaviour
    {
        public Transform Target;

        public Vector2 StartAngle;
        public float Distance;
        public float RotationDamping;
        public float CameraHeight;

        public float SpeedX = -17;
        public float SpeedY = -8;
        public float SpeedZ = -10;
        public float LimitMinY = 10;
        public float LimitMaxY = 80;
        public float LimitMinZ = 2;
        public float LimitMaxZ = 10;

        /// <summary>
        /// Assigned in Initialize from the controls; its Active flag and Position drive view
        /// selection in Update.
        /// </summary>
        public InputReciever CameraIcon;

        public bool FlashbackMode;

        private int _carDirection = 1;
        private UserInterface.ControlsHelper _controls;
        /// <summary>
        /// Finger spacing from the previous frame; -100000 means no sample yet, so the first
        /// two-finger frame only records the spacing.
        /// </summary>
        private float _zoomValue = -100000f;

        /// <summary>
        /// Captured in Start; Reset and the fixed views restore the pitch from it.
        /// </summary>
        private Vector2 _startAngleBackup = Vector2.zero;
        private Transform _transform;

        #region Current camera

        private CameraViewType _cameraView;
        private bool _freeLook;
        private bool _zoom;

        #endregion

        private bool _initialized;
        /// <summary>
        /// Set once the icon is pushed to a direction, so releasing it does not also count as a tap
        /// for the top view.
        /// </summary>
        private bool _cancelTop;
        /// <summary>
        /// Time.time when the icon became active; 0 means no press in progress.
        /// </summary>
        private float _cameraTopTime;

        public Camera Camera2d;

        /// <summary>
        /// Distance after the obstacle raycast in FixedUpdate; the user-set Distance itself is not
        /// shortened.
        /// </summary>
        private float _calcDistance;

        public LayerMask FreeLookLayer;
        public LayerMask CollisionLayers;

        /// <summary>
        /// The icon sprite is shown while the icon is held and hidden on release or on a view
        /// change.
        /// </summary>
        private GameObject _cameraIconObject;

        /// <summary>
        /// Value increased: -1, Value decreased: 1
        /// </summary>
        public int CarDirection
        {
            get { return _carDirection; }
            set
            {
                // Setting the value reapplies the current view with directionChange true, so Back,
                // Front and FreeLook also flip their yaw for reverse.
                _carDirection = value;
                UpdateAngleModificator(true);
            }
        }

        private enum CameraViewType
        {
            Back,
            Front,
            Left,
            Right,
            FreeLook,
            Top
        }

        // Use this for initialization
        private void Start()
        {
            _transform = transform;
            _startAngleBackup = StartAngle;
        }

        // Update is called once per frame
        private void Update()
        {
            // Returns until Initialize has run, because Camera2d, CameraIcon and the icon object
            // come from it.
            if (!_initialized)
            {
                return;
            }

            //  Cameras detecting ------------------------------------------------------------------------
            var usedTouches = new System.Collections.Generic.List<Touch>();

            int touchCount = Input.touchCount;

            if (touchCount > 0)
            {
                for (int i = 0; i < touchCount; ++i)
                {
                    Touch touch = Input.touches[i];
                    
                    var camTouchHit = new RaycastHit();

                    var fingerPos = new Vector3(touch.position.x, touch.position.y, 0);
                    var ray = Camera2d.ScreenPointToRay(fingerPos);

                    // Casts up to 250 units along the GUI camera ray, masked by FreeLookLayer;
                    // only TouchLook-tagged hits count, so touches on other controls are ignored.
                    if (Physics.Raycast(ray, out camTouchHit, 250, FreeLookLayer))
                    {
                        if (camTouchHit.collider.gameObject.tag == "TouchLook")
                        {
                            usedTouches.Add(touch);
                        }
                    }
                }
            }

            //  end Cameras detecting ------------------------------------------------------------------------

            if (usedTouches.Count == 1)
            {
                // With exactly one look touch, Began starts free look and Ended stops it; on other
                // phases the previous state holds.
                Touch touch = usedTouches[0];

                if (touch.phase == TouchPhase.Began)
                {
                    _freeLook = true;
                }

                else if (touch.phase == TouchPhase.Ended)
                {
                    _freeLook = false;
                }

                if (_freeLook)
                {
                    // Dragging also switches the view to FreeLook, so later CarDirection changes
                    // follow the FreeLook rule.
                    StartAngle += new Vector2(-touch.deltaPosition.x*SpeedX, touch.deltaPosition.y*SpeedY)*Time.deltaTime;
                    StartAngle.y = Mathf.Clamp(StartAngle.y, LimitMinY, LimitMaxY);

                    _cameraView = CameraViewType.FreeLook;
                }
            }

            else if (usedTouches.Count == 2)
            {
                Touch touch1 = usedTouches[0];
                Touch touch2 = usedTouches[1];

                // Zooms only while both fingers are Began or Moved; a stationary or lifted finger
                // clears the sample so the next pinch does not jump.
                if ((touch1.phase == TouchPhase.Began || touch1.phase == TouchPhase.Moved) &&
                    (touch2.phase == TouchPhase.Began || touch2.phase == TouchPhase.Moved))
                {
                    _zoom = true;
                }

                else
                {
                    _zoom = false;
                    _zoomValue = -100000;
                }

                if (_zoom)
                {
                    float distance = Vector2.Distance(touch1.position, touch2.position);

                    if (_zoomValue > -100000)
                    {
                        // With SpeedZ -10 and timeScale 1, fingers spreading from 100 to 110
                        // pixels give (100 - 110) × 1 × -10 = 100, which pushes Distance to
                        // LimitMaxZ; pinching in shrinks it. At timeScale 0 zooming stops.
                        float del = (_zoomValue - distance)*Time.timeScale*SpeedZ;

                        Distance += del;
                        Distance = Mathf.Clamp(Distance, LimitMinZ, LimitMaxZ);
                    }

                    _zoomValue = distance;
                }
            }

            if (!CameraIcon.Active)
            {
                // A release counts as a tap for the top view only if the icon was pressed, held
                // for under 0.3 seconds and never pushed to a direction.
                if (!_cancelTop && _cameraTopTime > 0 && Time.time - _cameraTopTime < 0.3f)
                {
                    _cameraView = CameraViewType.Top;
                    UpdateAngleModificator(false);
                }

                // Cleared on every inactive frame, so the next press starts fresh.
                _cancelTop = false;
                _cameraTopTime = 0;

                if (_cameraIconObject.activeSelf)
                {
                    _cameraIconObject.SetActive(false);
                }
            }

            else
            {
                var startedView = _cameraView;

                _cameraIconObject.SetActive(true);

                // Records only the first active frame, so the 0.3-second tap test is measured from
                // the press.
                if (_cameraTopTime <= 0)
                {
                    _cameraTopTime = Time.time;
                }

                // Vertical thresholds are ±0.6 and horizontal ones ±0.9; horizontal is checked
                // second, so a diagonal past both picks Left or Right.
                if (CameraIcon.Position.y >= 0.6f)
                {
                    _cameraView = CameraViewType.Front;
                    _cancelTop = true;
                    CameraIcon.InputEnd();
                }

                else if (CameraIcon.Position.y <= -0.6)
                {
                    _cameraView = CameraViewType.Back;
                    _cancelTop = true;
                    CameraIcon.InputEnd();
                }

                if (CameraIcon.Position.x >= 0.9f)
                {
                    _cameraView = CameraViewType.Left;
                    _cancelTop = true;
                    CameraIcon.InputEnd();
                }

                else if (CameraIcon.Position.x <= -0.9f)
                {
                    _cameraView = CameraViewType.Right;
                    _cancelTop = true;
                    CameraIcon.InputEnd();
                }

                // Angles are applied only when the view actually changes, and the timer reset
                // keeps the later release from counting as a tap.
                if (startedView != _cameraView)
                {
                    _cameraTopTime = 0;
                    _cameraIconObject.SetActive(false);
                    UpdateAngleModificator(false);
                }
            }
        }

        //Lepsze miejsce na camerę
        private void FixedUpdate()
        {
            if (Target == null)
            {
                return;
            }

            // Starts each physics step from the full Distance, so the camera moves back out once
            // the obstacle is gone.
            _calcDistance = Distance;

            var raycastHit = new RaycastHit();
            Vector3 carPos = Target.position + new Vector3(0, CameraHeight, 0);

            Debug.DrawRay(carPos, _transform.position - carPos, Color.red);

            // Casts from the raised target pivot toward the camera's current position; with
            // Distance 6, a wall 3 units away puts the camera 3 units out.
            if (Physics.Raycast(carPos, _transform.position - carPos, out raycastHit, Distance, CollisionLayers))
            {
                _calcDistance = raycastHit.distance;
            }

            // Flashback ignores Target: rotation comes only from StartAngle, and the position is
            // relative to the parent, without easing.
            if (FlashbackMode)
            {
                float mY = ToEulerAngle(StartAngle.y);
                float mX = ToEulerAngle(StartAngle.x);

                var q = Quaternion.Euler(mY, mX, 0);
                _transform.localRotation = q;
                _transform.localPosition = q*new Vector3(0, 0, -_calcDistance) + new Vector3(0, CameraHeight, 0);
            }

            else
            {
                #region Calculate final angles

                float pitch = Target.eulerAngles.x + StartAngle.y;
                float yaw = Target.eulerAngles.y + StartAngle.x;

                float fixedX = ToEulerAngle(pitch);
                float fixedY = ToEulerAngle(yaw);

                // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the easing
                // rate follows the physics rate rather than the frame rate.
                float x = Mathf.LerpAngle(_transform.eulerAngles.x, fixedX, RotationDamping*Time.deltaTime);
                float y = Mathf.LerpAngle(_transform.eulerAngles.y, fixedY, RotationDamping*Time.deltaTime);

                var finalRotation = Quaternion.Euler(x, y, 0);

                #endregion

                _transform.localRotation = finalRotation;
                _transform.localPosition = finalRotation*new Vector3(0, 0, -_calcDistance) + Target.position +
                                           new Vector3(0, CameraHeight, 0);
            }
        }

        /// <summary>
        /// Must run before Update does anything; it also resubscribes to OnRefreshedInvertedLayout
        /// so CameraIcon and its sprite follow the controls when the layout is rebuilt.
        /// </summary>
        public void Initialize(UserInterface.ControlsHelper controls, Camera guiCamera)
        {
            _controls = controls;
            Camera2d = guiCamera;

            CameraIcon = _controls.Camera;
            _cameraIconObject = CameraIcon.Sprite2.gameObject;


            _controls.OnRefreshedInvertedLayout += () =>
            {
                CameraIcon = _controls.Camera;
                _cameraIconObject = CameraIcon.Sprite2.gameObject;
            };

            _initialized = true;
        }

        /// <summary>
        /// Restores the angles captured in Start, then sets yaw 0 when CarDirection is positive and
        /// 180 otherwise.
        /// </summary>
        public void Reset()
        {
            StartAngle = _startAngleBackup;
            StartAngle.x = CarDirection > 0 ? 0 : 180;
        }

        /// <summary>
        /// Sets StartAngle for the current view. When directionChange is false, Back, Front and
        /// FreeLook ignore CarDirection, while Left, Right and Top always use it: Left gives yaw
        /// 290 forward and 250 in reverse.
        /// </summary>
        private void UpdateAngleModificator(bool directionChange)
        {
            switch (_cameraView)
            {
                case CameraViewType.FreeLook:
                    StartAngle.x = directionChange && CarDirection < 0 ? 180 : 0;
                    break;

                case CameraViewType.Back:
                    StartAngle.y = _startAngleBackup.y;
                    StartAngle.x = directionChange && CarDirection < 0 ? 180 : 0;
                    break;

                case CameraViewType.Front:
                    StartAngle.y = _startAngleBackup.y;
                    StartAngle.x = directionChange && CarDirection < 0 ? 0 : 180;
                    break;

                case CameraViewType.Left:
                    StartAngle.y = _startAngleBackup.y;
                    StartAngle.x = CarDirection < 0 ? 250 : 290;
                    break;

                case CameraViewType.Right:
                    StartAngle.y = _startAngleBackup.y;
                    StartAngle.x = CarDirection < 0 ? 110 : 70;
                    break;

                case CameraViewType.Top:
                    // Sets a pitch offset of 80 directly, bypassing the clamp that drags apply.
                    StartAngle.y = 80;
                    StartAngle.x = CarDirection < 0 ? 180 : 0;
                    break;

                default:
                    // Reached only for a value outside the six views.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
