/*
 * Game mode ids, compared against a match's integer GameModeId.
 */
namespace Basket
{
	public enum EGameMode : int
	{
		Classic = 1,
		Challenge = 2,
		Arcade = 3,
		SplitScreenClassic = 4,
		SplitScreenChallenge = 5,
		SplitScreenArcade = 6
	}
}
