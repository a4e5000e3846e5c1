/*
 * Holds one on-screen control's touch state. InputManager calls InputStart, InputMove and InputEnd
 * on it. Position gives the finger's offset from its start point, scaled per axis by half the
 * sprite's size to the range -1 to 1.
 */
using UnityEngine;

namespace UserInterface.Dragging
{
	public class InputReciever : MonoBehaviour
	{
		public ControllerType Type;
		public bool ActivateOnDrag;
		public UISprite Sprite;
		public UISprite Sprite2;

		public enum ControllerType
		{
			None,
			SteeringWheel,
			Accelerator,
			Brakes,
			Gears,
			Camera
		}

		public string ControllerName { get; private set; }
		public GameObject ControllerObject { get; private set; }

		public bool Processed { get; set; }

		#region Input states

		public bool Active { get; private set; }
		public int TouchId { get; private set; }
		public float StartTime { get; private set; }
		public Vector2 StartPosition { get; private set; }
		public Vector2 CurrentPosition { get; private set; }
		public Vector2 LastPosition { get; private set; }
		private Vector2 _position;
		private Vector2 _size;
		public Vector2 Position { get { return this._position; } }

		#endregion

		#region UNITY

		private void Awake()
		{
			ControllerObject = gameObject;
			ControllerName = ControllerObject.name;

			Active = false;
			TouchId = -1;
			StartTime = 0;
			_position = Vector2.zero;

			// Sprite must be assigned; its size is read once here and sets the scale for Position.
			_size = new Vector2(Sprite.width, Sprite.height);
		}

		#endregion

		/// <summary>
		/// Start input event, enable input controller and state receiver
		/// </summary>
		public void InputStart(Vector2 position, int inputId)
		{
			StartPosition = position;
			LastPosition = position;
			CurrentPosition = position;
			TouchId = inputId;
			Active = true;
			// Marking Processed stops InputManager from ending the controller in the same frame it
			// starts.
			Processed = true;

			// Only for passing to state receiver
			StartTime = Time.time;
			_position = Vector2.zero;
		}

		/// <summary>
		/// Move input event, passes input info to state receiver
		/// </summary>
		public void InputMove(Vector2 position, int inputId)
		{
			// LastPosition keeps the position from the previous call, so together with
			// CurrentPosition it gives the latest step.
			LastPosition = CurrentPosition;
			CurrentPosition = position;
			Processed = true;

			// Example: with a 200-wide sprite and a start x of 500, x 550 gives 50/100 = 0.5, and
			// x 650 gives 1.5, which is clamped to 1.
			_position.x = Mathf.Clamp((position.x - StartPosition.x)/(_size.x/2), -1f, 1f);
			_position.y = Mathf.Clamp((position.y - StartPosition.y)/(_size.y/2), -1f, 1f);
		}

		/// <summary>
		/// End input event, reset input controller and state receiver
		/// </summary>
		public void InputEnd()
		{
			Active = false;
			TouchId = -1;
			StartTime = 0;

			Processed = true;

			this._position = Vector2.zero;
		}
	}
}
