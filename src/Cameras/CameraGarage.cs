/*
 * Orbits a camera around Target. Drags reported by the required DragDetector change StartAngle,
 * which holds the yaw (x) and pitch (y) offsets from Target's rotation, and clamp the pitch to
 * LimitMinY–LimitMaxY. Each frame the camera eases toward that orientation and sits Distance
 * behind it, raised by CameraHeight.
 */
using UnityEngine;
using Base;
using UserInterface.Dragging;

namespace Cameras
{
    [RequireComponent(typeof(DragDetector))]
    public class CameraGarage : BaseBehaviour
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


        private Transform _transform;

        private DragDetector _drag;

        // Use this for initialization
        void Start()
        {
            _transform = transform;
            _drag = GetComponent<DragDetector>();

            _drag.OnDrag += (touch, pos) =>
            {
                // With the defaults, a 10-pixel rightward drag adds -10 × -17 = 170 degrees per
                // second of yaw, scaled by frame time.
                StartAngle += new Vector2(-touch.deltaPosition.x*SpeedX, touch.deltaPosition.y*SpeedY)*Time.deltaTime;
                StartAngle.y = Mathf.Clamp(StartAngle.y, LimitMinY, LimitMaxY);
            };
        }

        // Update is called once per frame
        void Update()
        {
            if (Target == null)
            {
                return;
            }

            #region Calculate final angles

            float pitch = Target.eulerAngles.x + StartAngle.y;
            float yaw = Target.eulerAngles.y + StartAngle.x;

            float fixedX = ToEulerAngle(pitch);
            float fixedY = ToEulerAngle(yaw);

            // LerpAngle covers a RotationDamping × deltaTime share of the remaining angle and
            // wraps across 360; a damping of 0 freezes rotation.
            float x = Mathf.LerpAngle(_transform.eulerAngles.x, fixedX, RotationDamping*Time.deltaTime);
            float y = Mathf.LerpAngle(_transform.eulerAngles.y, fixedY, RotationDamping*Time.deltaTime);

            var finalRotation = Quaternion.Euler(x, y, 0);

            #endregion

            _transform.localRotation = finalRotation;
            _transform.localPosition = finalRotation*new Vector3(0, 0, -Distance) + Target.localPosition +
                                       new Vector3(0, CameraHeight, 0);
        }
    }
}
