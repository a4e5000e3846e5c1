using System;
using UnityEngine;
namespace Management {
public class ServerGift {
  public int Type;
  public int Amount;
}
public class ServerCarPrice {
  public byte CarType;
  public int Stars;
  public int Coins;
  public int StarsSkip;
  public int CoinsSkip;
  /// <summary>
  /// Zero until SetOrgValues copies the settings' values in.
  /// </summary>
  public int OrgStars;
  public int OrgCoins;
  /// <summary>
  /// Leaves Stars, Coins and the skip prices untouched; a null setCar throws
  /// NullReferenceException.
  /// </summary>
  public void SetOrgValues(SettingsCars setCar) {
    OrgStars = setCar.Stars;
    OrgCoins = setCar.Coins;
  }
} }
