/*
 * Captures one snapshot of a car as a copyable value: its position and rotation, steering and
 * wheel rotations, and both mirrors' states.
 */
using UnityEngine;

namespace Cars
{
	public struct CarFlashback
	{
		public float Distance;

		public Vector3 Position;

		public Quaternion Rotation;

		public Quaternion SteerLeft;

		public Quaternion SteerRight;

		public Quaternion FrontLeftWheel;

		public Quaternion FrontRightWheel;

		public Quaternion RearLeftWheel;

		public Quaternion RearRightWheel;

		/// <summary>
		/// Each mirror stores a broken flag next to its own position and rotation.
		/// </summary>
		public bool LeftMirrorBroken;

		public Vector3 LeftMirrorPosition;

		public Quaternion LeftMirrorRotation;

		public bool RightMirrorBroken;

		public Vector3 RightMirrorPosition;

		public Quaternion RightMirrorRotation;
	}
}
