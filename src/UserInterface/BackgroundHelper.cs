using UnityEngine;

namespace UserInterface
{
	/// <summary>
	/// Helper class for enabling and disabling background by showing and hiding texture alpha.
	/// </summary>
	public class BackgroundHelper : UserInterfaceHelper
	{
		/// <summary>
		/// Interface reference for background texture.
		/// </summary>
		protected UITexture Background;

		private void Start()
		{
			// Expects the texture on InterfaceObject itself; without one, Start leaves nothing to
			// fade.
			Background = InterfaceObject.GetComponent<UITexture>();

			if( Background == null )
			{
				return;
			}

			// The background starts fully transparent, and only its alpha is changed.
			Color c = Background.color;
			c.a = 0f;
			Background.color = c;
		}
	}
}
