/*
 * Serializable record for one achievement, with its text, type, progress values, display order and
 * id.
 */
using System;

namespace Management
{
	[Serializable]
	public class ConfigAchievements
	{
		public string Title;

		public AppRunner.AchievementsTypes Type;

		public string Description;

		public int[] Progress;

		public int Order;

		public int Id;
	}
}
