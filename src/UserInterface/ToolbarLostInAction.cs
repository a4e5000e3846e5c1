/*
 * Waypoint progress and bonus stars for lost-in-action runs. Reset must come first. It stores the
 * waypoint total that RefreshProgress divides by, destroys any stars left from an earlier run, and
 * spawns one star per bonus under Grid. RefreshBonus then recolours the star for a bonus that has
 * been reached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarLostInAction
    {
        public GameObject Holder;

        public UILabel Reward;
        public UILabel Progress;
        public UISprite ProgressBarSprite;
        public GameObject StarPrefab;
        public Transform Grid;

        private int _waypoints;
        private List<UISprite> _bonusStars = new List<UISprite>();

        public void Reset(int rewards, int bonus, int waypoints)
        {
            _waypoints = waypoints;

            ProgressBarSprite.width = 0;
            Progress.text = "0/" + _waypoints;
            // Shows the reward count, with a trailing " +" when there are bonus stars.
            Reward.text = rewards + (bonus > 0 ? " +" : string.Empty);

            foreach (var star in _bonusStars)
            {
                Object.Destroy(star.gameObject);
            }
            _bonusStars.Clear();

            // Stars sit 20 units apart for up to six bonuses. Beyond that the spacing shrinks so
            // the row stays about 120 wide; 8 bonuses give 120/8 = 15.
            var steps = bonus <= 6 ? 20 : Mathf.FloorToInt(120 / bonus);

            for (int i = 0; i < bonus; i++)
            {
                var star = Object.Instantiate(StarPrefab) as GameObject;
                star.transform.parent = Grid;
                star.name = "Star_" + i;
                star.transform.localPosition = new Vector3(i * steps, 0.0f, 0.0f);
                star.transform.localScale = Vector3.one;
                star.SetActive(true);

                var bonusSprite = star.GetComponent<UISprite>();
                _bonusStars.Add(bonusSprite);
            }
        }

        public void RefreshProgress(int progress)
        {
            // The bar width grows linearly up to 244 at full progress, so 3 of 12 waypoints gives
            // 61.
            ProgressBarSprite.width = (int)(progress * 1.0f / _waypoints * 244);
			Progress.text = progress + "/" + _waypoints;
        }

        public void RefreshBonus(int bonus)
        {
            // bonus counts from 1, so bonus 1 whitens the first star. Values above the star count
            // are ignored.
            if (bonus <= _bonusStars.Count)
            {
                _bonusStars[bonus - 1].color = Color.white;
            }
        }
    }
}
