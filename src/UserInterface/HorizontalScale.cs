using UnityEngine;

namespace UserInterface
{
    /// <summary>
    /// Scales this object uniformly so a layout built for PixelPerfectWidth fills the actual screen
    /// width.
    /// </summary>
    public class HorizontalScale : MonoBehaviour
    {
        /// <summary>
        /// The width in pixels this game is suppose to have.
        /// </summary>
        public float PixelPerfectWidth = 1280;

        private void Start()
        {
            var root = FindObjectOfType(typeof(UIRoot)) as UIRoot;
            // E.g. a 1920-wide screen with adjustment 1 gives 1920 / 1280 = 1.5. Needs a UIRoot in
            // the scene, or root is null and this throws.
            var ratio = Screen.width / PixelPerfectWidth * root.pixelSizeAdjustment;
            // Skips the write when the ratio is exactly 1, leaving any preset scale as it is.
            if (ratio < 1 || ratio > 1)
            {
                // Z stays 1 so depth is not scaled.
                gameObject.transform.localScale = new Vector3(ratio, ratio, 1);
            }
        }
    }
}
