/*
 * Pop-up value floats for stars, coins, fuel, damage and experience. ToolbarFloats.Reset hides all
 * five at once. Each ToolbarFloat shows a signed, digit-grouped number and replays its position
 * tween. UpdatePosition moves the float sideways and keeps the tween's path on the same x.
 */
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarFloats
    {
        public ToolbarFloat Stars;
        public ToolbarFloat Coins;
        public ToolbarFloat Fuel;
        public ToolbarFloat Damage;
        public ToolbarFloat Experience;

        public void Reset()
        {
			Stars.DisableFloat();
            Coins.DisableFloat();
			Fuel.DisableFloat();
			Damage.DisableFloat();
            Experience.DisableFloat();
        }
    }

    [System.Serializable]
    public class ToolbarFloat
    {
        public GameObject Float;
        public UILabel Value;
        public TweenPosition Tween;
        
		public void Animate(int value)
        {
			// Positive values get a leading plus, negative values keep their own minus, and zero
			// shows bare. For example, 1500 becomes "+1,500".
			Value.text = string.Format("{0}{1:#,##0}", value > 0 ? "+" : string.Empty, value);
            Tween.Reset();
            Float.SetActive(true);
            Tween.Play(true);
        }

        public void DisableFloat() 
        {
            Float.SetActive(false);
        }

        public void UpdatePosition(float posX)
        {
            var fp = Float.transform.localPosition;
            fp.x = posX;
            Float.transform.localPosition = fp;

            // Vector3 is a value type, so from and to are copied, edited and written back. Only x
            // changes, which leaves the tween's vertical travel as it was.
            var fTween = Tween.from;
            fTween.x = fp.x;
            Tween.from = fTween;
            fTween = Tween.to;
            fTween.x = fp.x;
            Tween.to = fTween;
        }
    }
}
