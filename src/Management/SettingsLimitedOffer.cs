/*
 * XML-bound limited offer with a type string, an enabled flag and a deadline stored as five
 * separate int attributes.
 */
using System;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsLimitedOffer
	{
		[XmlAttribute("a")] public string Type;
		[XmlAttribute("b")] public bool Enabled;

		[XmlAttribute("c1")] public int DeadlineYear;
		[XmlAttribute("c2")] public int DeadlineMonth;
		[XmlAttribute("c3")] public int DeadlineDay;
		[XmlAttribute("c4")] public int DeadlineHour;
		[XmlAttribute("c5")] public int DeadlineMinute;

		/// <summary>
		/// Built fresh on each read with seconds at 0. A missing attribute leaves its part at 0,
		/// and a zero year, month or day makes the DateTime constructor throw.
		/// </summary>
		[XmlIgnore] public DateTime Deadline { get { return new DateTime(DeadlineYear, DeadlineMonth, DeadlineDay, DeadlineHour, DeadlineMinute, 0); } }
	}
}
