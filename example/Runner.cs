// The host's player: registers the levels, prefabs, layers and quality levels, then carries out the
// input script's commands (README lists them) on the engine stand-in.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TelvelixGrowTool;
using UnityEngine;

public class Runner
{
	public Runner(string dataDir) { Init(dataDir); }

	/// <summary>
	/// Init creates the data directory, resets the host and names the layers. It then adds the two
	/// quality levels and registers the levels. The data command calls Init again, so switching
	/// directories also resets all host state and registers everything anew.
	/// </summary>
	void Init(string dataDir)
	{
		Directory.CreateDirectory(dataDir);
		Host.Reset(dataDir);
		// Each member of the layers enum names the layer at its numeric value.
		foreach (string layer in Enum.GetNames(typeof(TBConstants.Layers)))
			LayerMask.SetLayerName((int)Enum.Parse(typeof(TBConstants.Layers), layer), layer);
		LayerMask.SetLayerName(16, "GUI Secondary");
		Host.AddQualityLevel("Telvelix Car Quality", 0);
		Host.AddQualityLevel("Telvelix Car AA", 4);
		Levels.Register();
	}

	/// <summary>
	/// Run checks this before reading each line, so no command after a quit request is read.
	/// </summary>
	public bool Quit { get { return Host.QuitRequested; } }

