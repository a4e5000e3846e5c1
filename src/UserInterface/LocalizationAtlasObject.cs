/*
 * Holds the five UIFont references for one localization and can take over another instance's whole
 * set.
 */
using System;

namespace UserInterface
{
	[Serializable]
	public class LocalizationAtlasObject
	{
		#region Public

		public UIFont TextSmall;
		public UIFont TextMedium;
		public UIFont HeadersSmall;
		public UIFont HeadersMedium;
		public UIFont HeadersLarge;

		#endregion

		#region Public

		/// <summary>
		/// Copies references rather than font objects, so both instances then share the same fonts.
		/// </summary>
		public void SetFonts(LocalizationAtlasObject atlases)
		{
			this.TextSmall = atlases.TextSmall;
			this.TextMedium = atlases.TextMedium;
			this.HeadersSmall = atlases.HeadersSmall;
			this.HeadersMedium = atlases.HeadersMedium;
			this.HeadersLarge = atlases.HeadersLarge;
		}

		#endregion
	}
}
