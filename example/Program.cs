// The start: runs the game's levels on the engine stand-in from an input script (a file named on the
// command line, or stdin), as the engine would with the game's scene files.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
		Runner.Run(Path.Combine(Path.GetTempPath(), "cargame-data"), input, Console.Out);
		return 0;
	}
}
