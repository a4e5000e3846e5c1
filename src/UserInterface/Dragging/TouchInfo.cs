using UnityEngine;

namespace UserInterface.Dragging
{
	/// <summary>
	/// Start data for one finger's drag, set by resetWithTouch.
	/// </summary>
	public class TouchInfo
	{
		public Vector2 startPoint;
		public float startTime;

		public TouchInfo()
		{
			this.startPoint = Vector2.zero;
			this.startTime = 0f;
		}

		public void resetWithTouch(Touch touch)
		{
			// Kept in raw Touch coordinates with Y measured from the bottom.
			this.startPoint = touch.position;
			this.startTime = Time.time;
		}
	}
}
