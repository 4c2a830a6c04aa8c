// Runs an input script through the example, as `dotnet run --project example` would, in a fresh load of
// the game's assemblies so that no static state passes from one test to the next.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

public sealed class Play : AssemblyLoadContext
{
	static readonly string[] Fresh = { "Example", "Assembly-CSharp", "UnityEngine", "Plugins" };
	readonly string dir = Path.GetDirectoryName(typeof(Play).Assembly.Location);

	Play() : base(true) {}

	protected override Assembly Load(AssemblyName name)
	{
		return Array.IndexOf(Fresh, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(dir, name.Name + ".dll")) : null;
	}

	public string Output;
	public string DataDir;

	// The data folder is new for each play unless one is handed on (to see what a run before left there).
	public static Play Run(string script, string dataDir = null)
	{
		Play play = new Play { DataDir = dataDir ?? Directory.CreateTempSubdirectory("cargame-test").FullName };
		StringWriter output = new StringWriter();
		Type runner = play.LoadFromAssemblyName(new AssemblyName("Example")).GetType("Runner");
		runner.GetMethod("Run").Invoke(null, new object[] { play.DataDir, new StringReader(script), output });
		play.Output = output.ToString();
		play.Unload();
		return play;
	}

	public bool Has(string text) { return Output.Contains(text); }
}
