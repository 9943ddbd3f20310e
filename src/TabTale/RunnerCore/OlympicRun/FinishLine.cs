/*
 * Implements the race's finish line. On the Ready state it moves to goalDistance along the forward
 * axis and resets its arrival counter. Each collider entering its trigger adds to the counter.
 * When the player's collider enters, the current count is announced as the player's place.
 */
namespace TabTale.RunnerCore.OlympicRun
{
    using UnityEngine;

    public class FinishLine : MonoBehaviour, ITransformable, ICollidable, ISubscribable
	{
		private Transform _selfTransform;
		private bool _isSubscribed;
		private Collider _selfCollider;
		private Rigidbody _selfRigidBody;

        Vector3 resetPosition;

        public Transform selfTransform
        {
            get {return this._selfTransform;}
        }

        public void Subscribe()
        {
            // Unsubscribing first prevents a double registration when Subscribe is called more
            // than once.
            this.Unsubscribe();
            EventManager.Events.gameStateChanged += this.OnGameStateChanged;
            this._isSubscribed = true;
        }

        public void Unsubscribe()
        {
            EventManager.Events.gameStateChanged -= this.OnGameStateChanged;
            this._isSubscribed = false;
        }

        public bool isSubscribed
        {
            get { return this._isSubscribed; }
        }

        private void OnDestroy()
        {
            if (this._isSubscribed)
            {
                this.Unsubscribe();
            }
        }

        public Collider selfCollider
        {
            get { return this._selfCollider;}
        }

        public Rigidbody selfRigidBody
        {
            get {return this._selfRigidBody;}
        }

        /// <summary>
        /// Component references stay null until Start caches them. Subscribing happens here, after
        /// the cache is filled.
        /// </summary>
        void Start ()
		{
			this._selfTransform = this.transform;
			this._selfRigidBody = this.GetComponent<Rigidbody> ();
			this._selfCollider = this.GetComponent<Collider> ();
			this.Subscribe();
		}

        private void OnGameStateChanged(GameController.State newState)
        {
            if (newState == GameController.State.Ready)
            {
                this._selfTransform.position = Vector3.forward * GameController.Game.goalDistance;
                this.resetPosition = this._selfTransform.position;
                count = 0;
            }
        }

        private int count;

		void OnTriggerEnter (Collider other)
		{
            // The counter rises for every entering collider, not just the player. For example, if
            // two other colliders entered first, the player gets count 3, showing "#3" and
            // FinishPlace 3.
            count++;
            if (other == PlayerController.Player.selfCollider)
            {
                EventManager.Events.showMessage.Invoke("#" + count, 0f);
                EventManager.Events.raceFinished.Invoke((FinishPlace)count);
            }
		}
	}
}
