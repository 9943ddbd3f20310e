// The start: builds the scene (Scene), then runs the command lines read from standard input until its end (Commands).
// Options: --seed N (UnityEngine.Random.InitState) and --platform iphone|android.
using System;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			RuntimePlatform? platform = null;
			int seed;
			for (int i = 0; i < args.Length; i += 2)
			{
				string value = i + 1 < args.Length ? args[i + 1] : "";
				if (args[i] == "--seed" && int.TryParse(value, out seed)) UnityEngine.Random.InitState(seed);
				else if (args[i] == "--platform" && (value == "iphone" || value == "android"))
					platform = value == "iphone" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android;
				else { Console.Error.WriteLine("usage: Example [--seed N] [--platform iphone|android]"); return 2; }
			}
			var commands = new Commands(Scene.Build(platform));
			string line;
			while ((line = Console.ReadLine()) != null) commands.Run(line);
			return 0;
		}
	}
}
