/*
 * Builds an endless running track ahead of the player and recycles it behind them, using pools for
 * floor tiles, five-lane obstacle lines, coins and roadside scenery. Awake creates the pools; when
 * the game reaches the Ready state, each content type is cleared and pre-filled over the first 70
 * units, and three updater methods are registered with AddState. Each updater compares the
 * player's z position with the next spawn point to add content ahead, and frees the oldest active
 * item once it is 60 units behind the player. Coins are parented to obstacles, and leave the list
 * either when collected or when passed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
    public class Track : GameActor, ITransformable
    {
        public const float TILE_LENGTH = 45.0f;
        public const float LANE_WIDTH = 3.0f;

        public ObstacleDescription[] obstacleDescriptions;

        #region ITransform implementation

        protected Transform _selfTransform;

        public Transform selfTransform
        {
            get { return _selfTransform; }
        }

        #endregion

        private List<Transform> _activeTiles = new List<Transform>();

        private InstancePool<Transform> _tilePool;

        private Vector3 lastTilePosition = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Spawn margin ahead of the player; twice this value (60) is how far behind the player
        /// content must be before it is freed, and how far ahead obstacles and scenery are spawned.
        /// </summary>
        private float playerZOffsetForTrackCreating = 30f;
        /// <summary>
        /// Length of track filled in advance when the Ready state builds the track.
        /// </summary>
        private float initialTrackDistance = 70f;

        private ObstacleDescription description;
        private InstancePool<Obstacle> _obstaclePool;
        private List<Obstacle> _activeObstacles;

        private float nextObstacleSpawnPoint = 0f;

        /// <summary>
        /// Set after a short random gap, so that the next gap is forced to the hurdle-sequence
        /// maximum.
        /// </summary>
        private bool obstacleCloseByAdded = false;

        private InstancePool<Pickup> _coinPool;
        private List<Pickup> _activeCoins;

        private Dictionary<string, InstancePool<Transform>> _sceneryPools = new Dictionary<string, InstancePool<Transform>>();
        private List<Transform> _activeScenery;
        private float nextSceneryPosition = 0f;
        /// <summary>
        /// Holds the hurdle range maximum captured on Ready, so TutorialStage can put it back.
        /// </summary>
        private float hurdleRangeMaxCached = 50f;

        #region EventHandler

        public override void Subscribe()
        {
            base.Subscribe();
            EventManager.Events.gameStateChanged += OnGameStateChanged;
            EventManager.Events.coinCollected += OnCoinCollected;
            EventManager.Events.obstacleHit += OnObstacleHit;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            EventManager.Events.gameStateChanged -= OnGameStateChanged;
            EventManager.Events.coinCollected -= OnCoinCollected;
            EventManager.Events.obstacleHit -= OnObstacleHit;
        }

        private void OnGameStateChanged(GameController.State newState)
        {
            if (newState == GameController.State.Loading)
            {
                
            }
            else if (newState == GameController.State.Ready)
            {
                GenerateTiles();
                GenerateObstacles();
                GenerateScenery();

                // Caching happens after generation, so the value held is the one in effect when
                // the track was built.
                hurdleRangeMaxCached = GameController.Game.hurdleRange.max;

                // Registered only after generation, so each updater continues from the spawn
                // points that the Generate calls left behind.
                AddState(TrackGeneratorObstacleUpdater);
                AddState(TrackGeneratorTileUpdater);
                AddState(TrackGeneratorSceneryUpdater);
            }
        }

        private void OnCoinCollected(Pickup coin)
        {
            _activeCoins.Remove(coin);
            _coinPool.Free(coin);
        }

        private void OnObstacleHit(Obstacle obstacle)
        {
            // The obstacle stays in _activeObstacles; it is freed through the normal
            // behind-the-player cleanup.
            obstacle.TryDestroy();
        }

        #endregion

        protected override void Awake()
        {
            InitializeTiles();
            InitializeObstacles();
            InitializeScenery();
            InitializeCoins();
        }

        protected override void Start()
        {
            base.Start();
            // Start sets this before OnGameStateChanged runs, so tiles spawned on an immediate
            // Ready have a parent transform.
            _selfTransform = transform;
            // Applies the current state at once, so a Track that starts while the game is already
            // Ready still builds itself.
            OnGameStateChanged(GameController.Game.state);
        }

        private void InitializeTiles()
        {
            Transform tile = Resources.Load<Transform>("Tile/Tile");
            _tilePool = new InstancePool<Transform>(tile, 30);
        }

        private void ClearTiles()
        {
            foreach (var tile in _activeTiles)
            {
                _tilePool.Free(tile);
            }

            _activeTiles.Clear();
            // With z at -135, the first two tiles land at -90 and -45.
            lastTilePosition = new Vector3(0f, 0f, -135f);
        }

        private void GenerateTiles()
        {
            ClearTiles();

            // With 70 and a tile length of 45, the loop runs at 70 and 25, so two tiles are
            // spawned.
            for (float distance = initialTrackDistance; distance > 0f; distance -= TILE_LENGTH)
            {
                SpawnNextTile();
            }
        }

        private void SpawnNextTile()
        {
            Transform tile = _tilePool.Obtain();
            tile.SetParent(_selfTransform);
            tile.gameObject.SetActive(true);
            // The tile is placed one tile length past the previous one; lastTilePosition then
            // stores its world position for the updater's comparisons.
            tile.localPosition = lastTilePosition + Vector3.forward * TILE_LENGTH;
            lastTilePosition = tile.position;
            _activeTiles.Add(tile);
        }

        private void TrackGeneratorTileUpdater()
        {
            float playerZPos = PlayerController.Player.selfTransform.position.z;
            // A new tile is added once the player is within 30 units of the last tile's z; at most
            // one tile is added per call.
            if (playerZPos >= lastTilePosition.z - playerZOffsetForTrackCreating)
            {
                SpawnNextTile();
            }

            if (_activeTiles.Count > 0)
            {
                // Only the oldest tile is checked, so at most one tile is freed per call.
                if (_activeTiles[0].position.z <= playerZPos - playerZOffsetForTrackCreating * 2f)
                {
                    Transform tile = _activeTiles[0];
                    _tilePool.Free(tile);
                    _activeTiles.RemoveAt(0);
                }
            }
        }

        private void InitializeObstacles()
        {
            Obstacle prefab = Resources.Load<Obstacle>("Obstacle/Obstacle");
            _obstaclePool = new InstancePool<Obstacle>(prefab, 3);
            _activeObstacles = new List<Obstacle>(3);
        }

        private void ClearObstacles()
        {
            for (int i = 0, n = _activeObstacles.Count; i < n; i++)
            {
                Obstacle obstacle = _activeObstacles[i];
                obstacle.Decompose();
                _obstaclePool.Free(obstacle);
            }

            _activeObstacles.Clear();
            nextObstacleSpawnPoint = GameController.Game.startArea;
        }

        private void SpawnObstacleLine(float distance)
        {
            // The loop fills five lanes, i = -2..2, giving x offsets of -6, -3, 0, 3 and 6.
            for (int i = -2; i < 3; i++)
            {
                Obstacle obstacle = _obstaclePool.Obtain();
                obstacle.ResetFromPool();
                // Grows by one per 100 units and is clamped to the array length: distance 450
                // gives 4, and anything under 200 gives 1.
                int maxObstacles = Mathf.Clamp((int)(distance * 0.01f), 1, obstacleDescriptions.Length);
                if (distance >= GameController.Game.easyArea)
                {
                    // Past 300 the pick is limited to the first maxObstacles descriptions; between
                    // easyArea and 300 it uses indices 0 to 2, because the integer Random.Range
                    // excludes its upper bound.
                    if (distance > 300f)
                        obstacle.Compose(obstacleDescriptions[Random.Range(0, maxObstacles)]);
                    else
                        obstacle.Compose(obstacleDescriptions[Random.Range(0, 3)]);
                }
                else
                {
                    // Inside the easy area the type is fixed by distance, so obstacleDescriptions
                    // must hold at least three entries.
                    if (distance < 80f)
                    {
                        obstacle.Compose(obstacleDescriptions[0]);
                    }
                    else if (distance < 120f)
                    {
                        obstacle.Compose(obstacleDescriptions[1]);
                    }
                    else
                    {
                        obstacle.Compose(obstacleDescriptions[2]);
                    }
                }
                obstacle.selfTransform.SetParent(_selfTransform);
                obstacle.selfTransform.localPosition = Vector3.right * i * LANE_WIDTH + Vector3.forward * distance;
                // Only the centre lane can carry a coin; values 34 to 99 pass, which is 66 out of
                // 100.
                if (i == 0 && Random.Range(0, 100) > 33)
                {
                    SpawnCoin(obstacle.selfTransform);
                }

                _activeObstacles.Add(obstacle);
            }
        }

        private void GenerateObstacles()
        {
            ClearCoins();
            ClearObstacles();

            float distanceToTravel = initialTrackDistance;
            nextObstacleSpawnPoint = GameController.Game.startArea;
            // If startArea is 70 or more, no lines are spawned here and the updater spawns the
            // first one.
            distanceToTravel -= nextObstacleSpawnPoint;
            obstacleCloseByAdded = false;

            while (distanceToTravel > 0f)
            {
                var distanceTravelled = SpawnObstaclesAtDistance(nextObstacleSpawnPoint);
                distanceToTravel -= distanceTravelled;
                nextObstacleSpawnPoint += distanceTravelled;
            }
        }

        /// <summary>
        /// Spawns a line at the given distance and returns the gap to the next line. Inside the
        /// easy area the gap is 40. Beyond it, a random hurdleRange gap of 15 or less becomes
        /// hurdleSequence.min and sets the flag, and the call after that returns hurdleSequence.max
        /// and clears it, so short gaps come in pairs.
        /// </summary>
        public float SpawnObstaclesAtDistance(float distance)
        {
            SpawnObstacleLine(distance);
            float addTrackDistance = 40f;
            if (distance > GameController.Game.easyArea)
            {
                if (!obstacleCloseByAdded)
                {
                    addTrackDistance = GameController.Game.hurdleRange.GetRandom();
                    if (addTrackDistance <= 15f)
                    {
                        addTrackDistance = GameController.Game.hurdleSequence.min;
                        obstacleCloseByAdded = true;
                    }
                }
                else
                {
                    addTrackDistance = GameController.Game.hurdleSequence.max;
                    obstacleCloseByAdded = false;
                }
            }

            return addTrackDistance;
        }

        private void TrackGeneratorObstacleUpdater()
        {
            float playerZPos = PlayerController.Player.selfTransform.position.z;
            // A line is spawned once the player is within 60 units of the next spawn point.
            if (playerZPos >= nextObstacleSpawnPoint - playerZOffsetForTrackCreating * 2f)
            {
                float distanceTravelled = SpawnObstaclesAtDistance(nextObstacleSpawnPoint);
                nextObstacleSpawnPoint += distanceTravelled;
            }

            if (_activeObstacles.Count > 0)
            {
                // Each line adds five obstacles, but only one is freed per call, so a passed line
                // is freed over five calls.
                if (_activeObstacles[0].selfTransform.position.z <= playerZPos - playerZOffsetForTrackCreating * 2f)
                {
                    Obstacle obstacle = _activeObstacles[0];
                    obstacle.Decompose();
                    _obstaclePool.Free(obstacle);
                    _activeObstacles.RemoveAt(0);
                }
            }

            if (_activeCoins.Count > 0)
            {
                // Coins are freed in spawn order, matching the order in which their obstacles are
                // passed.
                if (_activeCoins[0].selfTransform.position.z <= playerZPos - playerZOffsetForTrackCreating * 2f)
                {
                    Pickup coin = _activeCoins[0];
                    _coinPool.Free(coin);
                    _activeCoins.RemoveAt(0);
                }
            }
        }

        private void TutorialStage()
        {
            float playerZPos = PlayerController.Player.selfTransform.position.z;
            if (playerZPos >= GameController.Game.easyArea)
            {
                // Puts back the hurdle range maximum that was cached on Ready once the player
                // leaves the easy area, then unregisters itself.
                GameController.Game.hurdleRange.max = hurdleRangeMaxCached;
                RemoveState(TutorialStage);
            }
        }

        private void InitializeCoins()
        {
            Pickup prefab = Resources.Load<Pickup>("Currency/Coin");
            _coinPool = new InstancePool<Pickup>(prefab, 5);
            _activeCoins = new List<Pickup>(5);
        }

        private void ClearCoins()
        {
            for (int i = 0, n = _activeCoins.Count; i < n; i++)
            {
                Pickup coin = _activeCoins[i];
                _coinPool.Free(coin);
            }

            _activeCoins.Clear();
        }

        private void SpawnCoin(Transform parent)
        {
            Pickup coin = _coinPool.Obtain();
            coin.ResetFromPool();
            coin.selfTransform.SetParent(parent);
            // The coin sits 6 units above its obstacle and moves with it.
            coin.selfTransform.localPosition = Vector3.up * 6f;
            _activeCoins.Add(coin);
        }

        private List<string> _keys = new List<string>();
        private void InitializeScenery()
        {
            Transform[] allSceneryPrefabs = Resources.LoadAll<Transform>("Scenery");
            for (int i = 0, n = allSceneryPrefabs.Length; i < n; i++)
            {
                Transform transform = allSceneryPrefabs[i];
                // Pools are keyed by prefab name. A repeated name replaces the earlier pool and
                // adds the key again, so that pool is drawn twice as often.
                _sceneryPools[transform.name] = new InstancePool<Transform>(transform, 3);
                _keys.Add(transform.name);
            }
            _activeScenery = new List<Transform>(3);
        }

        private void ClearScenery()
        {
            foreach (var scenary in _activeScenery)
            {
                // The lookup relies on each active instance's name matching a key in
                // _sceneryPools.
                InstancePool<Transform> activePool = _sceneryPools[scenary.name];
                activePool.Free(scenary);
            }

            _activeScenery.Clear();
            nextSceneryPosition = 0f;
        }

        private void SpawnScenery(float distance)
        {
            var pool = _sceneryPools[_keys[Random.Range(0, _keys.Count)]];

            Transform scenary = pool.Obtain();
            scenary.SetParent(_selfTransform);
            scenary.gameObject.SetActive(true);
            // Scenery goes 12 units to the left of the track centre, outside the outer lane at x
            // -6.
            scenary.localPosition = Vector3.forward * distance + Vector3.left * 12.0f;
            _activeScenery.Add(scenary);
        }

        private void GenerateScenery()
        {
            ClearScenery();

            float distanceToTravel = initialTrackDistance;
            while (distanceToTravel > 0f)
            {
                SpawnScenery(nextSceneryPosition);
                // The integer overload returns 25 to 49. Example: gaps of 30 and 45 spawn pieces
                // at 0 and 30, leave nextSceneryPosition at 75, and end the loop at -5.
                float distanceToTravelMore = Random.Range(25, 50);
                nextSceneryPosition += distanceToTravelMore;
                distanceToTravel -= distanceToTravelMore;
            }
        }

        private void TrackGeneratorSceneryUpdater()
        {
            float playerZPos = PlayerController.Player.selfTransform.position.z;
            if (playerZPos >= nextSceneryPosition - playerZOffsetForTrackCreating * 2f)
            {
                SpawnScenery(nextSceneryPosition);
                float distanceToTravelMore = Random.Range(25, 50);
                nextSceneryPosition += distanceToTravelMore;
            }

            if (_activeScenery.Count > 0)
            {
                if (_activeScenery[0].position.z <= playerZPos - playerZOffsetForTrackCreating * 2f)
                {
                    Transform scenery = _activeScenery[0];
                    InstancePool<Transform> activePool = _sceneryPools[scenery.name];
                    activePool.Free(scenery);
                    _activeScenery.RemoveAt(0);
                }
            }
        }
    }
}
