/*
 * Routes touches to InputReciever controllers each frame. Processed is cleared first. Each began
 * or moved touch raycasts from InputCamera up to 10 units on InputLayers to start or move a
 * controller, and stationary touches keep theirs. Any active controller left unprocessed gets
 * InputEnd, which is how ended and canceled touches release their controllers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UserInterface.Dragging
{
	/// <summary>
	/// Менеджер ввода
	/// Бросает рейкаст в контроллеры
	/// Активизирует или сбрасывает контроллеры, бросает в них события
	/// </summary>
	public class InputManager : MonoBehaviour
	{
		public List<InputReciever> Controllers; 
		public Camera InputCamera;
		public LayerMask InputLayers;
		
		void Update()
		{
			foreach (var controller in Controllers)
			{
				controller.Processed = false;
			}

			foreach (var touch in Input.touches)
			{
				var id = touch.fingerId;
				if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
				{
					RaycastHit hit; Physics.Raycast(InputCamera.ScreenPointToRay(touch.position), out hit, 10, InputLayers);
					if (touch.phase == TouchPhase.Began)
					{
						if (hit.collider == null) continue;
						foreach (var controller in Controllers.Where(c => !c.Active && (hit.collider.gameObject == c.ControllerObject)))
						{
							controller.InputStart(touch.position, id);
						}
					}
					else if (touch.phase == TouchPhase.Moved)
					{
						foreach (var controller in Controllers.Where(c => !c.Processed))
						{
							if (controller.ActivateOnDrag)
							{
								// A drag-activated controller yields when a controller that needs
								// a direct touch is already active on the same finger.
								if (Controllers.Any(c => !ReferenceEquals(c, controller) && !c.ActivateOnDrag && c.Active && c.TouchId == id)) continue;
								// Drag-activated controllers follow the finger only while it is
								// over their object; moving off leaves them unprocessed, so they
								// are ended below.
								if(hit.collider != null && hit.collider.gameObject == controller.ControllerObject)
								{
									if (controller.Active && controller.TouchId == id) controller.InputMove(touch.position, id);
									else if (!controller.Active) controller.InputStart(touch.position, id);
								}
							}
							else if (controller.Active && controller.TouchId == id) controller.InputMove(touch.position, id);
						}
					}
				}
				else if (touch.phase == TouchPhase.Stationary)
				{
					foreach (var controller in Controllers.Where(c => c.Active && c.TouchId == id))
					{
						controller.Processed = true;
					}
				}
			}

			// На выход, если не было дупов на контроллерах, но они активны
			foreach (var controller in Controllers.Where(c => !c.Processed && c.Active))
			{
				controller.InputEnd();
			}
		}
	}
}
