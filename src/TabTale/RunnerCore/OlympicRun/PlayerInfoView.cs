using UnityEngine;
using UnityEngine.UI;

/*
 * This should display the following;
 * 
 * Number:					Player name/Score	Flag
 */

namespace TabTale.RunnerCore.OlympicRun
{
	public class PlayerInfoView : MonoBehaviour 
	{
		public Image panel;
		public Image icon;

		public string id;

		public Text place;
		/// <summary>
		/// This field hides the inherited Object.name. Inside this class, name means the Text.
		/// </summary>
		public Text name;
		public Text score;
		public Text type;

		public int scoreValue;
		public int placeValue;
		
	}
}
