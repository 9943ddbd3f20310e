namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Race places, numbered from 1 as FinishLine counts the runners that cross it.
	/// </summary>
	public enum FinishPlace
	{
		First = 1,
		Second,
		Third,
		Fourth,
		Fifth
	}
}
