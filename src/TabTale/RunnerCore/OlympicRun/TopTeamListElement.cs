/*
 * Fills one row of a team list with the team's name in title case, its fan count and its score.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
	public class TopTeamListElement : GameView
  {

    public TeamInfo teamInfo;
    public Text teamName;
    public Text numberOfFans;
    public Text scoreText;
		public Image leftCrest;
    public Image rightCrest;

    [Inject]
    public TeamStateModel teamStateModel { get; set; }

    public void Set(TeamStateData teamStateData)
    {
      teamName.text = teamStateData.teamInfo.name.ToTitle();
    }

    public void Set(TeamData teamData)
    {
      teamInfo = teamData.teamInfo;

      teamName.text = teamInfo.name.ToTitle();
      numberOfFans.text = teamInfo.fansCount + " fans";
      // A score of a million or more shows in millions to two decimals (1234567 → "1.23M"). From
      // 100000 it shows in thousands to one decimal (250000 → "250.0K"). Smaller scores show
      // whole.
      if (teamData.score >= 1000000)
        scoreText.text = string.Format("{0:0.00}", teamData.score/1000000f) + "M" ;
      else if (teamData.score >= 100000)
        scoreText.text = string.Format("{0:0.0}", teamData.score/1000f) + "K" ;
      else
        scoreText.text = teamData.score.ToString();
    }
  }
}
