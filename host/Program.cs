// The console start: boots the scenes, then reads the player's commands from stdin, one a line:
//   wait S | drag X1 Y1 X2 Y2 (viewport points) | play [S] | tutorial | continue | decline | title
//   games | select | shop | buy N | back | escape | pause | resume | quit
// Options: --save DIR (default ./save), --seed N, --skillz (Skillz-exclusive build), --config FILE,
// --screen W H (default 1080 1920).
using System;

static class Program
{
	static int Main(string[] args)
	{
		Options options = new Options();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--save": options.save = args[++i]; break;
				case "--seed": options.seed = int.Parse(args[++i]); break;
				case "--skillz": options.skillz = true; break;
				case "--config": options.config = args[++i]; break;
				case "--screen":
					options.width = int.Parse(args[++i]);
					options.height = int.Parse(args[++i]);
					break;
				default:
					Console.Error.WriteLine("usage: Host [--save DIR] [--seed N] [--skillz] [--config FILE] [--screen W H]");
					return 1;
			}
		}
		Scenes.Boot(options);
		Scenes.Run(2);
		Console.Write(Scenes.Describe());
		string line;
		while (!UnityEngine.Application.quitRequested && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (!Scenes.Do(line))
			{
				break;
			}
			Console.Write(Scenes.Describe());
		}
		if (UnityEngine.Application.quitRequested)
		{
			Console.WriteLine("Application quit");
		}
		return 0;
	}
}
