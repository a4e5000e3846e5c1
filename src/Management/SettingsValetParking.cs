/*
 * XML-bound valet parking settings: an interval range, paycheck and streak bytes, and lists of
 * allowed car and stage types.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsValetParking
	{
		/// <summary>
		/// These initial values apply whenever the attributes are missing.
		/// </summary>
		[XmlAttribute("a")] public int MinInterval = 3600;
		[XmlAttribute("b")] public int MaxInterval = 14400;

		[XmlAttribute("h")] public byte Paycheck = 5;

		[XmlAttribute("i")] public byte StreakValue = 2;
		[XmlAttribute("j")] public byte StreakMax = 30;

		/// <summary>
		/// Serialized as element f holding one c element per car byte; Stages is serialized the
		/// same way, as element g with s items.
		/// </summary>
		[XmlArray("f")]
		[XmlArrayItem("c")]
		public List<byte> Cars = new List<byte>();

		[XmlArray("g")]
		[XmlArrayItem("s")]
		public List<AppRunner.StageType> Stages = new List<AppRunner.StageType>();
	}
}
