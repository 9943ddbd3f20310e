namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Special ItemConfigData.index values of the characters in the game's data file.
	/// </summary>
	public enum ECharacterPositionIndex
	{
		DEFAULT = 0,
		NOTSET = -1
	}

	/// <summary>
	/// ItemConfigData.category values; the names are the strings in the data file.
	/// </summary>
	public enum EItemConfigCategories
	{
		CHARACTER
	}
}
