/*
 * Holds the scene to open after a fullscreen ad and performs that switch when the ad ends, or when
 * the app resumes with a switch still pending.
 */
using UnityEngine;
using UserInterface;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public abstract class FullscreenAdWrapper : AdvertisementWrapper
	{
		protected UserInterfaceHelper.SceneType? _sceneAfter;

		protected void FullscreenAdFinished()
		{
			// With no pending scene nothing happens, so repeated end events are harmless; the game
			// GUI takes precedence over the menu.
			if (_sceneAfter != null)
			{
				if (Managers.AppGameGui != null)
				{
					StartCoroutine(Managers.AppGameGui.SwitchScenes(UserInterfaceHelper.SceneType.None,
						_sceneAfter.Value));
				}
				else if (Managers.AppMenu != null)
				{
					StartCoroutine(Managers.AppMenu.SwitchScenes(UserInterfaceHelper.SceneType.None,
						_sceneAfter.Value));
				}

				CacheNextAd();
				_sceneAfter = null;
			}
		}

		protected virtual void CacheNextAd()
		{
		}

		protected virtual void HandlePause(bool paused)
		{
		}

		private void OnApplicationPause(bool paused)
		{
			if (!paused && _sceneAfter != null)
			{
				FullscreenAdFinished();
			}
		}
	}
}
