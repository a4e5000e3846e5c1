/*
 * A maze path marker that reacts to the first object entering its trigger. It plays an optional
 * sound, reports a MazePath trigger to the GameManager, switches to its done materials and removes
 * this component.
 */
using Base;
using UnityEngine;
using UserInterface;

namespace Stages
{
  public class MazeWaypoint : BaseBehaviour
  {
    public GameManager GameManager { get; set; }
    public AudioClip HitSound;
    public Material Bottom;
    public Material TopDone;
    private bool _broken;

    private void OnTriggerEnter(Collider other)
    {
      if (_broken) return;
      if (HitSound != null) NGUITools.PlaySound(HitSound);
      _broken = true;
      GameManager.CarTrigger(GameManager.PenaltyType.MazePath);
      renderer.materials = new [] { Bottom, TopDone };
      Destroy(this);
    }
  }
}
