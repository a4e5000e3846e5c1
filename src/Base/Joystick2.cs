using UnityEngine;

namespace Base
{
    /// <summary>
    /// Runs in edit mode too, so the component's members can execute outside play mode.
    /// </summary>
    [ExecuteInEditMode]

    public class Joystick2 : BaseBehaviour
    {
        // Inspector
        public string InspectorName;

        //-------------------------------------------------------------------------
        // Camera settings
        //-------------------------------------------------------------------------
        public Camera Camera2d;

        //-------------------------------------------------------------------------
        // Joystick settings
        //-------------------------------------------------------------------------
        public UISprite GuiSprite;

        public bool ActivateOnPress;

        public bool UseDeadZone;
        public Vector2 DeadZone = Vector2.zero;
        public bool Normalize;

        //-------------------------------------------------------------------------
        // Public variables (read-only)
        //-------------------------------------------------------------------------
        public Rect TouchZone { get; private set; }
        /// <summary>
        /// Last position of a touch that fell inside TouchZone; it keeps its value after the finger
        /// lifts.
        /// </summary>
        public Vector2 ScreenTouch { get; private set; }

        public Vector2 Center { get { return TouchZone.center; } }

        public int TapCount;

        /// <summary>
        /// Each axis is in -1..1: the finger's offset from where it went down, divided by half the
        /// zone's width or height.
        /// </summary>
        public Vector2 Position { get { return _position; } }

        //-------------------------------------------------------------------------
        private static Joystick2[] _joysticks;
        /// <summary>
        /// Shared by every Joystick2, so one instance clearing it makes the next Update_OLD rebuild
        /// the list for all of them.
        /// </summary>
        private static bool _enumeratedJoysticks;
        /// <summary>
        /// Seconds after a first tap during which further new touches add to TapCount instead of
        /// restarting it at 1.
        /// </summary>
        private static float _tapTimeDelta = 0.3f;

        /// <summary>
        /// -1 means no finger is latched; any other value is the Touch.fingerId driving this
        /// joystick.
        /// </summary>
        private int _lastFingerId = -1;
        private Vector2 _position;
        private float _tapTimeWindow;
        private Vector2 _fingerDownPos;
        private bool _active;

        //-------------------------------------------------------------------------
        // Disable the joystick so it snaps back to its original place
        //-------------------------------------------------------------------------
        public void Disable_OLD()
        {
            gameObject.SetActive(false);
            // Forces the shared joystick list to be rebuilt, so the deactivated instance can be
            // left out of finger latching.
            _enumeratedJoysticks = false;
            _active = false;
        }

        //-------------------------------------------------------------------------
        // Reset the joystick
        //-------------------------------------------------------------------------
        public void ResetJoystick()
        {
            // Release the finger control and set the joystick to its original place
            _lastFingerId = -1;
            _position = Vector2.zero;
            _fingerDownPos = Vector2.zero;
        }

        //-------------------------------------------------------------------------
        // Is the finger dragging this joystick?
        //-------------------------------------------------------------------------
        public bool IsFingerDown()
        {
            // With ActivateOnPress, a latched finger only counts once a press has landed on
            // GuiSprite.
            if (ActivateOnPress && !_active)
            {
                return false;
            }

            return (_lastFingerId != -1);
        }

        /// <summary>
        /// Called by the joystick that just latched fingerId, so one finger never drives two
        /// joysticks.
        /// </summary>
        public void LatchedFinger(int fingerId)
        {
            // If another joystick has latched this finger, then we must release it
            if (_lastFingerId == fingerId)
            {
                ResetJoystick();
            }
        }

        public void Deactivate_OLD()
        {
            _active = false;
        }



