using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Profiles;
using UserInterface;

namespace Management
{
	public partial class AppRunner
	{
		/// <summary>
		/// Checks the given achievement types against every progress step of their config entries.
		/// Each newly reached step is stored in the player's achievements as one unseen entry whose
		/// Progress is the step index, the profile is saved, and the new steps are shown in the
		/// toolbar of the scene that is running.
		/// </summary>
		public IEnumerator CheckForNewAchievements(IEnumerable<AchievementsTypes> types)
		{
			// Waits one frame, so the change that asked for the check is complete and the menu or
			// game GUI with its toolbar is in place.
			yield return null;

			var player = UserInterfaceHelper.Managers.Profiles.Player;
			var newAchievements = new List<ToolbarAchievementWrapper>();

			// The stage achievements read the cached stage counts.
			RefreshStagesProgress();

			foreach (var type in types.Distinct())
			{
				foreach (var config in Config.Achievements.Where(a => a.Type == type))
				{
					for (var step = 0; step < config.Progress.Length; step++)
					{
						if (player.Achievements.Exists(a => a.Id == config.Id && a.Progress == step))
						{
							continue;
						}

						// A one-time achievement is reached by the call itself, so it goes from 0
						// to 1; the others count their progress from the profile.
						var completed = _oneTimeAchi.Contains(type) ? 1 : GetCurrentProgress(type, config.Progress[step]).Completed;

						// Steps grow, so the first one not reached ends this achievement.
						if (completed < config.Progress[step])
						{
							break;
						}

						player.Achievements.Add(new ProfilePlayerAchievement { Id = config.Id, Progress = step, HaveSeen = false });
						newAchievements.Add(new ToolbarAchievementWrapper
						{
							Id = config.Id,
							Title = config.Title,
							ProgressLength = config.Progress.Length,
							CurrentProgress = step
						});
					}
				}
			}

			if (newAchievements.Count == 0)
			{
				yield break;
			}

			UserInterfaceHelper.Managers.Profiles.Save(true, false);

			if (UserInterfaceHelper.Managers.AppMenu != null)
			{
				UserInterfaceHelper.Managers.AppMenu.Toolbar.AchievementsCompleted(newAchievements);
			}
			else if (UserInterfaceHelper.Managers.AppGameGui != null)
			{
				UserInterfaceHelper.Managers.AppGameGui.Toolbar.AchievementsCompleted(newAchievements);
			}
		}
	}
}
