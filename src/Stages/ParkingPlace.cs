/*
 * Configures one parking spot from saved finish data: which zone marker is shown, which of its
 * four corner posts appear, and where its camera sits.
 */
using Base;
using UnityEngine;

namespace Stages
{
  public class ParkingPlace : BaseBehaviour
  {
    public GameObject PostFL;
    public GameObject PostFR;
    public GameObject PostRL;
    public GameObject PostRR;
    public GameObject Zone;
    public GameObject ZoneDirection;
    public GameObject ParkingPlaceCamera;

    public string ID;
    public bool ParkingDirection;
    public bool PostFrontLeft;
    public bool PostFrontRight;
    public bool PostRearLeft;
    public bool PostRearRight;

    /// <summary>
    /// ParkingDirection chooses between the plain zone and the direction zone, so exactly one of
    /// them is active. Each post is shown only when its flag is set. The camera position and angles
    /// are local to its parent.
    /// </summary>
    public void Initialize(SerialFinish place)
    {
      ParkingDirection = place.ParkingDirection;
      PostFrontLeft = place.PostFrontLeft;
      PostFrontRight = place.PostFrontRight;
      PostRearLeft = place.PostRearLeft;
      PostRearRight = place.PostRearRight;

      Zone.SetActive(!ParkingDirection);
      ZoneDirection.SetActive(ParkingDirection);
      PostFL.SetActive(PostFrontLeft);
      PostFR.SetActive(PostFrontRight);
      PostRL.SetActive(PostRearLeft);
      PostRR.SetActive(PostRearRight);

      ParkingPlaceCamera.transform.localPosition = place.ParkingCamera.Position;
      ParkingPlaceCamera.transform.localEulerAngles = place.ParkingCamera.Rotation;
    }

    /// <summary>
    /// Hides all four posts without changing the post flags.
    /// </summary>
    public void DisablePosts()
    {
      PostFL.SetActive(false);
      PostFR.SetActive(false);
      PostRL.SetActive(false);
      PostRR.SetActive(false);
    }
  }
}
