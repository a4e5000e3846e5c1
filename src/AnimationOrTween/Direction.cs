/*
 * Defines condition and direction enums in which -1 means reverse and 1 means forward.
 */
namespace AnimationOrTween
{
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable,
		DisableAfterForward
	}

	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay
	}

	public enum Direction
	{
		Reverse = -1,
		Toggle,
		Forward
	}
}
