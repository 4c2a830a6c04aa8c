// Plays input scripts through the example's Runner, as `dotnet run --project example` would, in a fresh
// load of the game's assemblies so that no static state passes from one test to the next.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

public sealed class Play : AssemblyLoadContext
{
	static readonly string[] Fresh = { "Example", "Assembly-CSharp", "UnityEngine", "Plugins" };
	readonly string dir = Path.GetDirectoryName(typeof(Play).Assembly.Location);
	readonly StringWriter output = new StringWriter();
	object runner;

	Play() : base(true) { foreach (string name in Fresh) LoadFromAssemblyName(new AssemblyName(name)); }

	protected override Assembly Load(AssemblyName name)
	{
		return Array.IndexOf(Fresh, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(dir, name.Name + ".dll")) : null;
	}

	public string DataDir { get; private set; }
	public string Output { get { return output.ToString(); } }
	public bool Has(string text) { return Output.Contains(text); }

	// One temp folder for the whole test run, removed when it ends.
	static readonly string Root = MakeRoot();
	static string MakeRoot()
	{
		string root = Directory.CreateTempSubdirectory("cargame-test").FullName;
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(root, true);
		return root;
	}

	// The data folder is new for each play unless one is handed on (to see what a run before left there).
	public static Play Run(string script, string dataDir = null)
	{
		Play play = new Play { DataDir = dataDir ?? Path.Combine(Root, Guid.NewGuid().ToString("N")) };
		play.runner = Activator.CreateInstance(play.Type("Runner"), play.DataDir);
		return play.Then(script);
	}

	public Play Then(string script)
	{
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			foreach (string line in script.Split('\n'))
				runner.GetType().GetMethod("Execute").Invoke(runner, new object[] { line });
		}
		finally { Console.SetOut(console); }
		return this;
	}

	public Type Type(string name)
	{
		return Assemblies.Select(a => a.GetType(name)).First(t => t != null);
	}

	// Moves (or turns, by euler angles) an object of the level, as a test sets up its scene.
	public void Place(string obj, float x, float y, float z, bool turn = false)
	{
		dynamic t = ((dynamic)Get("UnityEngine.Transform", "gameObject", obj)).transform;
		if (turn) t.rotation = (dynamic)Type("UnityEngine.Quaternion").GetMethod("Euler", new[] { typeof(float), typeof(float), typeof(float) }).Invoke(null, new object[] { x, y, z });
		else t.position = (dynamic)Activator.CreateInstance(Type("UnityEngine.Vector3"), x, y, z);
	}

	const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	// A field or property of a class (static) or of the component of that class on the named object
	// (engine components by full name, e.g. UnityEngine.Transform).
	public object Get(string type, string member, string objectName = null)
	{
		object target = null;
		if (objectName != null)
		{
			object go = Type("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { objectName });
			target = go.GetType().GetMethod("GetComponent", new[] { typeof(string) }).Invoke(go, new object[] { type.Substring(type.LastIndexOf('.') + 1) });
		}
		for (Type t = Type(type); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(member, Members);
			if (f != null) return f.GetValue(target);
			PropertyInfo p = t.GetProperty(member, Members);
			if (p != null) return p.GetValue(target);
		}
		throw new MissingMemberException(type, member);
	}
}
