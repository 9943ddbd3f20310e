/*
 * Shows its GameObject only while the game is in activateOnState; it keeps listening while
 * inactive because the handler stays subscribed until the object is destroyed.
 */
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Visibility controller for panel.
	/// </summary>
	public class PanelGameStateView : MonoBehaviour 
	{	
		public GameController.State activateOnState;
		
		private bool _isSubscribed = false;
		
		public void Subscribe()
		{
			// Unsubscribing first stops a repeated Subscribe from adding the handler twice.
			Unsubscribe();
			EventManager.Events.gameStateChanged += OnGameStateChanged;
			_isSubscribed = true;
		}
		
		public void Unsubscribe()
		{			
			EventManager.Events.gameStateChanged -= OnGameStateChanged;
			_isSubscribed = false;
		}
		
		public bool isSubscribed
		{
			get { return _isSubscribed; }
		}
		
		void OnDestroy()
		{
			if(_isSubscribed)
			{
				Unsubscribe();
			}
		}
		
		private void Start()
		{
			Subscribe();
			
			if(GameController.Game.state != activateOnState)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnGameStateChanged (GameController.State newState)
		{			
			// Every change hides the panel first, then shows it again only when the new state
			// matches.
			gameObject.SetActive(false);

			if(newState == activateOnState)
			{
				gameObject.SetActive(true);
			}
		}
	}
}