	// Runs a whole input script, writing every Debug line and dump to output.
	public static void Run(string dataDir, TextReader script, TextWriter output)
	{
		// Console output goes to the given writer while the script runs. The finally block
		// restores the previous writer even when a command throws.
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			Runner runner = new Runner(dataDir);
			string line;
			while (!runner.Quit && (line = script.ReadLine()) != null) runner.Execute(line);
		}
		finally { Console.SetOut(console); }
	}

	/// <summary>
	/// Parsing with the invariant culture makes "0.5" mean one half under any locale.
	/// </summary>
	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	public void Execute(string line)
	{
		// A null separator splits on any whitespace, and RemoveEmptyEntries drops the empty pieces
		// between runs of it. Blank lines and lines starting with # do nothing.
		string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#")) return;
		switch (a[0])
		{
			// Arguments are read by position with no count check, so a line with too few throws
			// out of Execute and, through Run, ends the script.
			case "screen": Host.SetScreen(int.Parse(a[1]), int.Parse(a[2]), F(a[3])); break;
			// The device name may contain spaces. For "device My Phone 1024 768" the words between
			// the command and the last two numbers join into "My Phone".
			case "device": Host.SetDevice(string.Join(" ", a, 1, a.Length - 3), int.Parse(a[a.Length - 2]), int.Parse(a[a.Length - 1])); break;
			case "seed": UnityEngine.Random.seed = int.Parse(a[1]); break;
			case "data": Init(a[1]); break;
			case "level": Host.LoadLevel(a[1]); break;
			case "wait": Host.Wait(F(a[1])); break;
			case "frames": Host.Frames(int.Parse(a[1])); break;
			case "down": Host.FingerDown(0, Point(a)); Host.Step(); break;
			case "move": Host.FingerMove(0, Point(a)); Host.Step(); break;
			case "up": Host.FingerUp(0, Point(a)); Host.Step(); break;
			case "tap":
				// With one argument, tap treats it as an object name and resolves it to a screen
				// point. With two, it reads a point. The finger stays down for two frames, and two
				// more frames pass after lifting.
				Vector2 p = a.Length == 2 ? ScreenPosition(a[1]) : Point(a);
				Host.FingerDown(0, p); Host.Frames(2); Host.FingerUp(0, p); Host.Frames(2);
				break;
			case "touch2":
				Vector2 p1 = new Vector2(F(a[1]), F(a[2])), p2 = new Vector2(F(a[3]), F(a[4]));
				// Each finger goes down on first use and is moved afterwards, depending on how
				// many touches are already active.
				if (Input.touchCount == 0) Host.FingerDown(0, p1); else Host.FingerMove(0, p1);
				if (Input.touchCount < 2) Host.FingerDown(1, p2); else Host.FingerMove(1, p2);
				Host.Step();
				break;
			// Finger 0 lifts where Input reports the mouse position. Finger 1 lifts at its touch
			// position, or at zero if it is not down.
			case "lift2": Host.FingerUp(0, Input.mousePosition); Host.FingerUp(1, Input.touchCount > 1 ? Input.GetTouch(1).position : Vector2.zero); Host.Frames(2); break;
			case "key": Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1])); Host.Step(); break;
			// The acceleration of 2 on z lasts for one step, then returns to zero.
			case "shake": Host.SetAcceleration(new Vector3(0, 0, 2f)); Host.Step(); Host.SetAcceleration(Vector3.zero); break;
			case "pause": Host.Pause(true); break;
			case "resume": Host.Pause(false); break;
			case "gate": ParentalLock.visible = a[1] == "on"; break;
			case "webview":
				// Opening shows the web view and then pauses. Closing resumes first and then
				// closes the view, the reverse order.
				if (a[1] == "open") { Facade.OpenWebView(); Host.Pause(true); }
				else { Host.Pause(false); Facade.CloseWebView(); }
				break;
			case "pref": PlayerPrefs.SetInt(a[1], int.Parse(a[2])); break;
			case "send":
				GameObject go = GameObject.Find(a[1]);
				// A missing object only logs an error. A fourth word is passed as the message
				// argument after conversion by Arg.
				if (go == null) Debug.LogError("send: no object " + a[1]);
				else if (a.Length > 3) go.SendMessage(a[2], Arg(a[3]));
				else go.SendMessage(a[2]);
				break;
			case "dump": Console.Write(Dump()); break;
			default: Debug.LogError("unknown command: " + line); break;
		}
	}

	static Vector2 Point(string[] a) { return new Vector2(F(a[1]), F(a[2])); }
	static object Arg(string s)
	{
		float f;
		// "true" and "false" become bools, numbers become floats ("3" gives 3f), and anything else
		// stays a string.
		if (s == "true" || s == "false") return s == "true";
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (object)f : s;
	}

	// The camera that renders a layer: the enabled one with the highest depth whose culling mask has it.
	public static Camera CameraFor(GameObject go)
	{
		// For an object on layer 9, the bit 1 << 9 is found in the menu or GUI camera's mask but
		// not in the world masks. The highest depth wins, and disabled cameras are skipped. The
		// result is null when no camera matches.
		return UnityEngine.Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>()
			.Where(c => c.enabled && (c.cullingMask & (1 << go.layer)) != 0).OrderByDescending(c => c.depth).FirstOrDefault();
	}
	public static Vector2 ScreenPosition(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) { Debug.LogError("tap: no object " + name); return Vector2.zero; }
		Camera cam = CameraFor(go);
		// Both an unknown name and an object no camera renders give (0, 0).
		Vector3 centre = go.collider != null ? go.collider.bounds.center : go.transform.position;
		return cam == null ? Vector2.zero : (Vector2)cam.WorldToScreenPoint(centre);
	}

	/// <summary>
	/// The path is built from the root down, for example "Level/Ground/GroundCollider".
	/// </summary>
	static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
	/// <summary>
	/// Each coordinate shows at most two decimals, so (0.5, 2, -10) prints as "(0.5, 2, -10)".
	/// </summary>
	static string V(Vector3 v) { return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z); }

	// Each active object: path, world position, screen position, and its components' state.
	public static string Dump()
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject go in Host.SceneObjects.Where(g => g.activeInHierarchy))
		{
			Camera cam = CameraFor(go);
			sb.Append(Path(go.transform)).Append(" at ").Append(V(go.transform.position));
			if (cam != null) sb.Append(" screen ").Append(V(cam.WorldToScreenPoint(go.transform.position)));
			sb.Append(" rot ").Append(V(go.transform.eulerAngles));
			sb.AppendLine();
			// Skip(1) leaves out the first component, which is the object's Transform.
			foreach (Component c in go.GetComponents(typeof(Component)).Skip(1))
				sb.Append("  ").Append(c.GetType().Name).Append(State(c)).AppendLine();
		}
		return sb.ToString();
	}
	static string State(Component c)
	{
		if (c is Rigidbody) return " velocity " + V(((Rigidbody)c).velocity) + " kinematic " + ((Rigidbody)c).isKinematic;
		if (c is Animation) return " playing " + string.Join(",", ((Animation)c).Cast<AnimationState>().Where(s => ((Animation)c).IsPlaying(s.name)).Select(s => s.name));
		if (c is AudioSource) { AudioSource s = (AudioSource)c; return " clip " + (s.clip == null ? "-" : s.clip.name) + " playing " + s.isPlaying + " volume " + Show(s.volume); }
		if (c is AudioLowPassFilter) return " enabled " + ((AudioLowPassFilter)c).enabled + " cutoff " + Show(((AudioLowPassFilter)c).cutoffFrequency);
		if (c is Renderer)
		{
			Material m = ((Renderer)c).sharedMaterial;
			return " enabled " + ((Renderer)c).enabled + (m == null ? "" : " queue " + m.renderQueue + string.Concat(Host.MaterialFloats(m).Select(p => " " + p.Key + "=" + Show(p.Value))));
		}
		if (c is Camera)
		{
			Camera cam = (Camera)c;
			return " fov " + cam.fieldOfView + " near " + Show(cam.nearClipPlane) + " far " + Show(cam.far) + " depth " + Show(cam.depth) + " mask " + cam.cullingMask;
		}
		if (c is NavMeshAgent) return " destination " + V(((NavMeshAgent)c).destination) + " speed " + Show(((NavMeshAgent)c).speed);
		if (c is CarControl) return " grip " + Show(((CarControl)c).ForwardWheelFriction.grip);
		if (c is CarSettings) return " tc " + ((CarSettings)c).tc;
		// Other engine components print nothing extra. Behaviours from TBEditor's assembly print
		// every public instance field, each formatted by Show.
		if (!(c is MonoBehaviour) || c.GetType().Assembly != typeof(TBEditor).Assembly) return "";
		return string.Concat(c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
			.Select(f => " " + f.Name + "=" + Show(f.GetValue(c))));
	}
	static string Show(object v)
	{
		if (v is Vector3) return V((Vector3)v);
		if (v is Quaternion) return V(((Quaternion)v).eulerAngles);
		// The Unity object's bool conversion is false for destroyed objects, so they print "null".
		if (v is UnityEngine.Object) return ((UnityEngine.Object)v) ? ((UnityEngine.Object)v).name : "null";
		// Arrays show only their length, for example "[3]".
		if (v is Array) return "[" + ((Array)v).Length + "]";
		return Convert.ToString(v, CultureInfo.InvariantCulture) ?? "null";
	}
}
