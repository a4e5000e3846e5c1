/*
 * A survey row that shows its question as "number. text" and flips its checked state and checkbox
 * sprite on every click. RateHelper reads Id and Checked from it when reporting the survey.
 */
namespace UserInterface
{
	using global::Base;
	using UnityEngine;

	public class RateSurveyQuestion : BaseBehaviour
	{
		public UILabel		Description;
		public UISprite		Checkbox;

		[HideInInspector] 
		public int			Id { get; private set; }

		[HideInInspector] 
		public bool			Checked { get; private set; }

		#region Init

		public void Refresh(int nr, int id, string description)
		{
			Id = id;
			Description.text = string.Format("{0}. {1}", nr, description);
		}
		#endregion

		#region Click Events
		void CheckboxClick()
		{
			Checked = !Checked;
			Checkbox.spriteName = Checked ? UserInterfaceHelper.CheckboxOnSpriteName : UserInterfaceHelper.CheckboxOffSpriteName;
		}

		#endregion
	}
}
