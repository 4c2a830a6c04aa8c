// The host's side of the engine stand-in: what the engine would do with the game's scene files and the
// device (register levels, prefabs, layers and quality levels; set screen and device; feed input; step frames).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Host
	{
		// A fresh engine: nothing registered, time at 0, player prefs in dataPath.
		public static void Reset(string dataPath)
		{
			Engine.Reset();
			Time.time = 0; Time.frameCount = 0; Time.deltaTime = 0; Time.fixedDeltaTime = 0.02f; Time.captureFramerate = 0;
			Input.fingers.Clear(); Input.keysDown.Clear(); Input.acceleration = Vector3.zero;
			QualitySettings.levels.Clear(); QualitySettings.antiAliasing = 0;
			Application.quitRequested = false; Application.loadedLevel = -1; Application.targetFrameRate = 0;
			Application.persistentDataPath = dataPath;
			PlayerPrefs.Forget();
			RenderTexture.Reset();
			Physics.Reset();
			SetScreen(1024, 768, 132);
			SetDevice("PC", 4096, 1024);
		}

		public static void RegisterLevel(string name, Action build) { Engine.levels.Add(new KeyValuePair<string, Action>(name, build)); }
		// Builds a prefab: kept out of the scene, never awoken, found by Resources.Load under its name.
		public static GameObject RegisterPrefab(string name, Func<GameObject> make)
		{
			bool was = Engine.building;
			Engine.building = true;
			GameObject go;
			try { go = make(); }
			finally { Engine.building = was; }
			Engine.MarkPrefab(go);
			Engine.prefabs[name] = go;
			return go;
		}
		public static void AddQualityLevel(string name, int antiAliasing) { QualitySettings.levels.Add(new KeyValuePair<string, int>(name, antiAliasing)); }
		public static void SetScreen(int width, int height, float dpi) { Screen.width = width; Screen.height = height; Screen.dpi = dpi; }
		public static void SetDevice(string model, int systemMemory, int graphicsMemory)
		{
			SystemInfo.deviceModel = model; SystemInfo.systemMemorySize = systemMemory; SystemInfo.graphicsMemorySize = graphicsMemory;
		}

		public static void LoadLevel(string name) { Engine.LoadLevelNow(Engine.levels.FindIndex(l => l.Key == name)); }
		public static void Step() { Engine.Step(); }
		public static void Frames(int count) { for (int i = 0; i < count && !Application.quitRequested; i++) Engine.Step(); }
		public static void Wait(float seconds) { float end = Time.time + seconds - 0.0001f; while (Time.time < end && !Application.quitRequested) Engine.Step(); }
		public static bool QuitRequested { get { return Application.quitRequested; } }
		public static IEnumerable<GameObject> SceneObjects { get { return Engine.SceneObjects(); } }
		public static IDictionary<string, float> MaterialFloats(Material material) { return material.floats; }

		public static void FingerDown(int id, Vector2 position) { Input.fingers.Add(new Input.Finger { id = id, position = position, framePosition = position }); }
		public static void FingerMove(int id, Vector2 position) { Input.Finger f = Input.fingers.Find(x => x.id == id && !x.lifted); if (f != null) f.position = position; }
		public static void FingerUp(int id, Vector2 position) { FingerMove(id, position); Input.Finger f = Input.fingers.Find(x => x.id == id && !x.lifted); if (f != null) f.lifted = true; }
		public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }
		public static void SetAcceleration(Vector3 acceleration) { Input.acceleration = acceleration; }
		public static void Pause(bool paused) { Engine.SendToAll("OnApplicationPause", paused); }
	}
}
