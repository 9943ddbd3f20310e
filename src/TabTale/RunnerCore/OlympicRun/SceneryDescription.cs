/*
 * Holds a visual key paired with a Range of x offsets.
 */
using System;
namespace TabTale.RunnerCore.OlympicRun
{
	public class SceneryDescription
	{
		public string visualKey;
		public Range xOffset;
	}
}
