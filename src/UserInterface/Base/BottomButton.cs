/*
 * Swaps the On, Off and Disabled objects to show an NGUI button's hover, pressed and disabled
 * looks. On click it plays a sound and sends BottomButtonClick with ClickScene to ClickTarget.
 */
using Base;
using UnityEngine;

namespace UserInterface.Base
{
	public class BottomButton : BaseBehaviour
	{
		public GameObject ClickTarget;
		public UserInterfaceHelper.SceneType ClickScene;
		public GameObject On;
		public GameObject Off;
		public GameObject Disabled;

		private bool _isEnabled;

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				// The field is set before OnHover is called, because OnHover returns early while
				// it is false.
				_isEnabled = value;
				if(_isEnabled) // Делаем кнопку активной
				{
					if(Disabled) // Отктючаем отображение "бездействия"
						Disabled.SetActive(false);
					OnHover(false); // Обрабатываем событие
				}
				else // Отключаем кнопку
				{
					// On and Off are used without a null check, so both must be assigned; Disabled
					// is optional.
					On.SetActive(false); // Убираем отображение "удержания"
					Off.SetActive(false); // Убираем отображение "бездействия"
					if(Disabled) // Включаем отображение "отключенности" 
						Disabled.SetActive(true);
				}
			}
		}

		private void Awake()
		{
			IsEnabled = true;
		}

		private void OnHover(bool isOver)
		{
			if(!_isEnabled) return;
			On.SetActive(isOver);
			Off.SetActive(!isOver);
		}
		private void OnPress(bool pressed)
		{
			if(!_isEnabled) return;
			On.SetActive(pressed);
			Off.SetActive(!pressed);
		}
		private void OnClick()
		{
			if(!_isEnabled) return;
			if (ClickTarget != null)
			{
				NGUITools.PlaySound(UserInterfaceHelper.SoundClick);
				// DontRequireReceiver keeps SendMessage quiet when no script on the target has the
				// method.
				ClickTarget.SendMessage("BottomButtonClick", ClickScene, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
