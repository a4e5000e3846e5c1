/*
 * Holds XML-loaded prices for flashbacks, level skips, powerups, cosmetics and six car upgrades.
 * Each upgrade is a SettingsUpgradeItem with three stages. Each stage has one required level, plus
 * star and experience costs split over four car groups in SettingsCarGroup. GetUpgradeData passes
 * an upgrade type, car group and stage down this chain and builds a new SettingsDataItem, while
 * GetRequiredLevel reads only the stage's level. The short letters are the XML names, so renaming
 * a C# field keeps the file format, but changing a letter stops existing files from matching.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsCosts
	{
		[XmlAttribute("r")] public bool UpgradesCoinsStage1;
		[XmlAttribute("s")] public bool UpgradesCoinsStage2;
		[XmlAttribute("t")] public bool UpgradesCoinsStage3;

		/// <summary>
		/// These defaults remain whenever the matching attribute is missing from the XML.
		/// </summary>
		[XmlAttribute("a")] public int Flashback = 1;
		[XmlAttribute("b")] public int SkipLevel = 1;

		[XmlAttribute("o")] public int PowerupDisablePosts = 5;
		[XmlAttribute("p")] public int PowerupWiderWalls = 5;
		[XmlAttribute("q")] public int PowerupUnlimitedTime = 5;

		[XmlElement("c")] public SettingsUpgradeItem UpgradeSpeed = new SettingsUpgradeItem();
		[XmlElement("d")] public SettingsUpgradeItem UpgradeAcceleration = new SettingsUpgradeItem();
		[XmlElement("e")] public SettingsUpgradeItem UpgradeBrakes = new SettingsUpgradeItem();
		[XmlElement("f")] public SettingsUpgradeItem UpgradeTurning = new SettingsUpgradeItem();
		[XmlElement("g")] public SettingsUpgradeItem UpgradeFuel = new SettingsUpgradeItem();
		[XmlElement("h")] public SettingsUpgradeItem UpgradeDamage = new SettingsUpgradeItem();

		[XmlElement("i")] public SettingsDataItem CustomLicense = new SettingsDataItem();
		[XmlElement("j")] public SettingsDataItem CustomPaint = new SettingsDataItem();

		[XmlElement("k")] public SettingsDataItem RimsSilver = new SettingsDataItem();
		[XmlElement("l")] public SettingsDataItem RimsBlack = new SettingsDataItem();
		[XmlElement("m")] public SettingsDataItem RimsChrome = new SettingsDataItem();
		[XmlElement("n")] public SettingsDataItem RimsGolden = new SettingsDataItem();

		/// <summary>
		/// Any upgrade type other than these six throws ArgumentOutOfRangeException rather than
		/// returning a default.
		/// </summary>
		public SettingsDataItem GetUpgradeData(AppRunner.UpgradeType upgrade, int carGroup, int upgradeStage)
		{
			switch (upgrade)
			{
				case AppRunner.UpgradeType.Speed:
					return UpgradeSpeed.GetUpgradeData(carGroup, upgradeStage);

				case AppRunner.UpgradeType.Acceleration:
					return UpgradeAcceleration.GetUpgradeData(carGroup, upgradeStage);

				case AppRunner.UpgradeType.Brakes:
					return UpgradeBrakes.GetUpgradeData(carGroup, upgradeStage);

				case AppRunner.UpgradeType.Turning:
					return UpgradeTurning.GetUpgradeData(carGroup, upgradeStage);

				case AppRunner.UpgradeType.FuelPoints:
					return UpgradeFuel.GetUpgradeData(carGroup, upgradeStage);

				case AppRunner.UpgradeType.DamagePoints:
					return UpgradeDamage.GetUpgradeData(carGroup, upgradeStage);

				default:
					throw new ArgumentOutOfRangeException("upgrade");
			}
		}

		/// <summary>
		/// Takes no car group, because the required level is stored once per stage and not per
		/// group.
		/// </summary>
		public int GetRequiredLevel(AppRunner.UpgradeType upgrade, int upgradeStage)
		{
			switch (upgrade)
			{
				case AppRunner.UpgradeType.Speed:
					return UpgradeSpeed.GetRequiredLevel(upgradeStage);

				case AppRunner.UpgradeType.Acceleration:
					return UpgradeAcceleration.GetRequiredLevel(upgradeStage);

				case AppRunner.UpgradeType.Brakes:
					return UpgradeBrakes.GetRequiredLevel(upgradeStage);

				case AppRunner.UpgradeType.Turning:
					return UpgradeTurning.GetRequiredLevel(upgradeStage);

				case AppRunner.UpgradeType.FuelPoints:
					return UpgradeFuel.GetRequiredLevel(upgradeStage);

				case AppRunner.UpgradeType.DamagePoints:
					return UpgradeDamage.GetRequiredLevel(upgradeStage);

				default:
					throw new ArgumentOutOfRangeException("upgrade");
			}
		}
	}

	/// <summary>
	/// Shared cost record that stages return and SettingsCars inherits; its attribute letters a to
	/// d must not be reused by subclasses.
	/// </summary>
	[Serializable]
	public class SettingsDataItem
	{
		[XmlAttribute("a")] public int Coins;
		[XmlAttribute("b")] public int Stars;
		[XmlAttribute("c")] public int Experience;
		[XmlAttribute("d")] public int RequiredLevel;
	}

	[Serializable]
	public class SettingsUpgradeItem
	{
		[XmlElement("a")] public SettingsUpgradeStageItem Stage1 = new SettingsUpgradeStageItem();
		[XmlElement("b")] public SettingsUpgradeStageItem Stage2 = new SettingsUpgradeStageItem();
		[XmlElement("c")] public SettingsUpgradeStageItem Stage3 = new SettingsUpgradeStageItem();

		/// <summary>
		/// Only 1 and 2 are matched exactly; every other value, including 0, negatives and 4 or
		/// more, falls to Stage3, so upgradeStage 0 returns Stage3 data.
		/// </summary>
		public SettingsDataItem GetUpgradeData(int carGroup, int upgradeStage)
		{
			if (upgradeStage == 1)
			{
				return Stage1.GetUpgradeData(carGroup);
			}
			if (upgradeStage == 2)
			{
				return Stage2.GetUpgradeData(carGroup);
			}

			return Stage3.GetUpgradeData(carGroup);
		}

		/// <summary>
		/// Uses the same stage mapping as GetUpgradeData, so out-of-range stages read Stage3's
		/// level.
		/// </summary>
		public int GetRequiredLevel(int upgradeStage)
		{
			if (upgradeStage == 1)
			{
				return Stage1.RequiredLevel;
			}
			if (upgradeStage == 2)
			{
				return Stage2.RequiredLevel;
			}

			return Stage3.RequiredLevel;
		}
	}

	[Serializable]
	public class SettingsUpgradeStageItem
	{
		/// <summary>
		/// Defaults to 1 when the attribute is absent.
		/// </summary>
		[XmlAttribute("a")] public int RequiredLevel = 1;
		[XmlElement("b")] public SettingsCarGroup Stars = new SettingsCarGroup();
		[XmlElement("c")] public SettingsCarGroup Experience = new SettingsCarGroup();

		/// <summary>
		/// A new item is built on every call, so callers can change it without altering the
		/// settings. Coins stays 0 because stages store only stars and experience. Example: with
		/// Stars.Group2 = 40 and Experience.Group2 = 15, carGroup 2 gives Stars 40, Experience 15
		/// and Coins 0.
		/// </summary>
		public SettingsDataItem GetUpgradeData(int carGroup)
		{
			return new SettingsDataItem { RequiredLevel = RequiredLevel, Stars = Stars.GetCost(carGroup), Experience = Experience.GetCost(carGroup) };
		}
	}

	[Serializable]
	public class SettingsCarGroup
	{
		[XmlAttribute("a")] public int Group1;
		[XmlAttribute("b")] public int Group2;
		[XmlAttribute("c")] public int Group3;
		[XmlAttribute("d")] public int Group4;

		/// <summary>
		/// Groups 1 to 4 map to their fields, and any other value, such as 0 or 7, is charged at
		/// Group4.
		/// </summary>
		public int GetCost(int carGroup)
		{
			switch (carGroup)
			{
				case 1:
					return Group1;
				case 2:
					return Group2;
				case 3:
					return Group3;
				case 4:
					return Group4;
				default:
					return Group4;
			}
		}

		/// <summary>
		/// Expects exactly four values in group order, and any other count leaves every group
		/// unchanged. Each entry is converted to text and parsed. An entry that does not parse sets
		/// its group to 0, because TryParse writes 0 on failure, and a null list or null entry
		/// throws.
		/// </summary>
		public void SetValues(List<object> values)
		{
			if (values.Count != 4)
			{
				return;
			}

			int.TryParse(values[0].ToString(), out Group1);
			int.TryParse(values[1].ToString(), out Group2);
			int.TryParse(values[2].ToString(), out Group3);
			int.TryParse(values[3].ToString(), out Group4);
		}
	}
}
