/*
 * Fills in one leaderboard row. SetTo writes the place, flag sprite, country name and distance
 * text, then passes the rank change to placeRate. The placeRate setter shows exactly one of three
 * arrow images along with the size of the change. The arrow and rate-text references are private
 * serialized fields, and the setter uses them directly, so they must be set in the inspector.
 */
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
    public class PregameLeaderboardContentItem : MonoBehaviour
    {
        public UnityEngine.UI.Text placeNumber;
        public UnityEngine.UI.Image countryFlag;
        public UnityEngine.UI.Text countryName;
        [SerializeField]
        private UnityEngine.UI.Image noneArrow;
        [SerializeField]
        private UnityEngine.UI.Image redArrow;
        [SerializeField]
        private UnityEngine.UI.Image greenArrow;
        [SerializeField]
        private UnityEngine.UI.Text rateText;
        private int _placeRate;
        public UnityEngine.UI.Text metersCounter;

        public int placeRate
        {
            set
            {
                // Hides all three arrows first so only the one for the sign stays on. For example,
                // rate 3 shows green "3", rate -2 shows red "2", and 0 shows the neutral arrow
                // with empty text.
                noneArrow.gameObject.SetActive(false);
                redArrow.gameObject.SetActive(false);
                greenArrow.gameObject.SetActive(false);
                _placeRate = value;
                if (_placeRate > 0)
                {
                    greenArrow.gameObject.SetActive(true);
                    rateText.text = _placeRate.ToString();
                }
                if (_placeRate < 0)
                {
                    redArrow.gameObject.SetActive(true);
                    rateText.text = Mathf.Abs(_placeRate).ToString();
                }
                if (_placeRate == 0)
                {
                    noneArrow.gameObject.SetActive(true);
                    rateText.text = string.Empty;
                }
            }
            get
            {
                // Gives the size only, so -2 and 2 both read as 2; only the visible arrow shows
                // the sign.
                return Mathf.Abs(_placeRate);
            }
        }

        public void SetTo(int place, Sprite flag, string cName, int rate, string meters)
        {
            // place counts from zero, so place 0 shows as "1.".
            placeNumber.text = (place + 1).ToString() + ".";
            countryFlag.sprite = flag;
            countryName.text = cName;
            placeRate = rate;
            metersCounter.text = meters;
        }
    }
}
