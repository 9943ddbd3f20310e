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
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
				else if (args[i] == "--platform" && args[i + 1] == "iphone") platform = RuntimePlatform.IPhonePlayer;
				else if (args[i] == "--platform" && args[i + 1] == "android") platform = RuntimePlatform.Android;
				else { Console.Error.WriteLine("usage: Example [--seed N] [--platform iphone|android]"); return 2; }
			}
			if (args.Length % 2 != 0) { Console.Error.WriteLine("usage: Example [--seed N] [--platform iphone|android]"); return 2; }
			var commands = new Commands(Scene.Build(platform));
			string line;
			while ((line = Console.ReadLine()) != null) commands.Run(line);
			return 0;
		}
	}
}
