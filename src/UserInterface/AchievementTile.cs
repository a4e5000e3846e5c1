/*
 * Holds the achievement config id that one grid tile shows, plus the sprites and labels that the
 * achievements screen recolours for that id.
 */
using Base;
using UnityEngine;

namespace UserInterface {

    public class AchievementTile : BaseBehaviour {
        /// <summary>
        /// Matched against achievement config ids on each refresh; a tile whose id has no config
        /// entry keeps its previous look.
        /// </summary>
        public int Id;
        public AchievementTileObjects Tile;
    }

    [System.Serializable]
    public class AchievementTileObjects {
        public UISprite Background;
        public UISprite IconTrophy;
        public UISprite IconDone;
        public UILabel Title;
        public UILabel Description;
        public UILabel Completed;
        public GameObject NewAchi;
        public GameObject StarsHolder;
        public UISprite[] Stars;
    }
}
