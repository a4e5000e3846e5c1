/*
 * Holds a player's saved profile as plain classes that XmlSerializer maps to compact XML.
 * ProfilePlayer is the root and owns the cars, stages, level records, statistics, feature
 * counters, achievements and ad entries. Field initializers supply the defaults a new profile
 * starts with. ProfilePlayer also turns cumulative Experience into a player level using the
 * economy LevelUpStep from AppRunner.GameConfig. When the level rises, it notifies the first
 * AppBaseMenu found in the scene through SendMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Management;
using UnityEngine;

namespace Profiles
{
  [Serializable]
  public class ProfileOptionsGraphics
  {
    [XmlAttribute("g1")]
    public Boolean InvertLayout = false;
    [XmlAttribute("g2")]
    public Single LayoutAlpha = 1.0f;
    [XmlAttribute("g3")]
    public Boolean HighQuality = true;
    [XmlAttribute("g4")]
    public Byte RealReflections = 0;
    [XmlAttribute("g5")]
    public Boolean HighQualityEnv = true;
  }

  [Serializable]
  public class ProfileOptionsCustomization
  {
    [XmlAttribute("c1")]
    public Boolean CustomLicensePlate = false;
    [XmlAttribute("c2")]
    public String CustomLicensePlateText = "CPG 3D";
  }

  [Serializable]
  public class ProfileOptionsSound
  {
    [XmlAttribute("s1")]
    public Boolean MuteMusic = false;
    [XmlAttribute("s2")]
    public Boolean MuteSound = false;
  }

  [Serializable]
  [XmlRoot("player")]
  public class ProfilePlayer
  {
    /// <summary>
    /// The short XML names are the stored format. If one is renamed, values saved under the old
    /// name are no longer read back, and the field keeps its initializer default.
    /// </summary>
    [XmlAttribute("ver")]
    public Int32 Version = 1;

    [XmlAttribute("pid")]
    public Int32 AccountId;
    [XmlAttribute("pkey")]
    public String AccountKey = String.Empty;
    [XmlAttribute("pname")]
    public String AccountName = String.Empty;
    [XmlAttribute("pcheater")]
    public Boolean AccountCheater = false;

    [XmlElement("p0")]
    public Int32 PlayerLevel = 1;
    [XmlElement("p1")]
    public Int32 OwnedStars;
    [XmlElement("p2")]
    public Int32 OwnedCoins;
    [XmlElement("p3")]
    public Int32 TotalStars;
    [XmlElement("p4")]
    public Int32 TotalCoins;
    [XmlElement("p5")]
    public Int32 Experience;
    [XmlElement("p7")]
    public Int32 SessionNr;

    [XmlElement("p8")]
    public Boolean FacebookLoginDone;
    [XmlElement("p9")]
    public Boolean FacebookLikeDone;
    [XmlElement("p10")]
    public Boolean FacebookLikeCheck;
    [XmlElement("p19")]
    public Int32 FacebookStory;
    [XmlElement("p12")]
    public Byte RatingAttempts;
    [XmlElement("p13")]
    public Single RatingNextAttempt = -1.0f;
    [XmlElement("p14")]
    public Boolean RatingDidintLike;
    [XmlElement("p15")]
    public Boolean RatingCompleted;
    [XmlElement("p16")]
    public Boolean GooglePlusOneDone;
    [XmlElement("p21")]
    public Boolean GooglePlusOneCheck;

    [XmlElement("p6")]
    public Boolean TutorialDone;
    [XmlElement("p11")]
    public Boolean TutorialShopDone;
    [XmlElement("p20")]
    public Boolean TutorialCarDone;

    [XmlElement("pp1")]
    public ProfileStatistics Statistics = new ProfileStatistics();
    [XmlArray("pp2")]
    [XmlArrayItem("c")]
    public List<ProfilePlayerCar> UnlockedCars = new List<ProfilePlayerCar>();
    [XmlArray("pp3")]
    [XmlArrayItem("s")]
    public List<ProfilePlayerStage> CompletedStages = new List<ProfilePlayerStage>();
    [XmlArray("pp4")]
    [XmlArrayItem("l")]
    public List<ProfilePlayerLevel> Levels = new List<ProfilePlayerLevel>();
    [XmlElement("pp5")]
    public ProfileLastGame LastGame = new ProfileLastGame();
    [XmlElement("pp6")]
    public ProfileFeatures UnlockedFeatures = new ProfileFeatures();
    /// <summary>
    /// Without XmlArray, XmlSerializer writes each achievement as its own pp7 element directly
    /// under the player element, not inside a wrapper element.
    /// </summary>
    [XmlElement("pp7")]
    public List<ProfilePlayerAchievement> Achievements = new List<ProfilePlayerAchievement>();
    [XmlElement("pp8")]
    public ProfileValetParking ValetParking = new ProfileValetParking();
    [XmlArray("pp9")]
    [XmlArrayItem("a")]
    public List<ProfileAds> Ads = new List<ProfileAds>();

    /// <summary>
    /// Finds the level record matching all four keys by a linear scan of Levels. If none matches, a
    /// new record with zeroed results is appended and returned. So the result is never null, and
    /// repeated calls with the same keys return the same instance, which callers can update in
    /// place.
    /// </summary>
    public ProfilePlayerLevel GetLevel(Byte gameMode, Byte stage, Byte car, Int32 levelNr)
    {
      ProfilePlayerLevel lvl = Levels.FirstOrDefault(l => l.GameMode == gameMode && l.Stage == stage && l.Car == car && l.LevelNumber == levelNr);
      if (lvl == null)
      {
        lvl = new ProfilePlayerLevel { GameMode = gameMode, Stage = stage, Car = car, LevelNumber = levelNr };
        Levels.Add(lvl);
      }
      return lvl;
    }

    /// <summary>
    /// Recomputes PlayerLevel from Experience, which is cumulative. Leaving level n costs n ×
    /// LevelUpStep, so reaching level L takes LevelUpStep × L(L−1)/2 in total. The first loop
    /// removes the cost of the levels already reached, and the while loop spends the remainder on
    /// further levels. With step 100, PlayerLevel 1 and Experience 350: 350 → 250 (level 2, next
    /// cost 200), then 250 → 50 (level 3, next cost 300), then stop at level 3.
    /// </summary>
    public void UpdatePlayerLevel()
    {
      Single exp = Experience;
      for (Int32 i = 1; i < PlayerLevel; ++i)
      {
        exp -= i * AppRunner.GameConfig.Settings.Economy.LevelUpStep;
      }
      Int32 lvl = PlayerLevel;
      Single step = lvl * AppRunner.GameConfig.Settings.Economy.LevelUpStep;
      while (exp >= step)
      {
        exp -= step;
        lvl++;
        step = lvl * AppRunner.GameConfig.Settings.Economy.LevelUpStep;
      }

      // PlayerLevel only ever rises here. If Experience is below the total for the current level,
      // the remainder is negative, the while loop never runs and the level stays.
      if (lvl > PlayerLevel)
      {
        // The args take the old level before PlayerLevel is overwritten.
        LevelUpEventArgs args = new LevelUpEventArgs(PlayerLevel, lvl);
        PlayerLevel = lvl;
        // Notification is best effort. The new level is stored even when no AppBaseMenu exists in
        // the scene, and DontRequireReceiver tolerates a GameObject with no PlayerOnLevelUp
        // method.
        AppBaseMenu menu = UnityEngine.Object.FindObjectOfType(typeof(AppBaseMenu)) as AppBaseMenu;
        if (menu != null)
        {
          menu.SendMessage("PlayerOnLevelUp", args, SendMessageOptions.DontRequireReceiver);
        }
      }
    }

    /// <summary>
    /// Returns the fraction of the current level completed, using the same cost rule as
    /// UpdatePlayerLevel: Experience minus the cost of all lower levels, divided by the current
    /// level's cost. With step 100, PlayerLevel 3 and Experience 350, the result is (350 − 100 −
    /// 200) / 300 ≈ 0.17. The value can fall outside 0..1 if Experience changed since
    /// UpdatePlayerLevel last ran.
    /// </summary>
    public Single GetPlayerLevelProgress()
    {
      Single step = PlayerLevel * AppRunner.GameConfig.Settings.Economy.LevelUpStep;
      Single exp = Experience;
      for (Int32 i = 1; i < PlayerLevel; ++i)
      {
        exp -= i * AppRunner.GameConfig.Settings.Economy.LevelUpStep;
      }
      return exp / step;
    }
  }

  [Serializable]
  public class ProfilePlayerCar
  {
    [XmlIgnore]
    public const Int32 MaxCarUpgrades = 18;
    [XmlIgnore]
    public const Single MaxUpgradeSpeed = 50.0f;
    [XmlIgnore]
    public const Single MaxUpgradeAcceleration = 50.0f;
    [XmlIgnore]
    public const Single MaxUpgradeBrakes = 100.0f;
    [XmlIgnore]
    public const Single MaxUpgradeTurning = 6.5f;
    [XmlIgnore]
    public const Single MinTurning = 4.0f;
    [XmlIgnore]
    public const Single MaxUpgradeFuel = 20.0f;
    [XmlIgnore]
    public const Single MaxUpgradeStrength = 25.0f;

    [XmlAttribute("c18")]
    public Byte Type;
    [XmlAttribute("c2")]
    public Single DistanceDriven;
    [XmlAttribute("c3")]
    public Int32 StarsWon;
    [XmlAttribute("c4")]
    public Int32 CoinsWon;
    [XmlAttribute("c5")]
    public Int32 UpgradeSpeed;
    [XmlAttribute("c6")]
    public Int32 UpgradeAcceleration;
    [XmlAttribute("c7")]
    public Int32 UpgradeBraking;
    [XmlAttribute("c8")]
    public Int32 UpgradeTurning;
    [XmlAttribute("c10")]
    public Int32 UpgradeDamage;
    [XmlAttribute("c11")]
    public Int32 UpgradeFuel;
    [XmlAttribute("c12")]
    public Int32 CurrentDamage;
    [XmlAttribute("c13")]
    public Int32 CurrentFuel;
    [XmlAttribute("c16")]
    public Int32 MaxDamage;
    [XmlAttribute("c17")]
    public Int32 MaxFuel;
    [XmlAttribute("c14")]
    public Int32 BodyColorNr;
    [XmlAttribute("c15")]
    public Int32 RimsSetNr;

    /// <summary>
    /// Owned color and rim numbers are each kept as one comma-separated string, such as "0,3,7",
    /// and are extended by AddColor and AddRim.
    /// </summary>
    [XmlElement("c19")]
    public String OwnedColors = String.Empty;
    [XmlElement("c20")]
    public String OwnedRims = String.Empty;

    [XmlIgnore]
    public Int32 UpgradeLevel { get { return UpgradeSpeed + UpgradeAcceleration + UpgradeBraking + UpgradeTurning + UpgradeDamage + UpgradeFuel; } }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances while loading, so
    /// this one stays beside the typed constructor.
    /// </summary>
    public ProfilePlayerCar()
    {
    }

    public ProfilePlayerCar(Byte type)
    {
      Type = type;
    }

    /// <summary>
    /// Appends nr to OwnedColors; a null or empty string becomes just the number. Duplicates are
    /// not filtered, so adding 3 to "0,3" gives "0,3,3".
    /// </summary>
    public void AddColor(Int32 nr)
    {
      if (String.IsNullOrEmpty(OwnedColors))
      {
        OwnedColors = nr.ToString();
        return;
      }
      var cs = OwnedColors.Split(',').ToList();
      cs.Add(nr.ToString());
      OwnedColors = String.Join(",", cs.ToArray());
    }

    /// <summary>
    /// Same scheme as AddColor, applied to OwnedRims.
    /// </summary>
    public void AddRim(Int32 nr)
    {
      if (String.IsNullOrEmpty(OwnedRims))
      {
        OwnedRims = nr.ToString();
        return;
      }
      var rs = OwnedRims.Split(',').ToList();
      rs.Add(nr.ToString());
      OwnedRims = String.Join(",", rs.ToArray());
    }
  }

  [Serializable]
  public class ProfilePlayerStage
  {
    [XmlAttribute("s")]
    public Byte StageType;
    [XmlAttribute("g")]
    public Byte GameMode;
    [XmlAttribute("c")]
    public Byte Car;

    /// <summary>
    /// Kept for XmlSerializer, for the same reason as ProfilePlayerCar's empty constructor.
    /// </summary>
    public ProfilePlayerStage()
    {
    }

    public ProfilePlayerStage(Byte stageType, Byte gameMode, Byte car)
    {
      StageType = stageType;
      GameMode = gameMode;
      Car = car;
    }
  }

  /// <summary>
  /// GameMode, Stage, Car and LevelNumber together form the key that GetLevel matches on, and the
  /// remaining fields hold that level's results.
  /// </summary>
  [Serializable]
  public class ProfilePlayerLevel
  {
    [XmlAttribute("l9")]
    public Byte GameMode;
    [XmlAttribute("l1")]
    public Byte Stage;
    [XmlAttribute("l10")]
    public Byte Car;
    [XmlAttribute("l4")]
    public Int32 LevelNumber;
    [XmlAttribute("l5")]
    public Single BestTime;
    [XmlAttribute("l6")]
    public Int32 StarsWon;
    [XmlAttribute("l7")]
    public Int32 ProgressPoints;
    [XmlAttribute("l8")]
    public Int32 Attempt;
  }

  [Serializable]
  public class ProfileFeatures
  {
    [XmlAttribute("f1")]
    public Int32 FreeRepaints = 1;
    [XmlAttribute("f2")]
    public Int32 FreeRims = 1;
    [XmlAttribute("f3")]
    public Int32 FreeFlashbacks = 20;
    [XmlAttribute("f4")]
    public Int32 FreeRefuels = 1;
    [XmlAttribute("f5")]
    public Int32 FreeRepairs = 1;
    [XmlAttribute("f6")]
    public Int32 FreeUpgrades = 5;
    [XmlAttribute("f7")]
    public Int32 FreeSkipLevel = 1;
    [XmlAttribute("f8")]
    public Int32 UnlimitedFuelRepairSeconds = -1;
  }

  [Serializable]
  public class ProfileLastGame
  {
    [XmlAttribute("g2")]
    public Byte GameMode;
    [XmlAttribute("g3")]
    public Byte Stage;
    [XmlAttribute("g4")]
    public Byte Level = 1;
    [XmlAttribute("g5")]
    public DateTime QuitDate;
    [XmlAttribute("g6")]
    public Byte Car = 100;
  }

  /// <summary>
  /// With no XML attributes, these fields are written as child elements named after the fields
  /// themselves.
  /// </summary>
  [Serializable]
  public class ProfilePlayerAchievement
  {
    public Int32 Id;
    public Int32 Progress;
    public Boolean HaveSeen;
  }

  [Serializable]
  public class ProfileValetParking
  {
    [XmlElement("a")]
    public DateTime? LastWork;
    [XmlElement("b")]
    public DateTime? NextWork;
    [XmlAttribute("c")]
    public UInt16 CurrentStreak;
  }

  [Serializable]
  public class ProfileAds
  {
    [XmlAttribute("a")]
    public DateTime Created;
    [XmlAttribute("b")]
    public Byte AdNetwork;
    [XmlAttribute("c")]
    public Byte AdType;
    [XmlAttribute("d")]
    public Boolean Enabled;
  }

  /// <summary>
  /// Carries the old and new player levels to PlayerOnLevelUp receivers, and is not part of the
  /// saved profile.
  /// </summary>
  public class LevelUpEventArgs : EventArgs
  {
    public Int32 Before;
    public Int32 After;

    public LevelUpEventArgs(Int32 before, Int32 after)
    {
      Before = before;
      After = after;
    }
  }

  /// <summary>
  /// XmlRoot applies only when statistics are serialized on their own; inside ProfilePlayer they
  /// are written as the pp1 element.
  /// </summary>
  [Serializable]
  [XmlRoot("statistics")]
  public class ProfileStatistics
  {
    [XmlElement("s1")]
    public ProfileStatisticsTotals Totals = new ProfileStatisticsTotals();
    [XmlElement("s2")]
    public ProfileStatisticsItems Items = new ProfileStatisticsItems();
  }


  [Serializable]
  public class ProfileStatisticsTotals
  {
    [XmlAttribute("t1")]
    public Single TimeInGame;
    [XmlAttribute("t2")]
    public Int32 Flashbacks;
    [XmlAttribute("t3")]
    public Int32 RoadConesHit;
    [XmlAttribute("t4")]
    public Int32 MirrorsBreaked;
    [XmlAttribute("t5")]
    public Int32 LevelsSkipped;
    [XmlAttribute("t6")]
    public Int32 Refuels;
    [XmlAttribute("t7")]
    public Int32 Repairs;
    [XmlAttribute("t8")]
    public Int32 RefuelsAds;
    [XmlAttribute("t9")]
    public Int32 RepairsAds;

    [XmlAttribute("t10")]
    public Int32 ChangedRims;
    [XmlAttribute("t11")]
    public Int32 ChangedColor;
    [XmlAttribute("t12")]
    public Int32 ChangedLicensePlates;
    [XmlAttribute("t13")]
    public Int32 WorldRecord;

    [XmlElement("tt1")]
    public ProfileStatisticsTotalsByMode GamesTimeAttack = new ProfileStatisticsTotalsByMode();
    [XmlElement("tt2")]
    public ProfileStatisticsTotalsByMode GamesFreeRide = new ProfileStatisticsTotalsByMode();
    [XmlElement("tt3")]
    public ProfileStatisticsTotalsByMode GamesLostInAction = new ProfileStatisticsTotalsByMode();
    [XmlElement("tt4")]
    public ProfileStatisticsTotalsByMode GamesValetParking = new ProfileStatisticsTotalsByMode();
  }

  [Serializable]
  public class ProfileStatisticsTotalsByMode
  {
    [XmlAttribute("m1")]
    public Int32 Won;
    [XmlAttribute("m2")]
    public Int32 Crashed;
    [XmlAttribute("m3")]
    public Int32 TooSlow;
    [XmlAttribute("m4")]
    public Single DistanceDriven;
  }

  [Serializable]
  public class ProfileStatisticsItems
  {
    [XmlAttribute("i1")]
    public Int32 StarsWon;
    [XmlAttribute("i2")]
    public Int32 StarsSpend;
    [XmlAttribute("i3")]
    public Int32 StarsBought;
    [XmlAttribute("i4")]
    public Int32 CoinsWon;
    [XmlAttribute("i5")]
    public Int32 CoinsSpend;
    [XmlAttribute("i6")]
    public Int32 CoinsBought;
  }
}
