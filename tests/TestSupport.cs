// Shared test support: the engine stand-in is static, so tests run one at a time, each with a fresh engine,
// its own PlayerPrefs file and the console output it printed; a test fails when an exception was logged.
using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>A fresh engine and PlayerPrefs file per test; Printed holds what the test wrote to the console.</summary>
	public abstract class GameTest : IDisposable
	{
		public const float Frame = 1f / 60f;
		readonly string prefs = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N") + ".playerprefs");
		readonly TextWriter console = Console.Out;
		readonly StringWriter output = new StringWriter();
		readonly TextWriter errorConsole = Console.Error;
		readonly StringWriter errors = new StringWriter();

		protected GameTest()
		{
			Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
			Host.Reset();
			Console.SetOut(output);
			Console.SetError(errors);
		}

		/// <summary>Everything printed (Debug.Log, sounds, analytics, ...) since the test began.</summary>
		protected string Printed { get { return output.ToString(); } }

		protected static void Frames(int n)
		{
			for (int i = 0; i < n; i++) Host.Step(Frame);
		}

		public virtual void Dispose()
		{
			Console.SetOut(console);
			Console.SetError(errorConsole);
			Host.Reset();
			File.Delete(prefs);
			Xunit.Assert.DoesNotContain("Exception: ", errors.ToString());   // what the engine logs of a script's exception
		}
	}
}
