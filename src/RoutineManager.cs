using System.Collections;
using UnityEngine;

/// <summary>
/// Single instance, created on demand by Core, that advances Routines once per frame in Update.
/// Live routines form the list linked by Routine.listPrevious and listNext; a routine leaves it
/// when it ends, is destroyed or is flushed, and then has finished set.
/// A step may yield null (resume next frame) or a float (wait that many scaled seconds; 0 resumes
/// next frame).
/// </summary>
public class RoutineManager : MonoBehaviour
{
	private static RoutineManager _core;

	/// <summary>
	/// A fiber that never ends, for example a tween advanced by a zero deltaTime, is cut off after
	/// this many steps when flushed.
	/// </summary>
	private const int FlushStepLimit = 100000;

	private Routine _first;

	public static RoutineManager Core
	{
		get
		{
			if (_core == null)
			{
				_core = new GameObject { name = "RoutineManager" }.AddComponent<RoutineManager>();
			}
			return _core;
		}
	}

	void Awake()
	{
		if (_core == null)
		{
			_core = this;
		}
	}

	/// <summary>
	/// The first step runs on the next tick of the manager.
	/// </summary>
	public Routine startRoutine(IEnumerable fiber)
	{
		Routine routine = new Routine(fiber);
		Link(routine);
		return routine;
	}

	/// <summary>
	/// The first step runs now, inside this call; the rest on the following ticks.
	/// </summary>
	public Routine startRoutineAsap(IEnumerable fiber)
	{
		Routine routine = startRoutine(fiber);
		Step(routine);
		return routine;
	}

	/// <summary>
	/// Stops the routine; no further step runs. Does nothing on a finished routine or null.
	/// </summary>
	public void destroyRoutine(Routine routine)
	{
		if (routine != null && !routine.finished)
		{
			Finish(routine);
		}
	}

	/// <summary>
	/// Runs the fiber to its end now, ignoring its waits.
	/// </summary>
	public void flushRoutine(Routine routine)
	{
		if (routine == null || routine.finished)
		{
			return;
		}
		int steps = 0;
		while (!routine.finished && routine.fiberEnum != null && routine.fiberEnum.MoveNext())
		{
			if (++steps >= FlushStepLimit)
			{
				Debug.LogWarning("RoutineManager: flushed routine did not end after " + steps + " steps; stopped.");
				break;
			}
		}
		destroyRoutine(routine);
	}

	/// <summary>
	/// Restarts the routine's fiber from the beginning with its original arguments, also after it
	/// has finished. The handle is replaced by a new routine whose first step runs on the next tick.
	/// </summary>
	public void replayRoutine(ref Routine routine)
	{
		if (routine == null || routine.fiberSource == null)
		{
			return;
		}
		destroyRoutine(routine);
		routine = startRoutine(routine.fiberSource);
	}

	/// <summary>
	/// Routines started during this tick are linked in front of the one running, so they wait for
	/// the next tick. A routine unlinked during the tick keeps its listNext, so the walk goes on.
	/// </summary>
	void Update()
	{
		Routine routine = _first;
		while (routine != null)
		{
			Routine next = routine.listNext;
			if (!routine.finished && Ready(routine))
			{
				Step(routine);
			}
			routine = next;
		}
	}

	bool Ready(Routine routine)
	{
		if (routine.waitForTime >= 0f)
		{
			routine.waitForTime -= Time.deltaTime;
			if (routine.waitForTime > 0f)
			{
				return false;
			}
		}
		routine.waitForTime = -1f;
		return true;
	}

	void Step(Routine routine)
	{
		if (routine.fiberEnum == null || !routine.fiberEnum.MoveNext())
		{
			destroyRoutine(routine);
			return;
		}
		object yielded = routine.fiberEnum.Current;
		if (yielded is float)
		{
			routine.waitForTime = (float)yielded;
		}
	}

	void Link(Routine routine)
	{
		routine.listPrevious = null;
		routine.listNext = _first;
		if (_first != null)
		{
			_first.listPrevious = routine;
		}
		_first = routine;
	}

	void Finish(Routine routine)
	{
		routine.finished = true;
		if (routine.listPrevious != null)
		{
			routine.listPrevious.listNext = routine.listNext;
		}
		else if (_first == routine)
		{
			_first = routine.listNext;
		}
		if (routine.listNext != null)
		{
			routine.listNext.listPrevious = routine.listPrevious;
		}
		routine.listPrevious = null;
	}
}
