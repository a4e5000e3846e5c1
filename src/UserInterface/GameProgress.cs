namespace UserInterface
{
	/// <summary>
	/// Helper class for programming game progress evaluation.
	/// </summary>
	public class GameProgress
	{
		/// <summary>
		/// Final result: progress measure in percentages.
		/// </summary>
		public float Progress;

		/// <summary>
		/// Achievments the current player has.
		/// </summary>
		public float AchievmentsOwned;

		/// <summary>
		/// Achievments total number.
		/// </summary>
		public float AchievmentsTotal;

		/// <summary>
		/// Cars the current player has.
		/// </summary>
		public float CarsOwned;

		/// <summary>
		/// Total number of cars.
		/// </summary>
		public float CarsTotal;

		/// <summary>
		/// Upgrades the current player has.
		/// </summary>
		public float UpgradesOwned;

		/// <summary>
		/// Upgrades the total possible count.
		/// </summary>
		public float UpgradesTotal;
	}
}
