/*
 * Delegate signatures shared by event publishers and their handlers; none returns a value, and
 * each carries at most its event's payload, such as a duration with a message.
 */
namespace TabTale.RunnerCore.OlympicRun
{
	// Handler types of the EventManager events, the GameActor states and the character carousel.
	public delegate void VoidDelegate();
	public delegate void FloatDelegat(float value);
	public delegate void IntDelegate(int value);
	public delegate void StringDelegate(string value);
	public delegate void ObstacleDelegate(Obstacle obstacle);
	public delegate void MessageDelegate(string message, float duration);
	public delegate void GameStateDelegat(GameController.State state);
	public delegate void JumpDelegate(GameController.JumpResult result);
	public delegate void PlayerCommandDelegate(PlayerController.Command command);
	public delegate void PickupDelegate(Pickup pickup);
	public delegate void PlaceDelegate(FinishPlace place);
	/// <summary>
	/// FlagMapper never returns a null country. An unknown one has empty codes, so Alpha3ToIndex
	/// gives -1 for it.
	/// </summary>
	public delegate void CountryDelegate(ISO3166Country country);
	public delegate void LeaderboardStateDelegate(LeaderboardView.State state);
	public delegate void CharacterFocusedDelegate(CharacterData characterData);
}
