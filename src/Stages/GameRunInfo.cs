/*
 * Holds the setup and results of one run: mode, car, stage, level, attempt, park outcome, reward,
 * progress and best-time values. The constructor fills only the setup fields and clears Processed.
 * Outcome and result fields keep their defaults until they are assigned.
 */
using Management;

namespace Stages 
{
  public class GameRunInfo 
  {
    public bool Processed;
    public bool ProcessedWorldRecord;
    public AppRunner.GameModeType GameMode;
    public byte CarType;
    public AppRunner.StageType StageType;
    public int LevelNumber;
    public bool LastLevel;
    public ParkActionType ParkAction;
    public GameReward Reward;
    public int Attempt;
    public int ParkingStreak;
    public float LevelDistance;
    public int ProgressOld;
    public int ProgressNew;
    public bool BestTimeDone;
    public float BestTimeOld;
    public float BestTimeNew;
    public float WorldsRecordOld;
    public bool WorldsBestTime;
    public enum ParkActionType
    {
      Parked,
      TooSlow,
      Crashed,
      StageCompleted,
    }

    public GameRunInfo(AppRunner.GameModeType gameMode, byte carType, AppRunner.StageType stageType, int levelNumber, bool lastLevel, float distance, int attempt, int parkingStreak)
    {
      GameMode = gameMode;
      CarType = carType;
      StageType = stageType;
      LevelDistance = distance;
      LevelNumber = levelNumber;
      LastLevel = lastLevel;
      Processed = false;
      Attempt = attempt;
      ParkingStreak = parkingStreak;
    }

    /// <summary>
    /// Parked and StageCompleted count as success, while TooSlow and Crashed count as failure, so
    /// each outcome falls in exactly one of the two.
    /// </summary>
    public bool ParkSuccess
    {
      get { return ParkAction == ParkActionType.Parked || ParkAction == ParkActionType.StageCompleted; }
    }

    public bool ParkFailure
    {
      get { return ParkAction == ParkActionType.TooSlow || ParkAction == ParkActionType.Crashed; }
    }
  }
}
