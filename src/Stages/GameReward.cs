/*
 * Computes the coins, stars and experience earned for one run from its progress, attempt number,
 * car bonus and bonus counts, scaled by the economy settings in AppRunner.GameConfig. The game
 * mode decides which parts apply. Time Attack adds best-time, world-best and first-try rewards,
 * and Lost In Action adds a first-try reward. Free Ride recomputes progress and bonuses, and Valet
 * Parking turns progress into coins. The constructor fills every total.
 */
using Management;
using UnityEngine;

namespace Stages
{
  public struct GameReward
  {
    public int CoinsWorldsBest;
    public int CoinsTotal;
    public int StarsLevel;
    public int StarsExtras;
    public int StarsTotal;
    public int ExpLevel;
    public int ExpBestTime;
    public int ExpFirstTry;
    public int ExpExtras;
    public int ExpTotal;

    public GameReward(int progress, bool newBestTime, int attemptNr, int carBonus, int bonusStars, int bonusExp, AppRunner.GameModeType gameMode, bool worldsBest)
    {
      CoinsWorldsBest = 0;
      ExpBestTime = 0;
      ExpFirstTry = 0;
      if (gameMode == AppRunner.GameModeType.TimeAttack)
      {
        ExpBestTime = ((newBestTime ? carBonus : 0) + (worldsBest ? carBonus * AppRunner.GameConfig.Settings.Economy.WorldsBestExperience : 0)) * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier;
        CoinsWorldsBest = worldsBest ? AppRunner.GameConfig.Settings.Economy.WorldsBestCoins : 0;
        if(attemptNr == 1)
        {
          // On the first attempt, the first-try reward scales with progress: the full bonus at 3,
          // 66% at 2 and 33% at 1, truncated. For example, carBonus 2 with multiplier 10 gives 20,
          // 13 and 6; any other progress gives 0.
          switch(progress)
          {
            case 3: ExpFirstTry = carBonus * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier; break;
            case 2: ExpFirstTry = (int)(carBonus * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier * .66f); break;
            case 1: ExpFirstTry = (int)(carBonus * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier * .33f); break;
          }
        }
      }
      else if (gameMode == AppRunner.GameModeType.LostInAction)
      {
        ExpFirstTry = ((attemptNr == 1 ? carBonus : 0) * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier);
      }
      else if (gameMode == AppRunner.GameModeType.FreeRide)
      {
        // Progress is rounded down to whole groups of three, and the bonus is 0+1+...+(groups-1).
        // For example, progress 10 gives 3 groups, so progress becomes 9 and both bonuses become
        // 0+1+2 = 3.
        var newProgress = progress / 3;
        int newBonus = 0;
        for (int u = 1; u <= newProgress; u++) newBonus += u - 1;
        progress = newProgress * 3;
        bonusStars = newBonus;
        bonusExp = newBonus;
      }
      else if (gameMode == AppRunner.GameModeType.ValetParking)
      {
        // Valet Parking pays its progress as coins and earns no level stars. carBonus is fixed at
        // 1 so the later products are not scaled by the car.
        carBonus = 1;
        CoinsWorldsBest = progress;
        progress = 0;
      }
      
      StarsLevel = Mathf.RoundToInt(progress * carBonus * AppRunner.GameConfig.Settings.Economy.RewardsMultipler);
      StarsExtras = Mathf.RoundToInt(bonusStars * carBonus * AppRunner.GameConfig.Settings.Economy.RewardsMultipler);
      // For Valet Parking, the coin amount scaled by the rewards multiplier becomes the progress
      // used for level experience.
      if (gameMode == AppRunner.GameModeType.ValetParking) progress = Mathf.RoundToInt(CoinsWorldsBest * AppRunner.GameConfig.Settings.Economy.RewardsMultipler);

      ExpLevel = progress * carBonus * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier;
      ExpExtras = bonusExp * carBonus * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier;
      CoinsTotal = CoinsWorldsBest;
      StarsTotal = StarsLevel + StarsExtras;
      ExpTotal = ExpLevel + ExpBestTime + ExpFirstTry + ExpExtras;
    }
  }
}
