using System;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// A tuning interval set in the inspector. A struct, so every copy of a component holds its own.
	/// </summary>
	[Serializable]
	public struct Range
	{
		public float min;
		public float max;

		public Range(float min, float max)
		{
			this.min = min;
			this.max = max;
		}

		public float avarege
		{
			get { return (min + max) * 0.5f; }
		}

		/// <summary>
		/// Uniform in [min, max].
		/// </summary>
		public float GetRandom()
		{
			return UnityEngine.Random.Range(min, max);
		}
	}
}
