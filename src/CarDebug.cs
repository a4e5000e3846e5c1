/*
 * Moves the first CarPrefab found in the scene from values set in the inspector and draws debug
 * lines for its wheel axes and turning geometry. Awake caches that prefab and the first CarParts
 * found, then computes a calibration once, using _upgradeLevel as the turning upgrade. Each Update
 * moves the car along its front axis and rotates it around a pivot that is shifted sideways by the
 * steer value. It also sets the yaw of the front wheels, then draws one yellow axis line per wheel
 * and, while steering, the estimated turning circle.
 */
using UnityEngine;
using Cars;
using Profiles;

public class CarDebug : MonoBehaviour
{
    /// <summary>
    /// Its sign picks which front wheel is inner. It scales both wheel angles and the pivot offset,
    /// so values in -1..1 keep the angles within the calibrated maxima.
    /// </summary>
    public float _steer;

    public float _speed;
    /// <summary>
    /// Multiplies both the translation and the rotation. A negative value also applies
    /// ReversedTurnCalibration and flips the side lines are drawn on.
    /// </summary>
    public float _direction;
    /// <summary>
    /// Read only in Awake, so changing it later has no effect on the calibration.
    /// </summary>
    public int _upgradeLevel;

    private float _angle;
    CarPrefab _selectedPrefab;
    CarParts _selectedParts;
    CarCalibrationCalculated _calibration;
    Vector3 _frontVector;
    Vector3 _upVector;

    Vector3 _pivotPosition;

    void Awake()
    {
        _selectedPrefab = (CarPrefab)FindObjectOfType(typeof(CarPrefab));
        _selectedParts = (CarParts)FindObjectOfType(typeof(CarParts));
        _calibration = _selectedPrefab.Calibration.GetCarCalibration(new ProfilePlayerCar(_selectedPrefab.CarType) { UpgradeTurning = _upgradeLevel });
        _frontVector = Base.BaseBehaviour.GetAxisVector(_selectedPrefab.Orientation.Front);
        _upVector = Base.BaseBehaviour.GetAxisVector(_selectedPrefab.Orientation.Up);
    }

    void Update()
    {
        if (_selectedPrefab == null || _selectedParts == null)
            return;

        // Steering left (negative) makes the left wheel the inner one. With Inner 40, Outer 30 and
        // _steer -0.5, the left wheel gets -20 and the right wheel gets -15.
        var leftMaxAngle = _steer < 0 ? _calibration.InnerWheelMaxAngle : _calibration.OuterWheelMaxAngle;
        var leftAngle = leftMaxAngle * _steer;

        var rightMaxAngle = _steer > 0 ? _calibration.InnerWheelMaxAngle : _calibration.OuterWheelMaxAngle;
        var rightAngle = rightMaxAngle * _steer;

        // The x offset is half the rear track times _steer, for example TrackRear 1.6 and _steer
        // -0.5 give -0.4. y and z are kept from PivotPoint.
        _pivotPosition = new Vector3(_selectedPrefab.DataSheet.TrackRear * 0.5f * _steer,
                                       _selectedParts.PivotPoint.localPosition.y,
                                       _selectedParts.PivotPoint.localPosition.z);

        // Not scaled by Time.deltaTime, so this is a fixed step per rendered frame.
        var speed = _speed * Base.BaseBehaviour.kmh2ms * 0.002f;
        // Passed straight to RotateAround as degrees per frame. It grows linearly with both _steer
        // and _speed.
        _angle = _steer * _calibration.OuterWheelMaxAngle * Mathf.Deg2Rad * _speed * _direction * _calibration.MaxAngleTurningCalibration * (_direction < 0 ? _calibration.ReversedTurnCalibration : 1);

        _selectedPrefab.transform.Translate(_frontVector * (speed * _direction));
        _selectedPrefab.transform.RotateAround(_selectedParts.PivotPoint.parent.TransformPoint(_pivotPosition), _upVector, _angle);

        _selectedParts.Wheels.FL.Wheel.localEulerAngles = new Vector3(_selectedParts.Wheels.FL.Wheel.localEulerAngles.x, leftAngle, _selectedParts.Wheels.FL.Wheel.localEulerAngles.z);
        _selectedParts.Wheels.FR.Wheel.localEulerAngles = new Vector3(_selectedParts.Wheels.FR.Wheel.localEulerAngles.x, rightAngle, _selectedParts.Wheels.FR.Wheel.localEulerAngles.z);

        var wheelbase = _selectedPrefab.DataSheet.Wheelbase;
        var trackWidth = _selectedPrefab.DataSheet.TrackFront;
        var minR = _calibration.MaxTurningRadius;
        // With MaxTurningRadius 5 and wheelbase 3, r2 is 4. With track 1.5, r1 is 2.5 and r3 is
        // about 3.9. If the radius is below the wheelbase, Mathf.Sqrt returns NaN.
        var r2 = Mathf.Sqrt(minR * minR - wheelbase * wheelbase);
        var r1 = r2 - trackWidth;
        var r3 = Mathf.Sqrt(r1 * r1 + wheelbase * wheelbase);

        Debug.DrawLine(_selectedParts.Wheels.FR.Rotation.position, _selectedParts.Wheels.FR.Rotation.position + _selectedParts.Wheels.FR.Rotation.up, Color.yellow);
        Debug.DrawLine(_selectedParts.Wheels.FL.Rotation.position, _selectedParts.Wheels.FL.Rotation.position + _selectedParts.Wheels.FL.Rotation.up, Color.yellow);
        Debug.DrawLine(_selectedParts.Wheels.RR.Rotation.position, _selectedParts.Wheels.RR.Rotation.position + _selectedParts.Wheels.RR.Rotation.up, Color.yellow);
        Debug.DrawLine(_selectedParts.Wheels.RL.Rotation.position, _selectedParts.Wheels.RL.Rotation.position + _selectedParts.Wheels.RL.Rotation.up, Color.yellow);

        // No steering angle means no turning circle to draw.
        if (leftAngle == 0) return;

        var outer = _steer > 0 ? _selectedParts.Wheels.FL.Rotation : _selectedParts.Wheels.FR.Rotation;
        var inner = _steer > 0 ? _selectedParts.Wheels.FR.Rotation : _selectedParts.Wheels.FL.Rotation;
        var rear = _steer > 0 ? _selectedParts.Wheels.RL.Rotation : _selectedParts.Wheels.RR.Rotation;
        var dir = _direction;

        // srodek lies r2 along the rear wheel's right axis, with the side flipped by the
        // direction.
        var srodek = rear.position + dir * rear.right * r2;

        Debug.DrawLine(outer.position, outer.position + dir * outer.right * 40, Color.red);
        Debug.DrawLine(inner.position, inner.position + dir * inner.right * 40, Color.green);
        Debug.DrawLine(srodek, srodek - outer.right * dir * minR, Color.red);
        Debug.DrawLine(srodek, srodek - inner.right * dir * r3, Color.green);
        Debug.DrawLine(rear.position, srodek, Color.yellow);
        Debug.DrawLine(srodek, rear.position + dir * rear.right * 40, Color.gray);
    }
}
