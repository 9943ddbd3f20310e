namespace TabTale
{
	/// <summary>
	/// This game's sound names, passed to SoundManager.PlaySound.
	/// </summary>
	public class CustomSoundMapping
	{
		public enum Map
		{
			GameMusic,
			Set,
			Go,
			LoseMusic,
			End,
			Coin,
			PerfectJump,
			Pool,
			Hurdle,
			Death,
			Jump
		}
	}
}
