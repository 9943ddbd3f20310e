/*
 * Turns mouse button 0 input into tap, swipe, drag and longpress callbacks, through one shared
 * component reached via Core. Update runs four stages each frame. A press resets the gesture
 * state. Holding accumulates movement and time and may start drag and longpress. Active drag and
 * longpress events then fire every frame, and release classifies a swipe or tap and sends end
 * events before resetting. The recent-position queue, the type flags and gestureTriggered carry
 * state between these stages and across frames.
 */
using UnityEngine;
using EnumExtensions;

public class TTouchKit : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance's Awake or created lazily by Core; any later instance destroys
	/// itself in Awake.
	/// </summary>
	private static TTouchKit _core;

	public delegate void TapGesture(Vector3 inputPos);
	public event TapGesture tapGestureEvent;

	public enum Direction { NONE, RIGHT, LEFT, UP, DOWN };
	public delegate void SwipeGesture(Vector3 endPos, float power, Direction direction);
	public event SwipeGesture swipeGestureEvent;

	public delegate void DragGestureStart(Vector3 currentPos);
	public event DragGestureStart DragGestureStartEvent;

	public delegate void DragGesture(Vector3 currentPos, Vector3 previousPos);
	public event DragGesture DragGestureEvent;

	public delegate void DragGestureEnd(Vector3 currentPos, Vector3 prevPos, float duration);
	public event DragGestureEnd DragGestureEndEvent;

	public delegate void LongpressGestureStart(Vector3 currentPos);
	public event LongpressGestureStart LongpressGestureStartEvent;

	public delegate void LongpressGesture(Vector3 currentPos);
	public event LongpressGesture LongpressGestureEvent;

	public delegate void LongpressGestureEnd(Vector3 currentPos, float duration);
	public event LongpressGestureEnd LongpressGestureEndEvent;

	[System.Flags]
	public enum TouchType
	{
		NONE = 1 << 1,
		TAP = 1 << 2,
		SWIPE = 1 << 3,
		DRAG = 1 << 4,
		LONGPRESS = 1 << 5
	}

	/// <summary>
	/// Summed absolute per-frame movement along x and y since the press; the larger one picks a
	/// horizontal or vertical swipe.
	/// </summary>
	public float totalX;
	public float totalY;
	public float gestureDuration;
	public bool gestureActive;
	/// <summary>
	/// Set once a longpress or swipe is recognised. It blocks further drag and longpress
	/// recognition and stops a tap on release; release clears it.
	/// </summary>
	public bool gestureTriggered;
	public Vector3 gestureStartPos;
	public float longpressDuration;

	[Header("DoubleTap")]
	float touchStartTime;

	[Header("Gesture Stat")]
	public Vector3[] previousPositionQueue = new Vector3[7];
	public TouchType type = TouchType.NONE;

	[Header("Swipe")]
	public float swipeRecognizeTime = 0.5f;
	public float swipeRecognizeDistance = 3f;

	[Header("Drag")]
	public float dragRecognizeTime = 0.035f;

	[Header("Longpress")]
	public float longpressRecognizeTime = 0.23f;


	public static TTouchKit Core
	{
		get
		{
			if (_core == null)
			{
				// With no instance yet, a new GameObject named TTouchKit is made to host one, so
				// callers always get a component back.
				_core = new GameObject { name = "TTouchKit" }.AddComponent<TTouchKit>();
			}
			return _core;
		}
	}

	void Awake()
	{
		if (_core == null)
		{
            _core = this; // Can't do this in the constructor because that's not the "real" constructor.
		}
        else
		{
			// A second instance removes its whole GameObject so the registered one stays the
			// single input handler.
			Destroy(this.gameObject);
			return;
		}
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// Gesture init
		if (Input.GetMouseButtonDown(0))
		{
			// The queue is cleared and then seeded with the press point. Because GetMouseButton is
			// also true on this frame, the hold stage's first movement delta is zero.
			ClearPreviousPositionQueue();
			UpdatePreviousPositionQueue(Input.mousePosition);
			gestureStartPos = Input.mousePosition;

			gestureActive = true;
			totalX = 0;
			totalY = 0;
			type = TouchType.NONE;
			gestureDuration = 0;
			longpressDuration = 0;

		}

		// Gesture active
		if (Input.GetMouseButton(0) && gestureActive)
		{
			// Movement is measured against slot 0 before the push, which holds the last frame's
			// position.
			totalX += Mathf.Abs(Input.mousePosition[0] - previousPositionQueue[0][0]);
			totalY += Mathf.Abs(Input.mousePosition[1] - previousPositionQueue[0][1]);
			UpdatePreviousPositionQueue(Input.mousePosition);
			gestureDuration += Time.deltaTime;

			Vector3 deltaVector = Input.mousePosition - gestureStartPos;
			if (!gestureTriggered)
			{
				// A longpress needs 0.23 s held while staying within sqrMagnitude 20 (about 4.5
				// pixels) of the start point.
				if (gestureDuration >= longpressRecognizeTime && deltaVector.sqrMagnitude < 20)
				{
					type = type.Add(TouchType.LONGPRESS);
					gestureTriggered = true;
					LongpressGestureStartTrigger(Input.mousePosition);
				}

				// A drag starts after 0.035 s regardless of movement. Both checks share this
				// block, so drag and longpress can start in the same frame.
				if (gestureDuration >= dragRecognizeTime && !type.Has(TouchType.DRAG) )
				{
					type = type.Add(TouchType.DRAG);
					DragGestureStartTrigger(Input.mousePosition);
				}
			}
		}

		// Gesture trigger
		if (gestureActive)
		{
			if (type.Has(TouchType.DRAG))
			{
				// Slot 1 is the previous frame's position because slot 0 was just overwritten. On
				// the release frame the hold stage is skipped, so slot 1 is then two frames old.
				DragGestureTrigger(Input.mousePosition, previousPositionQueue[1]);
			}

			if (type.Has(TouchType.LONGPRESS))
			{
				longpressDuration += Time.deltaTime;
				LongpressGestureTrigger(Input.mousePosition);
			}
		}

		// Gesture end
		if (Input.GetMouseButtonUp(0))
		{
			// Release repeats the hold-stage bookkeeping once, since that stage does not run on
			// the frame the button goes up.
			totalX += Mathf.Abs(Input.mousePosition[0] - previousPositionQueue[0][0]);
			totalY += Mathf.Abs(Input.mousePosition[1] - previousPositionQueue[0][1]);
			UpdatePreviousPositionQueue(Input.mousePosition);
			gestureDuration += Time.deltaTime;

			Vector3 deltaVector = Input.mousePosition - gestureStartPos;

			// A swipe needs more than one changed adjacent pair in the queue, release within 0.5
			// s, and at least 3 pixels (sqrMagnitude 9) from the start. A motionless short press
			// leaves the queue as [p, p, p, 0, 0, 0, 0], which counts 1, so it does not qualify.
			if (GetAnomaliesCount() > 1 &&
				gestureDuration <= swipeRecognizeTime &&
				deltaVector.sqrMagnitude >= swipeRecognizeDistance * swipeRecognizeDistance
				)
			{
				type = type.Add(TouchType.SWIPE);
				gestureTriggered = true;

				Direction direction = TTouchKit.Direction.RIGHT;
				// For example, totalX 120, totalY 40 and a deltaVector x of -100 give LEFT; equal
				// totals go to the vertical branch.
				if (totalX > totalY)
				{
					if (deltaVector[0] >= 0)
					{
						direction = TTouchKit.Direction.RIGHT;
					}
					else
					{
						direction = TTouchKit.Direction.LEFT;
					}
				}
				else
				{
					if (deltaVector[1] >= 0)
					{
						direction = TTouchKit.Direction.UP;
					}
					else
					{
						direction = TTouchKit.Direction.DOWN;
					}
				}

				// Power is the straight-line distance from the press point to the release point.
				SwipeGestureTrigger(Input.mousePosition, (Input.mousePosition - gestureStartPos).magnitude, direction);
			}

			// A tap is an untriggered release within sqrMagnitude 35 (about 5.9 pixels) of the
			// start; otherwise a recognised longpress gets its end event. A drag that began still
			// receives its end event below.
			if (!gestureTriggered && deltaVector.sqrMagnitude <= 35)
			{
				TapGestureTrigger(Input.mousePosition);
			}
			else if (type.Has(TouchType.LONGPRESS))
			{
				LongpressGestureEndTrigger(Input.mousePosition, longpressDuration);
			}

			if (type.Has(TouchType.DRAG))
			{
				DragGestureEndTrigger(Input.mousePosition, previousPositionQueue[1], gestureDuration);
			}

			gestureActive = false;
			gestureTriggered = false;
			type = TouchType.NONE;
		}
	}

	// Position queue, queue size = 7
	public void ClearPreviousPositionQueue()
	{
		for (int i = 0; i < previousPositionQueue.Length; i++)
		{
			previousPositionQueue[i] = Vector3.zero;
		}
	}

	public void UpdatePreviousPositionQueue(Vector3 lastPos)
	{
		for (int i = previousPositionQueue.Length - 1; i > 0; i--)
		{
			previousPositionQueue[i] = previousPositionQueue[i - 1];
		}
		previousPositionQueue[0] = lastPos;
	}

	/// <summary>
	/// Average absolute y step between consecutive queue entries. Pairs whose older entry has y
	/// equal to 0 are skipped, so cleared slots don't count; returns 0 when no pair qualifies.
	/// </summary>
	public float GetAverageY()
	{
		float sum = 0;
		int c = 0;
		for (int i = 0; i < previousPositionQueue.Length - 1; i++)
		{
			if (previousPositionQueue[i + 1][1] != 0)
			{
				sum += Mathf.Abs(previousPositionQueue[i][1] - previousPositionQueue[i + 1][1]);
				c++;
			}
		}
		if (c == 0) return 0;
		return sum / c;
	}

	/// <summary>
	/// Same as GetAverageY, on the x coordinate.
	/// </summary>
	public float GetAverageX()
	{
		float sum = 0;
		int c = 0;
		for (int i = 0; i < previousPositionQueue.Length - 1; i++)
		{
			if (previousPositionQueue[i + 1][0] != 0)
			{
				sum += Mathf.Abs(previousPositionQueue[i][0] - previousPositionQueue[i + 1][0]);
				c++;
			}
		}
		if (c == 0) return 0;
		return sum / c;
	}

	/// <summary>
	/// Counts adjacent queue pairs that differ, from 0 to 6. The boundary between real positions
	/// and zero-filled slots counts as one change.
	/// </summary>
	public int GetAnomaliesCount()
	{
		int anomalyCount = 0;
		for (int i = 0; i < previousPositionQueue.Length - 1; i++)
		{
			if (previousPositionQueue[i] != previousPositionQueue[i + 1])
			{
				anomalyCount++;
			}
		}
		return anomalyCount;
	}

	/// <summary>
	/// Each trigger checks for subscribers first, because raising an event with no handlers throws
	/// NullReferenceException.
	/// </summary>
	public void TapGestureTrigger(Vector3 inputPos)
	{
		if (tapGestureEvent != null)
		{
			tapGestureEvent(inputPos);
		}
	}

	public void SwipeGestureTrigger(Vector3 endPos, float power, Direction direction)
	{
		if (swipeGestureEvent != null)
		{
			swipeGestureEvent(endPos, power, direction);
		}
	}

	public void DragGestureStartTrigger(Vector3 currentPos)
	{
		if (DragGestureStartEvent != null)
		{
			DragGestureStartEvent(currentPos);
		}
	}

	public void DragGestureTrigger(Vector3 currentPos, Vector3 previousPos)
	{
		if (DragGestureEvent != null)
		{
			DragGestureEvent(currentPos, previousPos);
		}
	}

	public void DragGestureEndTrigger(Vector3 currentPos, Vector3 prevPos, float duration)
	{
		if (DragGestureEndEvent != null)
		{
			DragGestureEndEvent(currentPos, prevPos, duration);
		}
	}

	public void LongpressGestureStartTrigger(Vector3 currentPos)
	{
		if (LongpressGestureStartEvent != null)
		{
			LongpressGestureStartEvent(currentPos);
		}
	}

	public void LongpressGestureTrigger(Vector3 currentPos)
	{
		if (LongpressGestureEvent != null)
		{
			LongpressGestureEvent(currentPos);
		}
	}

	public void LongpressGestureEndTrigger(Vector3 currentPos, float duration)
	{
		if (LongpressGestureEndEvent != null)
		{
			LongpressGestureEndEvent(currentPos, duration);
		}
	}

	/// <summary>
	/// Compares squared distances to avoid a square root; range 3 accepts sqrMagnitude up to 9.
	/// </summary>
	public bool ApproximateVector(Vector3 v, Vector3 u, float range)
	{
		if ((u - v).sqrMagnitude <= range * range)
		{
			return true;
		}
		return false;
	}

}
