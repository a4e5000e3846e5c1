/*
 * XML-bound settings for a rating prompt flow: activation thresholds, attempt limits, an activator
 * string, three dialog windows for like, survey and rate, and a list of survey questions. Each
 * window and each question has its own Enabled flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsRatingSystem
	{
		[XmlAttribute("a")] public byte MinutesToActivate;
		[XmlAttribute("b")] public byte LevelsStreak;

		[XmlAttribute("c")] public byte MaxAttempts;
		[XmlAttribute("d")] public int TimeBetweenAttempts;
		/// <summary>
		/// Kept as one raw string attribute; this class does not parse it.
		/// </summary>
		[XmlAttribute("e")] public string Activators;

		[XmlAttribute("f")] public bool MenuRateEnabled;

		/// <summary>
		/// The three windows have no initializer, so a missing element leaves the field null.
		/// Questions, by contrast, starts as an empty list.
		/// </summary>
		[XmlElement("wa")] public SettingsRatingSystemWindow WindowLike;
		[XmlElement("wb")] public SettingsRatingSystemWindow WindowSurvey;
		[XmlElement("wc")] public SettingsRatingSystemWindow WindowRate;

		[XmlElement("wd")] public List<SettingsRatingSystemSurvey> Questions = new List<SettingsRatingSystemSurvey>();
	}

	[Serializable]
	public class SettingsRatingSystemWindow
	{
		[XmlElement("a")] public string Title;
		[XmlElement("b")] public string Description1;
		[XmlElement("c")] public string Description2;
		[XmlElement("d")] public string ButtonYes;
		[XmlElement("e")] public string ButtonNo;

		[XmlAttribute("f")] public bool Enabled;
	}

	[Serializable]
	public class SettingsRatingSystemSurvey
	{
		[XmlAttribute("a")] public byte Id;
		[XmlAttribute("b")] public bool Enabled;

		[XmlElement("c")] public string Question;
	}
}
