/*
 * Fills the end-screen team panel once the game reaches its End state. The team's data is fetched,
 * and the panel counts up from the team's stored score to that score plus this run's distance. A
 * "TOTAL DISTANCE" label eases from the saved total to the same total plus the distance. While the
 * count runs, a particle effect plays, and the score labels can pulse in scale. The count and
 * pulse methods run through the AddState/RemoveState mechanism of the base class. Ending the count
 * also stops the pulse and resets the labels to their full size.
 */
namespace TabTale.RunnerCore.OlympicRun
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class EndScreenCountryView : GameActor
    {
        public PlayerInfoView infoView;
        public Text score;
        public Text totalScore;
        public ParticleSystem meters;
        public bool shouldPulse;
        public float countDuration = 3f;
        public float pulseDuration = 0.2f;
        public float pulseSize = 0.1f;
        private float _countTimer;
        private int _countIncrement, _currentDistance, _teamScore, _targetValue;
        private int _totalStart, _totalTarget;
        public AnimationCurve pulseCurve;
        private float _pulseTimer;

        [Inject]
        public TeamStateModel teamStateModel { get; set; }

        [Inject]
        public ITeamSyncService teamSyncService { get; set; }

        [Inject]
        public ProgressStateModel progressStateModel { get; set; }

        [Inject]
        public NetworkCheck NetworkCheck { get; set; }

        /// <summary>
        /// Clears any registered states and stops the particles, so nothing counts or plays until a
        /// run ends.
        /// </summary>
        protected override void Start ()
		{
			base.Start ();
			RemoveAllStates ();
			this.meters.Stop ();
		}

		protected override void OnRegister ()
		{
			base.OnRegister ();

			Subscribe ();


		}

		

		public override void Subscribe ()
		{
			base.Subscribe ();
			EventManager.Events.gameStateChanged += OnGameStateChanged;
		}

		public override void Unsubscribe ()
		{
			base.Unsubscribe ();
			EventManager.Events.gameStateChanged -= this.OnGameStateChanged;
		}

		/// <summary>
		/// On End the panel is shown only when there is a connection. Counting begins only for a
		/// player who has a team, and only after the asynchronous team request completes.
		/// </summary>
		private void OnGameStateChanged (GameController.State newState)
		{
			if (newState == GameController.State.End) {
				if (!NetworkCheck.HasInternetConnection()) {
					this.gameObject.SetActive(false);
				}else {
					this.gameObject.SetActive(true);
				}

				if (teamStateModel.PlayerHasATeam()) {
					int flagIndex = FlagMapper.Alpha3ToIndex(FlagMapper.FromAlpha2(teamStateModel.GetTeamId()).Alpha3);

					if (flagIndex != -1) {
						infoView.icon.sprite = GameController.Game.flags [flagIndex];
					}

					teamSyncService.GetTeamData (teamStateModel.GetTeamId ()).
						Done(t =>{
							this.EnterCountState (t);
					});

				}

			}
		}

		/// <summary>
		/// The flag lookup returns -1 for unknown codes. In that case the random flag stays, and
		/// otherwise it is replaced with the team's own flag.
		/// </summary>
		private void EnterCountState (TeamData team)
		{
			var stateData = teamStateModel.GetState ();
			infoView.score.text = LeaderboardView.ScoreToLabel (team.score);

			var alpha3 = FlagMapper.FromAlpha2 (team.id).Alpha3;
			var flagIndex = FlagMapper.Alpha3ToIndex (alpha3);

			infoView.icon.sprite = GameController.Game.flags.GetRandomItem();

			if (flagIndex != -1) {
				infoView.icon.sprite = GameController.Game.flags [flagIndex];
			}

			infoView.place.text = string.Empty;
			infoView.name.text = team.teamInfo.name.ToTitle();
			infoView.type.text = "m";

			this._countTimer = this.countDuration;
			// The per-step increment spreads the distance over countDuration, with a minimum of 1.
			// For example, a distance of 600 with fixedDeltaTime 0.02 and countDuration 3 gives
			// 600 * 0.02 / 3 = 4 per step.
			this._countIncrement = Mathf.Max (1, (int)(GameController.Game.distance * Time.fixedDeltaTime / this.countDuration));
			this._currentDistance = (int)GameController.Game.distance;
			this._teamScore = team.score;

			this.infoView.scoreValue = team.score;
			this._targetValue = this._teamScore + (int)GameController.Game.distance;

			// A missing TOTAL_SCORE progress entry is treated as a starting total of 0.
			this._totalStart = progressStateModel.GetProgress("TOTAL_SCORE") != null ? progressStateModel.GetProgress("TOTAL_SCORE").value : 0;
			this._totalTarget = this._totalStart + (int)GameController.Game.distance; 

			this.AddState(this.Count);
			this.meters.gameObject.SetActive(true);
			this.meters.Play();

			if (shouldPulse) {
				this.EnterPulseState ();
			}
		}

		/// <summary>
		/// Each run moves the timer down by unscaled time, so the count is not affected by the
		/// game's time scale. The step size is fixed, so the count can overshoot the target or run
		/// out of time before reaching it.
		/// </summary>
		private void Count()
		{
			this._countTimer -= Time.unscaledDeltaTime;

			if (this._countTimer < 0f)
			{
				this._countTimer = 0f;
			}

			this.infoView.scoreValue += this._countIncrement;
			// The arguments are ordered target first, so the total label reads _totalStart when
			// the timer is full and _totalTarget when it reaches 0.
			this.totalScore.text = "TOTAL DISTANCE: " + LeaderboardView.ScoreToLabel ((int)Mathf.Lerp(this._totalTarget, this._totalStart, this._countTimer / this.countDuration));

			// An overshoot is clamped to the target before the count ends.
			if (this.infoView.scoreValue > this._targetValue)
			{
				this.infoView.scoreValue = this._targetValue;
				this.infoView.score.text = LeaderboardView.ScoreToLabel(this.infoView.scoreValue); 
				this.ExitCountState();
				return;
			}

			this.infoView.score.text = LeaderboardView.ScoreToLabel(this.infoView.scoreValue);

			if (this._countTimer <= 0f)
			{
				this.ExitCountState();
			}
		}

		/// <summary>
		/// Writes the exact final values whichever condition ended the count, so the labels never
		/// keep a partial count.
		/// </summary>
		private void ExitCountState()
		{
			this.meters.Stop();
			this.meters.gameObject.SetActive(false);
			this.infoView.score.text = LeaderboardView.ScoreToLabel(this._teamScore + (int)GameController.Game.distance);
			this.totalScore.text = "TOTAL DISTANCE: " + LeaderboardView.ScoreToLabel (this._totalTarget);
			this.RemoveState(this.Count);
			this.ExitPulseState ();
		}

		private void EnterPulseState ()
		{
			this._pulseTimer = this.pulseDuration;
			this.AddState(this.Pulse);
		}

		/// <summary>
		/// The pulse restarts itself each time its timer expires, so it loops until ExitPulseState
		/// removes it.
		/// </summary>
		private void Pulse ()
		{
			this._pulseTimer -= Time.unscaledDeltaTime;

			if (_pulseTimer < 0f)
			{
				this._pulseTimer = 0f;
			}

			// delta goes from 0 to 1 over each pulse, and the scale is 1 plus the curve value
			// times pulseSize. A curve value of 1 with pulseSize 0.1 gives a scale of 1.1.
			float delta = 1f - (this._pulseTimer / this.pulseDuration);
			float value = this.pulseCurve.Evaluate (delta) * this.pulseSize;
			score.transform.localScale = Vector3.one * (1f + value);
			infoView.score.transform.localScale = Vector3.one * (1f + value);
			this.totalScore.transform.localScale = Vector3.one * (1f + value);

			if (this._pulseTimer <= 0f)
			{
				this.EnterPulseState();
			}
		}

		private void ExitPulseState()
		{
			score.transform.localScale = Vector3.one;
			infoView.score.transform.localScale =  Vector3.one;
			this.totalScore.transform.localScale =  Vector3.one;
			this.RemoveState(this.Pulse);
		}
	}
}
