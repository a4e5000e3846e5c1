using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Base;

namespace Management
{
/// <summary>
/// Description: Main configuration file that will be deserialized when the game starts.
/// </summary>
[Serializable]
public class AppConfig : BaseBehaviour {
    public ConfigSettings Settings;
    public ConfigStage[] Stages;
    public ConfigCar[] Cars;
    public ConfigCustomization Customization;
    public List<ConfigAchievements> Achievements;

    /// <summary>
    /// Determines how many secunds a player should drive not to las any coins while surviving 1 km in "normal" difficulty
    /// </summary>
    public int DifficultyNormalSeconds; 
    
    /// <summary>
    /// Determines the amount of stars a player needs on his/her level to unlock next level's "hard" difficulty
    /// </summary>
    public int DifficultyHardStars;
    
    /// <summary>
    /// Determines the amount of experience a player needs to level up to proceed with "hard" difficulty
    /// </summary>
    public int DifficultyHardExperience; 
}

[Serializable]
[XmlRoot("R")]
public class ConfigSettings {
    [XmlElement("a")]
    public SettingsEconomy Economy = new SettingsEconomy();
    
    [XmlElement("b")]
    public SettingsCoreLoop CoreLoop = new SettingsCoreLoop();
    
    [XmlElement("c")]
    public SettingsCosts Costs = new SettingsCosts();
    
    [XmlElement("d")]
    public List< SettingsCars > Cars = new List< SettingsCars >();
    
    [XmlElement("h")]
    public SettingsGameModes GameModes = new SettingsGameModes();
    
    [XmlElement("e")]
    public List< SettingsStages > Stages = new List< SettingsStages >();    
    
    [XmlElement("f")]
    public List< SettingsPurchasesSkus > Purchases = new List< SettingsPurchasesSkus >();
    
    [XmlElement("g")]
    public SettingsGoogleAnalytics GoogleAnalytics = new SettingsGoogleAnalytics();
    
    [XmlElement("i")]
    public SettingsAdvertising Advertising = new SettingsAdvertising();
    
    [XmlElement("j")]
    public SettingsValetParking ValetParking = new SettingsValetParking();
    
    [XmlElement("k")]
    public SettingsFacebook Facebook = new SettingsFacebook();
    
    [XmlElement("l")]
    public SettingsRatingSystem RatingSystem = new SettingsRatingSystem();
    
    [XmlElement("m")]
    public SettingsLimitedOffer LimitedOffers = new SettingsLimitedOffer();
}

#region "Settings classes"

[Serializable]
public class SettingsEconomy {

    [XmlAttribute("a")]
    public int LevelUpStep;

    [XmlAttribute("b")]
    public float RewardsMultipler;

    [XmlAttribute("c")]
    public Byte ExperienceMultiplier;
    
    [XmlAttribute("d")]
    public Byte WelcomeBackCoins;

    [XmlAttribute("e")]
    public int WelcomeBackHours;
    
    [XmlAttribute("f")]
    public Byte WelcomeBackStars;

    [XmlAttribute("g")]
    public Byte WorldsBestCoins;

    [XmlAttribute("h")]
    public Byte WorldsBestExperience;

    [XmlAttribute("i")]
    public Byte GooglePlusOneReward;
}

[Serializable]
public class SettingsCoreLoop {
    /// <summary>
    /// These defaults apply when the attribute is absent from the XML.
    /// </summary>
    [XmlAttribute("a")]
    public int RefuelInterval = 90;
    
    [XmlAttribute("b")]
    public int RepairInterval = 180;
    
    [XmlAttribute("g")]
    public int RefuelIntervalOff = 450;

    [XmlAttribute("h")]
    public int RepairIntervalOff = 900;
    
    [XmlElement("c")]
    public SettingsCarGroup RefuelCost = new SettingsCarGroup();
    
    [XmlElement("d")]
    public SettingsCarGroup RepairCost = new SettingsCarGroup();

    [XmlElement("e")]
    public SettingsCarGroup RefuelCoinsCost = new SettingsCarGroup();

    [XmlElement("f")]
    public SettingsCarGroup RepairCoinsCost = new SettingsCarGroup();

    /// <summary>
    /// This is an element, not an attribute like the other ints here, so the server sends it as a
    /// child node.
    /// </summary>
    [XmlElement("l")]
    public int UnlimitedFuelRepairMinutes = 60;
}

#endregion
}
