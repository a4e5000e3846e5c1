/*
 * Shows and hides a loading panel and resizes its background and glow to fit the message text.
 */
using System;
using UnityEngine;
using UserInterface;

namespace Management
{
	/// <summary>
	/// Description of Window.
	/// </summary>
	[Serializable]
	public class WindowLoading {
		public GameObject Panel;
		public UISprite Background, BackgroundGlow;
		public UILabel Label;
		public Vector3 GlowOffset;
		
		/// <summary>
		/// Sizes follow the label: a 200x30 label gives a 260x70 background and a 290x100 glow,
		/// placed at GlowOffset from the background.
		/// </summary>
		public void Update(String message) {
			Label.text = message;
			Background.width = Label.width + 60;
			Background.height = Label.height + 40;
			BackgroundGlow.width = Background.width + 30;
			BackgroundGlow.height = Background.height + 30;
			BackgroundGlow.transform.localPosition = Background.transform.localPosition + GlowOffset;
		}
		
		public void Show(String message) {
			Update(message);
			Panel.SetActive(true);
		}
		
		public void Hide() {
			Panel.SetActive(false);
		}
	}
}
