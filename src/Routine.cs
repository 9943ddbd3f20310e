/*
 * Holds the state for cooperative routines that run over enumerators. A RoutineSequence keeps an
 * array of enumerable fibers, the index of the current one and a link to a Routine. A Routine
 * wraps one enumerator with pause, finish and wait fields. Both types have previous and next links
 * so they can sit in doubly linked lists; nothing here advances them.
 */
using System.Collections;
using UnityEngine;

public class RoutineSequence
{
	public RoutineSequence listPrevious = null;
	public RoutineSequence listNext = null;
	public Routine currentCoroutine = null;
	public IEnumerable[] fibers = null;

	/// <summary>
	/// Starts at -1, one before the first index of fibers.
	/// </summary>
	public int currentFiber = -1;

	public RoutineSequence(IEnumerable[] fibers)
	{
		this.fibers = fibers;
	}
}

public class Routine
{
	public Routine listPrevious;
	public Routine listNext;
	public IEnumerable fiberSource = null;
	public IEnumerator fiberEnum = null;
	public bool paused = false;
	public bool finished = false;
	public bool waitForBool = false;
	public Routine waitForCoroutine = null;
	public int waitForFrame = -1;
	public float waitForTime = -1f;
	
	// constructors
	public Routine()
	{}
	
	public Routine(IEnumerable fiberSource)
	{
		this.fiberSource = fiberSource;
		this.fiberEnum = fiberSource.GetEnumerator();
	}
	
	public Routine(IEnumerator fiberEnum)
	{
		this.fiberEnum = fiberEnum;
	}

	/// <summary>
	/// Shares the other Routine's enumerator object but not its fiberSource, so moving either one
	/// forward moves both.
	/// </summary>
	public Routine(Routine coroutine)
	{
		this.fiberEnum = coroutine.fiberEnum;
	}

	public Routine SetTo(IEnumerable fiberSource)
	{
		this.fiberSource = fiberSource;
		this.fiberEnum = fiberSource.GetEnumerator();
		return this;
	}

	/// <summary>
	/// Leaves fiberSource as it was, so it may no longer match fiberEnum.
	/// </summary>
	public Routine SetTo(IEnumerator fiberEnum)
	{
		this.fiberEnum = fiberEnum;
		return this;
	}

	/// <summary>
	/// Clears pause, finish and the frame and time waits, but keeps waitForBool, waitForCoroutine
	/// and the enumerator.
	/// </summary>
	public void Reset()
	{
		paused = false;
		finished = false;
		waitForFrame = -1;
		waitForTime = -1f;
	}
}
