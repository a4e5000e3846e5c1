/*
 * Spins a wheel's transform around its rolling axis by how far it has moved since the last update,
 * and sets its steering angle on a chosen axis. InitializeWheel must run before either update,
 * because both use the per-degree length and the axes it sets; each update caches the resulting
 * local rotation for the Rotation getter.
 */
using Base;
using UnityEngine;

namespace Cars
{
	public class CarWheel : BaseBehaviour
	{
		public float Dist;

		private Transform _transform;
		private Vector3 _lastPosition;
		private Quaternion _lastRotation;
		private Vector3 _rotateVector;

		private Axis _steerAxis;
		private float _degreeLength;

		/// <summary>
		/// Reading returns the rotation cached by the last update call; writing sets the transform
		/// directly and does not refresh that cache.
		/// </summary>
		public Quaternion Rotation
		{
			get { return _lastRotation; }
			set { _transform.localRotation = value; }
		}

		private void Awake()
		{
			_transform = gameObject.transform;
			_lastPosition = _transform.position;
		}

		public void InitializeWheel(Axis steerAxis, Axis rotateAxis, float wheelRadius)
		{
			// Arc length of one degree of the rim; a zero radius makes this zero and the division
			// in UpdateWheelRotation non-finite.
			_degreeLength = 2 * Mathf.PI * wheelRadius / 360f;
			_steerAxis = steerAxis;
			_rotateVector = GetAxisVector(rotateAxis);
		}

		public void UpdateWheelRotation(float drivingDirection)
		{
			// Straight-line world distance since the last update; the first call measures from the
			// position recorded in Awake.
			Dist = Vector3.Distance(_lastPosition, _transform.position);
			// Distance over arc-per-degree gives degrees rolled, then radians: radius 0.5 and Dist
			// 0.1 give about 11.46 degrees, 0.2 radians, scaled and signed by drivingDirection.
			var angle = ((Dist / _degreeLength) * drivingDirection) * (Mathf.PI / 180f);
			_transform.RotateAroundLocal(_rotateVector, angle);
			_lastPosition = _transform.position;
			_lastRotation = _transform.localRotation;
		}

		public void UpdateWheelTurning(float turningAngle)
		{
			var eulerAngles = Vector3.zero;
			// Only the steering component is replaced, and inverted axes negate the angle; the
			// other two keep their current local values, and any other axis value leaves all three
			// at zero.
			switch (_steerAxis)
			{
				case Axis.x:
					eulerAngles = new Vector3(turningAngle, _transform.localEulerAngles.y, _transform.localEulerAngles.z);
					break;
				case Axis.y:
					eulerAngles = new Vector3(_transform.localEulerAngles.x, turningAngle, _transform.localEulerAngles.z);
					break;
				case Axis.z:
					eulerAngles = new Vector3(_transform.localEulerAngles.x, _transform.localEulerAngles.y, turningAngle);
					break;
				case Axis.inverted_x:
					eulerAngles = new Vector3(-turningAngle, _transform.localEulerAngles.y, _transform.localEulerAngles.z);
					break;
				case Axis.inverted_y:
					eulerAngles = new Vector3(_transform.localEulerAngles.x, -turningAngle, _transform.localEulerAngles.z);
					break;
				case Axis.inverted_z:
					eulerAngles = new Vector3(_transform.localEulerAngles.x, _transform.localEulerAngles.y, -turningAngle);
					break;
			}
			_transform.localEulerAngles = ToEulerAngle(eulerAngles);
			_lastRotation = _transform.localRotation;
		}
	}
}
