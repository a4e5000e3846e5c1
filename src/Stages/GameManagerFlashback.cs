/*
 * Pairs a car flashback with a time value; it holds data only.
 */
using Cars;

namespace Stages
{
  public class GameManagerFlashback
  {
    public CarFlashback Car;
    public float Time;
  }
}
