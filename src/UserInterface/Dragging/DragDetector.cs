/*
 * Reports drags that start inside a frame given in 1280x720 reference units. Start scales the
 * frame to the screen, and Update feeds every touch to ProcessTouch, which routes it by phase to
 * the begin, move and end handlers. Per-finger start data lives in TouchInfo slots indexed by
 * fingerId, and a null slot means that finger has no drag. A finger leaving the frame ends its
 * drag, and it cannot resume without a new touch.
 */
using UnityEngine;

namespace UserInterface.Dragging
{
	public class DragDetector : global::Base.BaseBehaviour
	{
		public Rect Frame;

		public delegate void DragDetected(Touch touch, Vector2 touchPos);

		public event DragDetected OnDrag;
		public event DragDetected OnDragEnded;
		public event DragDetected OnDragBegan;

		private TouchInfo[] _touchInfoArray;
		private Vector2[] _lastDelta;

		private Rect _scaledFrame;

		#region UNITY

		private void Start()
		{
			this._touchInfoArray = new TouchInfo[12];
			this._lastDelta = new Vector2[12];
			// Example: on a 1920x1080 screen both scales are 1.5, so a frame of (100, 50, 200,
			// 100) becomes (150, 75, 300, 150).
			var scaleWidth = (float)Screen.width/1280;
			var scaleHeight = (float)Screen.height/720;
			_scaledFrame = new Rect(Frame.x * scaleWidth, Frame.y * scaleHeight, 
				Frame.width * scaleWidth, Frame.height * scaleHeight);
		}

		private void Update()
		{
			if(Input.touchCount > 0)
			{
				for (var i = 0; i < Input.touchCount; i++)
				{
					ProcessTouch(Input.GetTouch(i));
				}
			}
		}

		#endregion

		private void ProcessTouch(Touch touch)
		{
			// Touch positions count y from the bottom; flipping it makes y count from the top,
			// matching the frame.
			var touchPos = new Vector2(touch.position.x, Screen.height - touch.position.y);
			
			var touchWasInsideTouchFrame = _scaledFrame.Contains(touchPos);

			if (touch.phase == TouchPhase.Began)
			{
				if(touchWasInsideTouchFrame) onTouchBegan(touch, touchPos);
			}	
			else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
			{
				if(touchWasInsideTouchFrame) onTouchMoved(touch, touchPos);
				else onTouchEnded(touch, touchPos, false);
			}
			else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			{
				onTouchEnded(touch, touchPos, false);
			}
		}

		#region Blank Events

		private void onTouchBegan(Touch touch, Vector2 touchPos)
		{
			if (this._touchInfoArray[touch.fingerId] == null)
			{
				this._touchInfoArray[touch.fingerId] = new TouchInfo();
			}

			this._touchInfoArray[touch.fingerId].resetWithTouch(touch);

			// X grows rightward and y grows downward from the start point. Here the start point
			// was just set to the current position, so OnDragBegan always gets (0, 0).
			var offset_x = - (this._touchInfoArray[touch.fingerId].startPoint.x - touch.position.x);
			var offset_y = this._touchInfoArray[touch.fingerId].startPoint.y - touch.position.y;
			_lastDelta[touch.fingerId] = new Vector2(offset_x, offset_y);

			if (OnDragBegan != null) OnDragBegan(touch, _lastDelta[touch.fingerId]);
		}

		private void onTouchMoved(Touch touch, Vector2 touchPos)
		{
			// Ignores fingers that did not begin inside the frame, or whose drag has ended.
			if(this._touchInfoArray[touch.fingerId] == null) return;

			// Example: a start of (100, 200) and a current position of (130, 150) give (30, 50).
			float offset_x = - (this._touchInfoArray[touch.fingerId].startPoint.x - touch.position.x);
			float offset_y = this._touchInfoArray[touch.fingerId].startPoint.y - touch.position.y;
			_lastDelta[touch.fingerId] = new Vector2(offset_x, offset_y);

			if (OnDrag != null) OnDrag(touch, _lastDelta[touch.fingerId]);
		}

		private void onTouchEnded(Touch touch, Vector2 touchPos, bool touchWasInsideTouchFrame)
		{
			// Ends a drag once, and only one that began inside the frame; passes that finger's
			// last delta.
			if(this._touchInfoArray[touch.fingerId] == null) return;
			this._touchInfoArray[touch.fingerId] = null;

			if (OnDragEnded != null) OnDragEnded(touch, _lastDelta[touch.fingerId]);
		}

		#endregion
	}
}
