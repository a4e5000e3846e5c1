/*
 * Per-car XML settings that extend SettingsDataItem, so each car also carries coins, stars,
 * experience and required level. Its own attribute letters start at e because the base uses a to
 * d.
 */
using System;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsCars : SettingsDataItem
	{
		[XmlAttribute("e")] public byte Type;
		[XmlAttribute("f")] public bool Unlockable;
		[XmlAttribute("j")] public bool ComingSoon;

		[XmlAttribute("g")] public int Multiplier;

		[XmlAttribute("h")] public int SkipStars;
		[XmlAttribute("i")] public int SkipCoins;
	}
}
