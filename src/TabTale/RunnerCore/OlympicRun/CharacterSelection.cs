/*
 * Builds and runs a carousel for choosing a character. Init loads the CHARACTER configs sorted by
 * index, creates one node per config along a yawed slider, and attaches a model with a
 * CharacterData component to each node. ReorderCharacters then sorts the entries, moves each model
 * onto the node at its new position, and focuses the character in use. Drags that start on the
 * SelectionValidator collider push the camera holder along the node line. On release, the swipe's
 * width, duration and touch data decide how many nodes to jump before the camera tweens to the
 * result. Ownership and in-use flags are refreshed from the inventory on model sync and on awards.
 * Opening and closing the screen go through a transition and a back-button handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TabTale;

namespace TabTale.RunnerCore.OlympicRun
{
    public class CharacterSelection : GameView, IRefreshable, ITouchKitDraggable
    {
        [Header("Slider")]
        public Transform center;
        /// <summary>
        /// Indexes both nodes and charactersData, which line up after ReorderCharacters.
        /// </summary>
        public int currentNodeId = 0;
        public Transform slider;
        public int nodesCount;
        public Transform[] nodes;

        [Header("Camera")]
        public Transform cameraHolder;
        public Camera selectionCamera;
        public AnimationCurve cameraEaseType;

        /// <summary>
        /// At most one slide runs at a time. SlideCameraTo replaces it and a drag start cancels it.
        /// </summary>
        Routine cameraTween = null;
        const int layerId = 16;

        public Camera uiCamera;
        bool screenActive = false;

        [Header("Materials")]
        public Material normal;
        public Material grayscale;

        public CharacterFocusedDelegate characterFocusedEvent = null;
        public VoidDelegate refreshEvent = null;

        /// <summary>
        /// The first instance wins. Later instances destroy their whole GameObject in Awake.
        /// </summary>
        public static CharacterSelection Core;

        public CharacterData currentCharacter
        {
            get
            {
                return charactersData[currentNodeId];
            }
            set
            {
                charactersData[currentNodeId] = value;
            }
        }

        void Awake()
        {
            base.Awake();
            if (Core == null)
            {
                Core = this;
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        public void CharacterFocusedTrigger(CharacterData characterData)
        {
            if (characterFocusedEvent != null)
                characterFocusedEvent.Invoke(characterData);
        }

        public void RefreshTrigger()
        {
            if (refreshEvent != null)
                refreshEvent.Invoke();
        }

        protected override void Start()
        {
            base.Start();

            AddInputHandlers();
            // Init must run before InitDrag, which reads nodes[0] and nodes[1], so at least two
            // characters are needed.
            Init();
            General();

            SlideCameraTo(nodes[currentNodeId].position, .75f);
            RoutineManager.Core.flushRoutine(cameraTween);

            EventManager.Events.newCharacterAwarded += OnCharacterAwarded;
            InitDrag();
            unlockButtonView.OnCharacterChanged(charactersData[0]);

            // The lambda is stored in a field so OnDestroy can remove the same delegate instance.
            modelSyncCompletedSignal.AddListener(onModelSyncCompleted = () =>
            {
                for (int i = 0; i < charactersData.Count; ++i)
                {
                    charactersData[i].itemData = inventoryStateModel.GetItem(charactersData[i].itemConfigData.id);

                    // Ownership follows whether the inventory holds an item. inUse is read only
                    // for owned entries.
                    charactersData[i].owned = !(charactersData[i].itemData == null);

                    if (charactersData[i].owned)
                    {
                        charactersData[i].inUse = charactersData[i].itemData.inUse;
                    }
                }
                // Sorts again with the fresh ownership data and refocuses the character in use.
                ReorderCharacters();
                EventManager.Events.characterSelected.Invoke();
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            networkCheck.networkConnectionChangedSignal.RemoveListener(PeriodicInternetCheck);
            EventManager.Events.newCharacterAwarded -= OnCharacterAwarded;
            modelSyncCompletedSignal.RemoveListener(onModelSyncCompleted);
        }

        [Inject]
        public ItemConfigModel itemConfigModel { get; set; }

        [Inject]
        public InventoryStateModel inventoryStateModel { get; set; }

        [Inject]
        public IAPConfigModel iapConfigModel { get; set; }

        [Inject]
        public IBillingService billingService { get; set; }

        [Inject]
        public NetworkCheck networkCheck { get; set; }

        [Inject]
        public CharacterService characterService { get; set; }

        [Inject]
        public ModelSyncCompletedSignal modelSyncCompletedSignal { get; set; }
        Action onModelSyncCompleted;

        public ItemConfigData[] characterConfigs;

        public List<CharacterData> charactersData = new List<CharacterData>();

        public float nodeDistance = 4.5f;

        public Transform screen = null;
        public UnlockButtonView unlockButtonView;

        public void Init()
        {
            LoadCharacterConfigs();

            CreateNodes(characterConfigs.Length);
            // The radius grows with the character count. For example, 5 configs give 27,
            // acos(12/27) is about 63.6 degrees, and the slider is yawed about -26.4 degrees.
            // Mathf.Acos returns NaN once 12 / radius exceeds 1, which happens with default
            // spacing below three configs.
            float radius = characterConfigs.Length * nodeDistance * 1.2f;
            float camDistanceFromCenter = 12;
            float angle = Mathf.Acos(camDistanceFromCenter / radius) * Mathf.Rad2Deg;
            slider.localRotation = Quaternion.Euler(-Vector3.up * (90f - angle));

            ArrangeNodes();

            for (int i = 0; i < characterConfigs.Length; ++i)
            {
                // Uses the Prefab asset with id "Model". When none exists, the empty path makes
                // CreateCharacterModel return a bare GameObject.
                AssetData asset = characterConfigs[i].assets.FirstOrDefault(x => x.assetType == AssetType.Prefab && x.id == "Model");
                GameObject modelClone = CreateCharacterModel(asset != null ? asset.value : string.Empty);
                modelClone.transform.SetParent(nodes[i]);
                Utility.SetLayer(modelClone.transform, layerId);

                // After SetParent, which keeps world pose, the model is centred on its node and
                // lifted by its world height.
                modelClone.transform.localPosition = Vector3.up * modelClone.transform.position.y;
                modelClone.transform.localRotation = Quaternion.identity;

                CharacterData characterData = modelClone.AddComponent<CharacterData>();
                characterData.itemConfigData = characterConfigs[i];
                characterData.itemData = inventoryStateModel.GetItem(characterConfigs[i].id);
                bool owned = (characterData.itemData != null);
                if (owned)
                {
                    characterData.inUse = characterData.itemData.inUse;
                }

                characterData.model = modelClone.transform;
                // The first assignment creates the checkmark, which needs model set on the line
                // above. The second applies the real ownership.
                characterData.owned = false;
                characterData.owned = owned;
                charactersData.Add(characterData);
            }

        }

        /// <summary>
        /// Order: the DEFAULT index comes first, then NOTSET, then owned characters, then the rest
        /// by ascending index. Two entries of the same category are ordered by the next rule.
        /// </summary>
        public void ReorderCharacters()
        {
            // List.Sort is not stable, so entries that compare as 0 may swap. For example,
            // DEFAULT, an unowned index 3 and an owned index 5 sort to DEFAULT, owned 5, then
            // unowned 3.
            charactersData.Sort(
                (x, y) =>
                {
                    if (x.itemConfigData.index == (int)ECharacterPositionIndex.DEFAULT && y.itemConfigData.index != (int)ECharacterPositionIndex.DEFAULT)
                    {
                        return -1;
                    }
                    if (y.itemConfigData.index == (int)ECharacterPositionIndex.DEFAULT && x.itemConfigData.index != (int)ECharacterPositionIndex.DEFAULT)
                    {
                        return 1;
                    }
                    if (x.itemConfigData.index == (int)ECharacterPositionIndex.NOTSET && y.itemConfigData.index != (int)ECharacterPositionIndex.NOTSET)
                    {
                        return -1;
                    }
                    if (y.itemConfigData.index == (int)ECharacterPositionIndex.NOTSET && x.itemConfigData.index != (int)ECharacterPositionIndex.NOTSET)
                    {
                        return 1;
                    }

                    if (x.owned && !y.owned)
                    {
                        return -1;
                    }
                    if (y.owned && !x.owned)
                    {
                        return 1;
                    }

                    if (x.itemConfigData.index < y.itemConfigData.index)
                    {
                        return -1;
                    }
                    if (x.itemConfigData.index > y.itemConfigData.index)
                    {
                        return 1;
                    }
                    return 0;
                }
            );

            // Assumes charactersData has one entry per config. Each model moves onto the node at
            // its sorted position.
            for (int i = 0; i < characterConfigs.Length; ++i)
            {
                charactersData[i].model.transform.SetParent(nodes[i]);
                charactersData[i].model.transform.localPosition = Vector3.up * charactersData[i].model.transform.position.y;
                charactersData[i].model.transform.localRotation = Quaternion.identity;
                if (charactersData[i].inUse)
                {
                    // The last entry in use wins. If none is in use, currentNodeId keeps its old
                    // value.
                    currentNodeId = i;
                }
            }

            SlideCameraTo(nodes[currentNodeId].position, .1f);
            unlockButtonView.OnCharacterChanged(charactersData[currentNodeId]);
        }

        [Inject]
        public BackButtonManager backButtonManager { get; set; }

        public void OnCharacterAwarded(string id)
        {
            SetSelected(id);
        }

        private void LoadCharacterConfigs()
        {
            List<ItemConfigData> configs = itemConfigModel.GetAllItems();

            int count = configs.Count;
            string category = EItemConfigCategories.CHARACTER.ToString();
            // Walks backwards so removing an entry does not skip the one after it.
            for (int i = count - 1; i >= 0; --i)
            {
                if (configs[i].category != category)
                {
                    configs.Remove(configs[i]);
                }
            }

            // OrderBy is stable, so configs with equal index keep their earlier order.
            configs = configs.OrderBy(x => x.index).ToList();

            characterConfigs = configs.ToArray();
        }

        public void CreateNodes(int numberOfNodes)
        {
            List<Transform> nodesQuery = new List<Transform>();

            this.nodesCount = numberOfNodes;

            for (int i = 0; i < nodesCount; i++)
            {

                // The position set here is overwritten by ArrangeNodes. Only the parent, name and
                // 90-degree yaw last.
                GameObject node = new GameObject();

                node.name = "Node" + i;

                node.transform.parent = slider;

                node.transform.localPosition = Vector3.zero;

                node.transform.localRotation = Quaternion.Euler(Vector3.up * 90);

                node.transform.localPosition = Vector3.one;

                nodesQuery.Add(node.transform);

            }

            nodes = nodesQuery.ToArray();

        }

        public void ArrangeNodes()
        {
            Vector3 positionOffset = Vector3.zero;

            for (int i = 0; i < nodes.Length; i++)
            {
                // Node i sits at x = -i * nodeDistance in slider space. With 4.5, node 2 is at -9.
                positionOffset.x = -i * nodeDistance;

                nodes[i].localPosition = positionOffset;
            }
        }

        public GameObject CreateCharacterModel(string assetPath)
        {

            GameObject clone;
            if (!string.IsNullOrEmpty(assetPath))
            {
                UnityEngine.Object ddd = Resources.Load(assetPath);
                clone = Instantiate(ddd) as GameObject;
            }
            else
            {
                clone = new GameObject();
            }

            return clone;

        }

        public void SlideCameraTo(Vector3 target, float duration)
        {

            if (cameraTween != null)
            {

                RoutineManager.Core.destroyRoutine(cameraTween);

            }

            cameraTween = RoutineManager.Core.startRoutine(SlideCameraToRoutine(target, duration));

        }

        /// <summary>
        /// Moves the camera in a straight line, with the ease curve applied to elapsed time over
        /// duration. The first frame evaluates the curve at 0, and the loop stops once elapsed time
        /// passes duration.
        /// </summary>
        IEnumerable SlideCameraToRoutine(Vector3 target, float duration)
        {
            Vector3 startPos = cameraHolder.position;
            Vector3 delta = target - startPos;

            float t = 0;
            float counter = 0;

            while (counter <= duration)
            {

                t = cameraEaseType.Evaluate(counter / duration);

                cameraHolder.position = startPos + delta * t;

                yield return null;

                counter += Time.deltaTime;

            }

        }

        public void AddInputHandlers()
        {
            // Removing before adding keeps repeated calls from subscribing twice.
            TTouchKit.Core.DragGestureStartEvent -= OnDragStart;
            TTouchKit.Core.DragGestureStartEvent += OnDragStart;
            TTouchKit.Core.DragGestureEvent -= OnDrag;
            TTouchKit.Core.DragGestureEvent += OnDrag;
            TTouchKit.Core.DragGestureEndEvent -= OnDragEnd;
            TTouchKit.Core.DragGestureEndEvent += OnDragEnd;
        }

        public void RemoveInputHandlers()
        {
            TTouchKit.Core.DragGestureStartEvent -= OnDragStart;
            TTouchKit.Core.DragGestureEvent -= OnDrag;
            TTouchKit.Core.DragGestureEndEvent -= OnDragEnd;
        }

        Plane helperPlane = new Plane();

        Vector3 step = Vector3.zero;

        float[] nodeWeights = new float[0];

        void InitDrag()
        {
            // step is the unit direction from node 0 to node 1. The plane through node 0 with that
            // normal turns GetDistanceToPoint into a signed distance along the carousel.
            step = nodes[1].position - nodes[0].position;
            step.Normalize();
            helperPlane.SetNormalAndPosition(step, nodes[0].position);

            int count = nodes.Length;
            nodeWeights = new float[count];
            for (int i = 0; i < count; ++i)
            {
                nodeWeights[i] = helperPlane.GetDistanceToPoint(nodes[i].position);
            }
        }

        /// <summary>
        /// Set only when a drag begins on the SelectionValidator collider, and cleared at drag end.
        /// </summary>
        bool canDrag = false;


        public void OnDragStart(Vector3 currentPos)
        {
            Ray ray = uiCamera.ScreenPointToRay(currentPos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.gameObject.name == "SelectionValidator")
                {
                    canDrag = true;
                    // Stops any running slide so the drag alone moves the camera.
                    if (cameraTween != null)
                    {
                        RoutineManager.Core.destroyRoutine(cameraTween);
                    }
                    cameraTween = null;
                }
            }
        }

        public int targetNodeId = 0;

        public void OnDrag(Vector3 currentPos, Vector3 previousPos)
        {
            if (!screenActive || !canDrag)
            {
                return;
            }

            // Only the sign of the horizontal move is used. A zero move is ignored.
            float dir = currentPos.x - previousPos.x;
            if (dir < 0)
            {
                dir = -1;
            }
            else if (dir > 0)
            {
                dir = 1;
            }
            else
            {
                return;
            }

            float distanceToPoint = helperPlane.GetDistanceToPoint(cameraHolder.position);
            // Truncates the distance from node 0 into a node index. For example, 10 / 4.5 gives 2,
            // and a leftward move adds 1 to make 3. The value is clamped only for the focus event.
            targetNodeId = (int)(distanceToPoint / nodeDistance);
            if (dir < 0)
            {
                targetNodeId += 1;
            }
            CharacterFocusedTrigger(charactersData[Mathf.Clamp(targetNodeId, 0, (nodes.Length - 1))]);
            // The move is sign times step times the touch kit's average X times 0.04.
            cameraHolder.position += dir * step * TTouchKit.Core.GetAverageX() * 0.04f;
        }

        public void OnDragEnd(Vector3 currentPos, Vector3 prevPos, float duration)
        {
            if (!screenActive || !canDrag)
            {
                return;
            }

            int prevId = currentNodeId;
            currentNodeId = targetNodeId;

            // Touch anomalies per second, minus 1, clamped to 1 to 8 nodes. For example, 5
            // anomalies in 0.5 s give 10 per second, then 9, then 8.
            float anomalyPerSecons = TTouchKit.Core.GetAnomaliesCount() / duration;


            int applyCount = Mathf.Clamp((int)anomalyPerSecons - 1, 1, 8);

            float swipeWidth = Mathf.Abs(currentPos.x - TTouchKit.Core.gestureStartPos.x);
            float relativeScreenWidth = (swipeWidth / Screen.width);
            // Fast or wide swipes override that count. A swipe across 80% of the screen in 0.4 s
            // jumps 6 nodes, and one under 30% of the screen jumps 1.
            if ((relativeScreenWidth > .75f && duration < .5f) || (relativeScreenWidth >= .25f && duration < .1f))
            {

                applyCount = 6;

            }
            else if (relativeScreenWidth > .45f && duration < .5f)
            {

                applyCount = 4;

            }
            else if (relativeScreenWidth < .3f)
            {

                applyCount = 1;

            }

            // Any drag longer than 1.4 s moves exactly one node.
            if (duration > 1.4f)
            {

                applyCount = 1;

            }

            // A start x smaller than the previous x means the finger moved right, so the index
            // goes up.
            if ((TTouchKit.Core.gestureStartPos.x - prevPos.x) < 0)
            {
                currentNodeId += applyCount;
            }
            else
            {
                currentNodeId -= applyCount;
            }

            // Starting from the first or last node passes the index through Utility.Revolution.
            // Starting anywhere else clamps it to the valid range.
            if (prevId == 0 || prevId == nodes.Length - 1)
            {
                currentNodeId = Utility.Revolution(currentNodeId, 0, nodes.Length - 1);
            }
            else
            {
                currentNodeId = Mathf.Clamp(currentNodeId, 0, nodes.Length - 1);
            }

            CharacterFocusedTrigger(charactersData[currentNodeId]);
            // Refreshes the focused character's inventory entry before the camera slides to it.
            charactersData[currentNodeId].itemData = inventoryStateModel.GetItem(charactersData[currentNodeId].itemConfigData.id);
            SlideCameraTo(nodes[currentNodeId].position, .75f);
            canDrag = false;

        }

        public void General()
        {
            // Removing before adding prevents double registration on repeated calls.
            networkCheck.networkConnectionChangedSignal.RemoveListener(PeriodicInternetCheck);
            networkCheck.networkConnectionChangedSignal.AddListener(PeriodicInternetCheck);
        }

        public void PeriodicInternetCheck(bool hasInternet)
        {
            // The connection state is not used. Any change triggers a refresh.
            RefreshTrigger();
        }

        /// <summary>
        /// For each owned character, marks only the matching id as in use in the inventory and
        /// every other owned id as unused. Characters without an inventory item are marked not
        /// owned.
        /// </summary>
        public void SetSelected(string itemConfigId)
        {
            int count = charactersData.Count;
            for (int i = 0; i < count; ++i)
            {
                charactersData[i].itemData = inventoryStateModel.GetItem(charactersData[i].itemConfigData.id);

                if (charactersData[i].itemData != null)
                {
                    if (charactersData[i].itemConfigData.id != itemConfigId)
                    {
                        inventoryStateModel.SetItemUnUsed(charactersData[i].itemConfigData.id);
                        charactersData[i].inUse = false;
                    }
                    else
                    {
                        inventoryStateModel.SetItemInUse(charactersData[i].itemConfigData.id);
                        charactersData[i].inUse = true;
                    }
                    charactersData[i].owned = true;
                }
                else
                {
                    charactersData[i].owned = false;
                }
            }
        }

        /// <summary>
        /// Only a non-null inventory item replaces the stored one, and every entry with that id is
        /// updated.
        /// </summary>
        public void UpdateCharacterData(string itemConfigId)
        {
            int count = charactersData.Count;

            for (int i = 0; i < count; ++i)
            {
                if (charactersData[i].itemConfigData.id == itemConfigId)
                {
                    ItemData itemData = inventoryStateModel.GetItem(itemConfigId);
                    if (itemData != null)
                    {
                        charactersData[i].itemData = itemData;
                    }
                }
            }
        }

        // Refreshable Methods
        public void Refresh()
        {

        }

        public void Subscribe()
        {

        }

        public void Unsubscribe()
        {

        }

        public void ShowScreen()
        {

            TransitionScreen.core.Transition(null, OpenScreen, null, false);

        }

        private void OpenScreen()
        {

            screen.gameObject.SetActive(true);

            screenActive = true;
            ReorderCharacters();
            // A back press then calls backHideScreen, which closes this screen.
            backButtonManager.AddBackButtonHandler(backHideScreen);
        }

        public void HideScreen()
        {

            TransitionScreen.core.Transition(null, CloseScreen, null, false);

            // When a back press triggers this call, BackButtonManager holds this removal until the
            // press ends.
            backButtonManager.RemoveBackButtonHandler(backHideScreen);
        }

        private void CloseScreen()
        {
            screen.gameObject.SetActive(false);
            screenActive = false;
        }

        /// <summary>
        /// Returning true makes BackButtonManager drop this handler after the press.
        /// </summary>
        private bool backHideScreen()
        {
            HideScreen();
            return true;
        }

    }

}
