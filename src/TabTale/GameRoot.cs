using UnityEngine;

namespace TabTale
{
	/// <summary>
	/// The context root of the first scene. It must wake before any view registers, because its
	/// Awake creates the GameContext the views are injected from.
	/// </summary>
	public class GameRoot : MonoBehaviour
	{
		void Awake()
		{
			new GameContext(this);
		}
	}
}
