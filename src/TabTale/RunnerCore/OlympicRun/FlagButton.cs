/*
 * A country flag button: it shows the country's flag and raises countrySelected with that country
 * when clicked.
 */
namespace TabTale.RunnerCore.OlympicRun
{
	using UnityEngine;
	using UnityEngine.UI;
    using UnityEngine.Events;

    [RequireComponent(typeof(Button))]
	[RequireComponent(typeof(Image))]
	public class FlagButton : MonoBehaviour
	{

		private Image _image;
		private Button _button;
		private ISO3166Country _country;

		private void Awake ()
		{
			this._image = GetComponent<Image> ();
			this._button = GetComponent<Button> ();
		}

		/// <summary>
		/// Components are fetched again here because this can run before Awake has cached them. An
		/// unknown country, with index -1, leaves the current sprite unchanged.
		/// </summary>
		public void SetCountry (ISO3166Country country)
		{
			this._country = country;
			var flagIndex = FlagMapper.Alpha3ToIndex (this._country.Alpha3);

			if (this._image == null)
			{
				this._image = GetComponent<Image> ();
			}

			if (flagIndex != -1)
			{
				this._image.sprite = GameController.Game.flags [flagIndex];
			}


            if (_button == null) {
                _button = GetComponent<Button> ();
            }
			// The listener is removed before it is added, so a button set more than once raises
			// countrySelected once on each click.
			_button.onClick.RemoveListener (OnClick);
			_button.onClick.AddListener (OnClick);
			
		}

		void OnClick ()
		{
			EventManager.Events.countrySelected.Invoke (this._country);
		}

		/// <summary>
		/// Is false until some sprite has been assigned to the image.
		/// </summary>
		public bool hasFlag
		{
			get {return this._image.sprite != null;}
		}

    }
}
