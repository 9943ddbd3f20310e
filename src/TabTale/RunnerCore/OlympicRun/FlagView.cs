/*
 * Shows a country flag sprite on this game object and keeps it in line with game events. When the
 * game becomes Ready every flag gets a random sprite. If the flag is the player's, the sprite is
 * then set from the team state's country, or from the result of joining a team when there is none
 * yet. Later team-state updates and country selections also redraw the player's flag, while other
 * flags keep their random sprite.
 */
using RSG;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
    public class FlagView : GameActor, ITransformable, IRenderable2D
    {
        /// <summary>
        /// Filled in Start; every handler below writes its sprite through this field.
        /// </summary>
        private Transform _selfTransform;
        private SpriteRenderer _selfRenderer2D;

        /// <summary>
        /// Only when set do team state and country selection change the sprite.
        /// </summary>
        public bool playersFlag;

        #region Injections

        [Inject]
        public TeamStateModel teamStateModel { get; set; }

        [Inject]
        public ITeamSyncService teamSyncService { get; set; }

        [Inject]
        public TeamStateUpdatedSignal teamStateUpdatedSignal { get; set; }

        #endregion

        #region Implementation of ITransformable

        public Transform selfTransform { get { return _selfTransform; } }

        #endregion

        public SpriteRenderer selfRenderer2D
        {
            get { return _selfRenderer2D; }
        }

        protected override void Start()
        {
            base.Start();
            _selfRenderer2D = GetComponent<SpriteRenderer>();
            _selfTransform = transform;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            EventManager.Events.gameStateChanged += OnGameStateChanged;
            EventManager.Events.countrySelected += OnCountrySelected;
            teamStateUpdatedSignal.AddListener(UpdateFlag);
        }

        /// <summary>
        /// Removes exactly the handlers Subscribe added.
        /// </summary>
        public override void Unsubscribe()
        {
            base.Unsubscribe();
            EventManager.Events.gameStateChanged -= OnGameStateChanged;
            EventManager.Events.countrySelected -= OnCountrySelected;
            teamStateUpdatedSignal.RemoveListener(UpdateFlag);
        }

        private void OnGameStateChanged(GameController.State newState)
        {
            if (newState != GameController.State.Ready)
                return;

            // Every flag gets a random sprite first; for the player's flag it is replaced below.
            _selfRenderer2D.sprite = GameController.Game.flags.GetRandomItem();

            if (playersFlag)
            {
                if (teamStateModel.PlayerHasATeam())
                {
                    UpdateFlag(teamStateModel.GetState());
                }
                else
                {                    
                    // The logo shows while the join request is pending; when the promise resolves,
                    // its team state is passed to UpdateFlag.
                    _selfRenderer2D.sprite = GameController.Game.gameLogo;
                    
                    teamSyncService.JoinTeam(string.Empty)
                        .Done(UpdateFlag);
                }
            }
        }

        private void UpdateFlag(TeamStateData data)
        {
            // Converts the alpha-2 country id to alpha-3, then maps that code to a position in the
            // game's flag list.
            var targetFlagAlpha3 = FlagMapper.FromAlpha2(data.teamInfo.countryId).Alpha3;
            var index = FlagMapper.Alpha3ToIndex(targetFlagAlpha3);

            // An index of -1 means no flag matched, so the current sprite is kept.
            if (index != -1)
            {
                _selfRenderer2D.sprite = GameController.Game.flags[index];
            }
        }
        
        /// <summary>
        /// Handler for the team-state signal; non-player flags ignore it.
        /// </summary>
        private void UpdateFlag()
        {
            if (playersFlag)
            {
                UpdateFlag(teamStateModel.GetState());
            }   
        }

        private void OnCountrySelected(ISO3166Country country)
        {
            // As in UpdateFlag, an unmatched code leaves the sprite unchanged.
            var index = FlagMapper.Alpha3ToIndex(country.Alpha3);

            if (playersFlag && index != -1)
            {
                _selfRenderer2D.sprite = GameController.Game.flags[index];
            }
        }
    }
}
