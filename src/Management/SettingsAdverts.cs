/*
 * XML-bound advertising settings: session, frequency and reward bytes, plus a list of per-network
 * entries. Each entry can be disabled and carries a byte value for each ad format.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsAdvertising
	{
		[XmlAttribute("a")] public byte ServeAdsFromSession;
		[XmlAttribute("b")] public byte FullscreenFrequency;
		[XmlAttribute("c")] public byte VideoReward;
		/// <summary>
		/// XmlSerializer keeps field initializers, so this stays true when the attribute is absent.
		/// </summary>
		[XmlAttribute("d")] public bool PlayInALoop = true;

		[XmlElement("z")] public List<SettingsAdNetwork> AdNetworks = new List<SettingsAdNetwork>();
	}

	[Serializable]
	public class SettingsAdNetwork
	{
		public AppAdvertisement.AdNetworkType AdNetwork;

		public bool Disabled;

		public byte Banner;
		public byte OfferWall;
		public byte Video;
		public byte Fullscreen;
	}
}
