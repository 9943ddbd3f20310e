using UnityEngine;

namespace TabTale
{
	/// <summary>
	/// The context root of the first scene. It must wake before any view registers, because its
	/// Awake creates the GameContext the views are injected from.
	/// </summary>
	public class GameRoot : MonoBehaviour
	{
		public GameContext context { get; private set; }

		void Awake()
		{
			context = new GameContext(this);
		}
	}
}
