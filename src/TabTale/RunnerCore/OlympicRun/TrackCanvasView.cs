/*
 * Shows short text messages near the player for game-state changes, obstacle hits and jump
 * results. EnterShowMessage places the text at the player's position plus stateOffset, then
 * registers ShowMessage with AddState. ShowMessage scales the text through showCurve over the
 * message's duration, using unscaled time. When the timer runs out, ExitShowMessage unregisters
 * ShowMessage and hides the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
    public class TrackCanvasView : GameActor, ITransformable
    {
        private Transform _selfTransform;

        #region ITransform implementation

        public Transform selfTransform
        {
            get { return _selfTransform; }
        }

        #endregion

        public Text _text;

        private float _showTimer;

        public AnimationCurve showCurve;
        public float showDuration = 3.0f;

        /// <summary>
        /// This offset puts messages 6 units ahead of the player before the run starts, and level
        /// with the player once it is Playing.
        /// </summary>
        private Vector3 stateOffset = new Vector3(0f, 0.07f, 6f);

        #region EventHandler

        public override void Subscribe()
        {
            base.Subscribe();
            EventManager.Events.showMessage += OnShowMessage;
            EventManager.Events.gameStateChanged += OnGameStateChanged;
            EventManager.Events.obstacleHit += OnObstacleHit;
            EventManager.Events.playerJumped += OnPlayerJumped;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            EventManager.Events.showMessage -= OnShowMessage;
            EventManager.Events.gameStateChanged -= OnGameStateChanged;
            EventManager.Events.obstacleHit -= OnObstacleHit;
            EventManager.Events.playerJumped -= OnPlayerJumped;
        }

        private void OnShowMessage(string value, float duration)
        {
            EnterShowMessage(value, duration);
        }

        private void OnObstacleHit(Obstacle obstacle)
        {
            EnterShowMessage("OBSTACLE HIT!");
        }

        private void OnPlayerJumped(GameController.JumpResult result)
        {
            switch (result)
            {
                case GameController.JumpResult.TooSoon:
                    EnterShowMessage("TOO SOON!");
                    break;
                case GameController.JumpResult.Ok:
                    EnterShowMessage("OK!");
                    break;
                case GameController.JumpResult.Perfect:
                    EnterShowMessage("PERFECT!");
                    break;
                case GameController.JumpResult.TooLate:
                    EnterShowMessage("TOO LATE!");
                    break;
                default:
                    break;
            }
        }

        private void OnGameStateChanged(GameController.State newState)
        {
            switch (newState)
            {
                case GameController.State.Ready:
                    stateOffset = new Vector3(0f, 0.07f, 6f);
                    // The duration passes through EnterShowMessage, which replaces any value of
                    // zero or less with 0.67 seconds.
                    EnterShowMessage("READY?", 4f);
                    break;
                case GameController.State.Count:
                    stateOffset = new Vector3(0f, 0.07f, 6f);
                    EnterShowMessage("SET.", 1f);
                    break;
                case GameController.State.Playing:
                    // The message is placed before the offset changes, so GO! still appears 6
                    // units ahead; later messages use the zero z offset.
                    EnterShowMessage("GO!", 0.3f);
                    stateOffset = new Vector3(0f, 0.07f, 0f);
                    break;
                case GameController.State.Paused:
                    break;
                case GameController.State.End:
                    stateOffset = new Vector3(0f, 0.07f, 6f);
                    break;
                default:
                    break;
            }
        }

        #endregion



        protected override void Start()
        {
            base.Start();
            // _selfTransform refers to the text's transform, not this object's own transform, so
            // the message is moved and scaled independently.
            _selfTransform = _text.transform;

            gameObject.SetActive(false);
        }

        private void EnterShowMessage(string value, float duration = 0)
        {
            if (duration <= 0f)
            {
                duration = 0.67f;
            }
            // Each new message restarts the timer and replaces any message still showing.
            _selfTransform.position = PlayerController.Player.selfTransform.position + stateOffset;
            _text.text = value;
            _selfTransform.localScale = Vector3.zero;
            // Overwrites the public showDuration, so the inspector value only holds until the
            // first message.
            showDuration = duration;
            _showTimer = showDuration;
            gameObject.SetActive(true);
            AddState(ShowMessage);
        }

        private void ShowMessage()
        {
            // Unscaled time keeps the animation running when the time scale is changed.
            _showTimer -= Time.unscaledDeltaTime;
            if (_showTimer < 0f)
            {
                // Clamping to zero makes the exact equality check below succeed on the final call.
                _showTimer = 0f;
            }

            // Example: with a duration of 1 second and 0.75 left, progress is 0.25, and the
            // curve's value at 0.25 becomes the uniform scale.
            float progress = 1f - _showTimer / showDuration;
            float curveProgress = showCurve.Evaluate(progress);
            _selfTransform.localScale = Vector3.one * curveProgress;

            if (_showTimer == 0f)
            {
                ExitShowMessage();
            }
        }

        private void ExitShowMessage()
        {
            RemoveState(ShowMessage);
            gameObject.SetActive(false);
        }
    }
}
