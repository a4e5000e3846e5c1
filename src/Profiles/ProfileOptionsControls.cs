/*
 * Control toggles saved as short c-prefixed XML attributes. Only crash vibration starts enabled;
 * every other flag defaults to false.
 */
using System;
using System.Xml.Serialization;

namespace Profiles
{
	[Serializable]
	public class ProfileOptionsControls
	{
		[XmlAttribute("c1")]
		public bool AccelerationInvert;

		[XmlAttribute("c2")]
		public bool AccelerationOnPress;

		[XmlAttribute("c5")]
		public bool RealisticMode;

		[XmlAttribute("c6")]
		public bool TiltSteering;

		[XmlAttribute("c3")]
		public bool VibrateOnCrash = true;
	}
}
