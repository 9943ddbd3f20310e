namespace TabTale.RunnerCore.OlympicRun
{
	using UnityEngine;

	/// <summary>
	/// Gives the FlagButtons beneath it their countries, one alpha-2 code each, in child order.
	/// </summary>
	public class FlagButtonsView : MonoBehaviour
	{
		public string[] countries;

		private void Start ()
		{
			FlagButton[] buttons = GetComponentsInChildren<FlagButton> ();
			for (int i = 0; i < buttons.Length && i < countries.Length; i++)
			{
				buttons [i].SetCountry (FlagMapper.FromAlpha2 (countries [i]));
			}
		}
	}
}
