/*
 * Holds one color tile's sprites, lock icon and color index; the repaint screen tints the image,
 * swaps the background sprite to mark selection and sets ColorNr to the tile's position.
 */
using Base;
using UnityEngine;

namespace UserInterface
{
    public class CustomizationRepaintTile : BaseBehaviour
    {
        public UISprite Image;
        public UISprite Background;
        public GameObject LockedIcon;
        public int ColorNr;

        public void UpdateColor(Color color)
        {
            Image.color = color;
        }

        public void UpdateImage(string spriteName)
        {
            Image.spriteName = spriteName;
        }

        public void UpdateBackImage(string spriteName)
        {
            Background.spriteName = spriteName;
        }
    }
}
