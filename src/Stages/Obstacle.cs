/*
 * Reports the first collision or trigger entry to the GameManager, as a crash or a trigger of the
 * set penalty type, and can then hide the object.
 */
using Base;
using UnityEngine;
using UserInterface;

namespace Stages
{
  public class Obstacle : BaseBehaviour
  {
    public GameManager GameManager { get; set; }
    public GameManager.PenaltyType Type;
    public bool DisableOnHit;
    public AudioClip HitSound;
    private bool _broken;

    private void OnCollisionEnter(Collision collision)
    {
      // Collisions with objects tagged IgnoreCrash are skipped entirely.
      if (collision.gameObject.tag == "IgnoreCrash") return;
      // The sound plays on every collision because it comes before the _broken check, but the
      // crash is reported only once.
      if (HitSound != null && !UserInterfaceHelper.Managers.Profiles.Options.Sound.MuteSound) NGUITools.PlaySound(HitSound);
      if (_broken) return;

      _broken = true;
      GameManager.CarCrash(Type);

      if(DisableOnHit)
      {
        gameObject.SetActive(false);
      }
    }

    private void OnTriggerEnter(Collider other)
    {
      if (_broken) return;

      if (HitSound != null && !UserInterfaceHelper.Managers.Profiles.Options.Sound.MuteSound) NGUITools.PlaySound(HitSound);
      _broken = true;
      GameManager.CarTrigger(Type);

      if (DisableOnHit)
      {
        gameObject.SetActive(false);
      }
    }
  }
}
