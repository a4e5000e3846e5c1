/*
 * Editor settings for one stage layout, where each flag turns a named group of stage objects on or
 * off. ApplyProperties pushes every flag to the scene through SetStageObjectActive and returns a
 * status message. GetDisabledSceneObjects lists the names of the groups switched off as a
 * comma-separated string.
 */
using System.Linq;
using Base;
using UnityEngine;

namespace Stages
{
  public class StageEditor1 : StageEditor
  {
    public bool RoadLines = true;
    public bool LampsWest = true;
    public bool LampsNorth = true;
    public bool LampsEast = true;
    public bool LampsSouth = true;
    public bool LampsNear = true;
    public bool LampsFar = true;
    public bool WallsNear = true;
    public bool WallsFar = true;
    public bool GateLeft = true;
    public bool GateRight = true;

    /// <summary>
    /// Turns flags into a string of 1s and 0s in argument order; for example, (true, false, true)
    /// gives "101".
    /// </summary>
    private string ToBitString(params bool[] flags)
    {
      return flags.Aggregate(string.Empty, (current, flag) => current + (flag ? "1" : "0"));
    }

    public override string ApplyProperties()
    {
      // Without a StageManager reference, nothing is changed and an error message is returned.
      if(StageManager == null)
      {
        return "Nie ustawiono referencji dla StageManager!";
      }

      SetStageObjectActive("RoadLines", RoadLines);
      SetStageObjectActive("StreetLightsEast", LampsEast);
      SetStageObjectActive("StreetLightsWest", LampsWest);
      SetStageObjectActive("StreetLightsNorth", LampsNorth);
      SetStageObjectActive("StreetLightsFar", LampsFar);
      SetStageObjectActive("StreetLightsNear", LampsNear);
      SetStageObjectActive("StreetLightsSouth", LampsSouth);
      SetStageObjectActive("InnerWallsFar", WallsFar);
      SetStageObjectActive("InnerWallsNear", WallsNear);
      SetStageObjectActive("EntranceGateLeft", GateLeft);
      SetStageObjectActive("EntranceGateRight", GateRight);

      return "Pomyślnie zastosowano zmiany.";
    }

    public override string GetDisabledSceneObjects()
    {
      // A separator is added only when the result is already non-empty, so there is never a
      // leading comma. For example, RoadLines and GateRight off gives
      // "RoadLines,EntranceGateRight", and all flags on gives an empty string.
      string result = string.Empty;
      if (!RoadLines) result += (result.Length == 0 ? string.Empty : ",") + "RoadLines";
      if (!LampsEast) result += (result.Length == 0 ? string.Empty : ",") + "StreetLightsEast";
      if (!LampsWest) result += (result.Length == 0 ? string.Empty : ",") + "StreetLightsWest";
      if (!LampsNorth) result += (result.Length == 0 ? string.Empty : ",") + "StreetLightsNorth";
      if (!LampsSouth) result += (result.Length == 0 ? string.Empty : ",") + "StreetLightsSouth";
      if (!LampsFar) result += (result.Length == 0 ? string.Empty : ",") + "StreetLightsFar";
      if (!LampsNear) result += (result.Length == 0 ? string.Empty : ",") + "StreetLightsNear";
      if (!WallsFar) result += (result.Length == 0 ? string.Empty : ",") + "InnerWallsFar";
      if (!WallsNear) result += (result.Length == 0 ? string.Empty : ",") + "InnerWallsNear";
      if (!GateLeft) result += (result.Length == 0 ? string.Empty : ",") + "EntranceGateLeft";
      if (!GateRight) result += (result.Length == 0 ? string.Empty : ",") + "EntranceGateRight";
      return result;
    }
  }
}
