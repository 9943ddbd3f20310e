/*
 * Sends the inspector-chosen command through the playerCommand event when OnClick runs.
 */
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	public class PanelPlayerCommandView : MonoBehaviour 
	{
		public PlayerController.Command command;
		
		public void OnClick()
		{
			EventManager.Events.playerCommand(command);
		}
	}
}
