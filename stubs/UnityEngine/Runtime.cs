// Stand-in for the engine's runtime services: Time, Screen, Input, SystemInfo, Application, PlayerPrefs,
// QualitySettings, Debug, Resources and the script attributes. The host (example/) sets and feeds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute {}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		internal static float levelLoadTime;
		public static float deltaTime { get; internal set; }
		/// <summary>
		/// Returns deltaTime unchanged in this stub, unlike Unity, which smooths it over recent
		/// frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; internal set; }
		public static int captureFramerate;
	}

	public static class Screen
	{
		public static int width { get; internal set; }
		public static int height { get; internal set; }
		public static float dpi { get; internal set; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; internal set; }
		public static int systemMemorySize { get; internal set; }
		public static int graphicsMemorySize { get; internal set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None, C, Escape }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public float deltaTime;
		public TouchPhase phase;
	}

	// Fingers come from the host; finger 0 also acts as mouse button 0, as on a touch device.
	public static class Input
	{
		internal class Finger { public int id; public Vector2 position, framePosition; public bool isNew = true, lifted; public Touch touch; }
		internal static List<Finger> fingers = new List<Finger>();
		static List<Touch> touches = new List<Touch>();
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static bool mouseDown, mouseHeld, mouseUp;
		public static Vector3 acceleration { get; internal set; }
		public static Vector3 mousePosition { get; private set; }

		internal static void BeginFrame()
		{
			touches.Clear();
			mouseDown = mouseUp = false;
			foreach (Finger f in fingers)
			{
				Touch t = new Touch { fingerId = f.id, position = f.position, deltaPosition = f.position - f.framePosition, deltaTime = Time.deltaTime };
				t.phase = f.isNew ? TouchPhase.Began : f.lifted ? TouchPhase.Ended : t.deltaPosition != Vector2.zero ? TouchPhase.Moved : TouchPhase.Stationary;
				f.touch = t;
				touches.Add(t);
				if (f.id == 0)
				{
					mousePosition = f.position;
					mouseDown = f.isNew;
					mouseUp = t.phase == TouchPhase.Ended;
					mouseHeld = !mouseUp;
				}
			}
		}
		internal static void EndFrame()
		{
			fingers.RemoveAll(f => f.touch.phase == TouchPhase.Ended);
			foreach (Finger f in fingers) { f.isNew = false; f.framePosition = f.position; }
			keysDown.Clear();
		}

		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		/// <summary>
		/// Only button 0 can be down here, and it comes from finger 0; Unity also reports the other
		/// mouse buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
	}

	public class AsyncOperation : YieldInstruction { public bool isDone { get; internal set; } }

	public static class Application
	{
		public static int loadedLevel { get; internal set; }
		public static string persistentDataPath { get; internal set; }
		public static int targetFrameRate;
		internal static bool quitRequested;

		static int Index(string name) { return Engine.levels.FindIndex(l => l.Key == name); }
		public static void LoadLevel(int index) { Engine.pendingLevel = index; }
		public static void LoadLevel(string name) { LoadLevel(Index(name)); }
		public static AsyncOperation LoadLevelAsync(string name)
		{
			LoadLevel(name);
			return Engine.pendingAsync = new AsyncOperation();
		}
		// The engine saves the player prefs when it quits.
		public static void Quit() { PlayerPrefs.Save(); quitRequested = true; }
	}

	// Kept as key=value lines in a file in persistentDataPath.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
				return values;
			}
		}
		internal static void Forget() { values = null; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { string v; return Values.TryGetValue(key, out v) ? int.Parse(v) : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
		public static void Save() { File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value)); }
	}

	public static class QualitySettings
	{
		internal static List<KeyValuePair<string, int>> levels = new List<KeyValuePair<string, int>>();
		public static string[] names { get { return levels.Select(l => l.Key).ToArray(); } }
		public static int antiAliasing;
		/// <summary>
		/// Only antiAliasing changes, to the value stored for that level, and applyExpensiveChanges
		/// is ignored; Unity switches all of the level's quality settings.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { antiAliasing = levels[index].Value; }
	}

	public static class Debug
	{
		static void Write(string prefix, object message)
		{
			string line = "[" + Time.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "] " + prefix + message;
			Console.WriteLine(line);
		}
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		/// <summary>
		/// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true) {}
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0, bool depthTest = true) {}
	}

	public static class Resources
	{
		public static Object Load(string path) { GameObject p; return Engine.prefabs.TryGetValue(path, out p) ? p : null; }
		/// <summary>
		/// The type is ignored here, unlike Unity, which returns only an asset of the given type.
		/// </summary>
		public static Object Load(string path, Type type) { return Load(path); }
	}
}