        //-------------------------------------------------------------------------
        // Update the joystick from touch input. We allow multi-touch so that
        // more than one joystick can be used simultaneously.
        //-------------------------------------------------------------------------
        private void Update_OLD()
        {
            // FindObjectsOfType is slow, so the list is built once and reused until a Disable_OLD
            // call clears the flag.
            if (!_enumeratedJoysticks)
            {
                _joysticks = FindObjectsOfType(typeof(Joystick2)) as Joystick2[];
                _enumeratedJoysticks = true;
            }

            int count = Input.touchCount;

            // Maintain tap timer
            if (_tapTimeWindow > 0)
            {
                // While the window runs, new touches add taps; once it reaches zero, the count
                // drops back to zero.
                _tapTimeWindow -= Time.deltaTime;
            }
            else
            {
                TapCount = 0;
            }

            // No touch input - release the joystick
            if (count == 0)
            {
                // With no touches at all, the latched finger is released and Position returns to
                // zero.
                ResetJoystick();
            }

            for (int i = 0; i < count; ++i)
            {
                Touch touch = Input.touches[i];

                // TouchZone is never assigned in this class, so unless set elsewhere it stays an
                // empty Rect and nothing is in zone.
                bool inZone = TouchZone.Contains(touch.position);

                if (ActivateOnPress)
                {
                    var raycastHit2d = new RaycastHit();

                    var fingerPos = new Vector3(touch.position.x, touch.position.y, 0);
                    var ray = Camera2d.ScreenPointToRay(fingerPos);

                    // Raycast through the 2D camera, limited to its culling mask, to test whether
                    // the finger pressed the joystick sprite.
                    if (Physics.Raycast(ray, out raycastHit2d, 250, Camera2d.cullingMask))
                    {
                        if (raycastHit2d.collider.gameObject == GuiSprite.gameObject)
                        {
                            if (touch.phase == TouchPhase.Began)
                            {
                                _active = true;
                            }
                            else if (touch.phase == TouchPhase.Ended)
                            {
                                _active = false;
                            }
                        }
                    }

                    if (!_active)
                    {
                        // Until the sprite itself has been pressed, touches are ignored for this
                        // joystick.
                        continue;
                    }
                }

                if (inZone)
                {
                    ScreenTouch = touch.position;
                }


                if (inZone)
                {
                    // Latch the finger if this is a new touch
                    if (_lastFingerId == -1 || _lastFingerId != touch.fingerId)
                    {
                        // A touch latches when its finger differs from the current one, so a
                        // second finger in the zone takes over from the first.
                        _lastFingerId = touch.fingerId;
                        _fingerDownPos = touch.position;

                        // Accumulate taps if it is within a short time window
                        if (_tapTimeWindow > 0)
                        {
                            TapCount++;
                        }
                        else
                        {
                            TapCount = 1;
                            _tapTimeWindow = _tapTimeDelta;
                        }

                        // _joysticks comes only from Update_OLD's first run, so it must be filled
                        // before this loop.
                        foreach (Joystick2 j in _joysticks)
                        {
                            // Latch this finger against all other joysticks
                            // This is necessary to prevent a single touch controlling more than one joystick
                            if (j != this) j.LatchedFinger(touch.fingerId);
                        }
                    }
                }

                if (_lastFingerId == touch.fingerId)
                {
                    // Override the tap count with what the iPhone SDK reports if it is greater
                    // This is a workaround, since the iPhone 4S sometimes fail to detect double-taps
                    if (touch.tapCount > TapCount) TapCount = touch.tapCount;

                    // Change the finger position and clamp it to the maximum range
                    _position.x = Mathf.Clamp((touch.position.x - _fingerDownPos.x) / (TouchZone.width / 2.0f), -1.0f, 1.0f);
                    // Example: zone height 200, finger 50 px above its down point gives 50/100 =
                    // 0.5; 150 px clamps to 1.
                    _position.y = Mathf.Clamp((touch.position.y - _fingerDownPos.y) / (TouchZone.height / 2.0f), -1.0f, 1.0f);

                    // Position is updated first, so the frame a touch ends still reports it before
                    // the reset clears it.
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        ResetJoystick();
                    }
                }
            }

            // Deadzone and normalisation

            if (UseDeadZone)
            {
                // Axes are handled separately, so the dead zone is a rectangle, not a circle.
                float magX = Mathf.Abs(_position.x);
                float magY = Mathf.Abs(_position.y);

                if (magX < DeadZone.x)
                {
                    _position.x = 0.0f;
                }
                else if (Normalize)
                {
                    // Rescales the live range to 0..1; with DeadZone.x 0.2, a raw 0.6 becomes
                    // (0.6-0.2)/0.8 = 0.5. A DeadZone of 1 divides by zero.
                    _position.x = Mathf.Sign(_position.x) * (magX - DeadZone.x) / (1.0f - DeadZone.x);
                }

                if (magY < DeadZone.y)
                {
                    _position.y = 0.0f;
                }
                else if (Normalize)
                {
                    _position.y = Mathf.Sign(_position.y) * (magY - DeadZone.y) / (1.0f - DeadZone.y);
                }
            }
        }
    }
}
