/*
 * XML-bound purchase entries, each with a SKU name, amount, bonus and most-popular flag, plus
 * Google Analytics tracker settings.
 */
using System;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsPurchasesSkus
	{
		[XmlAttribute("a")] public string SkuName;
		[XmlAttribute("b")] public int Amount;
		[XmlAttribute("c")] public int Bonus;
		[XmlAttribute("d")] public bool MostPopular;
	}

	/// <summary>
	/// Dispatch period and sample rate are plain ints with no range enforced here.
	/// </summary>
	[Serializable]
	public class SettingsGoogleAnalytics
	{
		[XmlAttribute("a")] public string TrackerId;
		[XmlAttribute("b")] public bool Enabled;
		[XmlAttribute("c")] public bool DebugMode;
		[XmlAttribute("d")] public int DispatchPeriod;
		[XmlAttribute("e")] public int SampleRate;
	}
}
