/*
 * Player options serialized to XML under an options root with short attribute and element names.
 * Controls, graphics, customization and sound sub-objects are created on construction, so none
 * starts null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Profiles
{
	[Serializable]
	[XmlRoot("options")]
	public class ProfileOptions
	{
		[XmlAttribute("a5")]
		public byte Difficulty;

		/// <summary>
		/// XmlSerializer builds the object first, so any attribute missing from the XML keeps its
		/// initializer value here.
		/// </summary>
		[XmlAttribute("a1")]
		public bool ShowNotifications = true;

		/// <summary>
		/// Stored as an aa1 element with one n child per integer.
		/// </summary>
		[XmlArrayItem("n")]
		[XmlArray("aa1")]
		public List<int> Notifications = new List<int>();

		[XmlAttribute("a2")]
		public int NotificationCode = -1;

		[XmlAttribute("a3")]
		public int NotificationCode2 = -1;

		[XmlAttribute("a4")]
		public string Language = "lang_en";

		[XmlElement("o1")]
		public ProfileOptionsControls Controls = new ProfileOptionsControls();

		[XmlElement("o2")]
		public ProfileOptionsGraphics Graphics = new ProfileOptionsGraphics();

		[XmlElement("o3")]
		public ProfileOptionsCustomization Customization = new ProfileOptionsCustomization();

		[XmlElement("o4")]
		public ProfileOptionsSound Sound = new ProfileOptionsSound();
	}
}
