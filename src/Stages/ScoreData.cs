/*
 * A score entry: its time and whether it is the player's own record.
 */
namespace Stages
{
  public struct ScoreData
  {
    public bool MyRecord;
    public ushort Time;

    public ScoreData(bool myRecord, ushort time)
    {
      MyRecord = myRecord;
      Time = time;
    }
  }
}
