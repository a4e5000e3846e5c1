/*
 * XML-bound unlock data: a minimum player level per game mode, and per-stage entries giving
 * unlockability, multiplier, stage type, game mode and number.
 */
using System;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsGameModes
	{
		[XmlAttribute("a")] public int TimeAttackReqLevel;
		[XmlAttribute("b")] public int FreeRideReqLevel;
		[XmlAttribute("c")] public int LostInActionReqLevel;
	}

	[Serializable]
	public class SettingsStages
	{
		[XmlAttribute("a")] public bool Unlockable;
		[XmlAttribute("c")] public int Multiplier;
		/// <summary>
		/// XmlSerializer writes these enum attributes as member names, so renaming an enum member
		/// breaks existing files.
		/// </summary>
		[XmlAttribute("d")] public AppRunner.StageType Type;
		[XmlAttribute("e")] public AppRunner.GameModeType GameMode;
		[XmlAttribute("f")] public int Number;
	}
}
