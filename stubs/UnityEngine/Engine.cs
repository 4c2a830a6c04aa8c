// Stand-in for the engine's core: the scene's objects, script lifetime, messages, the player loop and level loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal class Invocation { public string methodName; public float time, repeatRate; }

		static List<GameObject> scene = new List<GameObject>();
		static List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static bool building;
		internal static List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
		internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static int pendingLevel = -1;
		internal static AsyncOperation pendingAsync;
		static float fixedAccumulator;
		static Dictionary<string, Type> types = new Dictionary<string, Type>();
		static Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static void Reset()
		{
			foreach (GameObject go in scene.Concat(prefabs.Values))
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			scene.Clear(); pendingDestroys.Clear(); levels.Clear(); prefabs.Clear();
			pendingLevel = -1; pendingAsync = null; fixedAccumulator = 0; building = false;
		}

		internal static void Register(GameObject go) { scene.Add(go); }
		internal static IEnumerable<GameObject> SceneObjects() { return scene.Where(go => !go.destroyed).ToArray(); }
		internal static IEnumerable<T> Active<T>() where T : Component
		{
			foreach (GameObject go in SceneObjects())
				if (go.activeInHierarchy) foreach (Component c in go.components.ToArray()) if (c is T && !c.destroyed) yield return (T)c;
		}
		static IEnumerable<MonoBehaviour> Running() { return Active<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToArray(); }

		internal static void MarkPrefab(GameObject root)
		{
			root.isPrefab = true;
			foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) scene.Remove(t.gameObject);
		}
		static bool Live(GameObject go) { return !go.transform.root.gameObject.isPrefab && !building; }

		internal static Type FindType(string name)
		{
			Type t;
			if (!types.TryGetValue(name, out t))
			{
				t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
				types[name] = t;
			}
			return t;
		}

		// Message methods are found by name, private ones too; a method with parameters gets the value or its defaults.
		internal static object Invoke(Component c, string name, object value, bool hasValue)
		{
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Select((p, i) => i == 0 && hasValue ? value : (p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null))).ToArray();
			try { return m.Invoke(c, args); }
			catch (TargetInvocationException e) { Report(e.InnerException); return null; }
		}
		internal static bool Call(Component c, string name, object value = null, bool hasValue = false)
		{
			if (Method(c.GetType(), name) == null) return false;
			object r = Invoke(c, name, value, hasValue);
			if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
			return true;
		}
		static MethodInfo Method(Type type, string name)
		{
			MethodInfo m;
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1 + x.GetParameters().Count(p => p.HasDefaultValue))
						.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				methods[key] = m;
			}
			return m;
		}
		internal static void Report(Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }

		// Lifetime
		static void Wake(MonoBehaviour b)
		{
			if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}
		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour && Live(c.gameObject) && c.gameObject.activeInHierarchy) Wake((MonoBehaviour)c);
		}
		internal static void Awaken(IEnumerable<GameObject> objects)
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Wake((MonoBehaviour)c);
		}
		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (!Live(go)) return;
			IEnumerable<GameObject> tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).Where(g => g.activeInHierarchy == nowActive);
			if (nowActive) { Awaken(tree); return; }
			foreach (GameObject g in tree.ToArray())
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
				{
					b.StopAllCoroutines();
					if (b.awoken && b.enabled) Call(b, "OnDisable");
				}
		}
		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour m = b as MonoBehaviour;
			if (m == null || !m.awoken || !b.gameObject.activeInHierarchy || !Live(b.gameObject)) return;
			Call(m, b.enabled ? "OnEnable" : "OnDisable");
		}

		internal static void ScheduleDestroy(Object o, float time) { pendingDestroys.Add(new KeyValuePair<Object, float>(o, time)); }
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go == null)
			{
				Component c = o as Component;
				// Unity refuses to destroy a Transform and logs an error; this stub has no such
				// check, so a Transform passed here is removed from the component list like any
				// other component.
				if (c != null) { DestroyComponent(c); c.gameObject.components.Remove(c); }
				o.destroyed = true;
				return;
			}
			foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			go.destroyed = true;
			if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
			scene.Remove(go);
		}
		static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.awoken)
			{
				b.StopAllCoroutines(); b.CancelInvoke();
				if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
				Call(b, "OnDestroy");
			}
			c.destroyed = true;
		}

		// Instantiate: copies the hierarchy with its components; references into the copied hierarchy point at the copy.
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool wasBuilding = building;
			building = true;
			GameObject copy = CopyTree(src, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			building = wasBuilding;
			copy.name = src.name + "(Clone)";
			copy.transform.localPosition = position ?? src.transform.position;
			copy.transform.localRotation = rotation ?? src.transform.rotation;
			copy.transform.localScale = src.transform.lossyScale;
			foreach (Component c in map.Values.OfType<Component>()) c.AfterCopy();
			if (!building) Awaken(copy.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject));
			return map[original];
		}
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name) { tag = src.tag, layer = src.layer, activeSelfFlag = src.activeSelfFlag };
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components.Skip(1))
			{
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.parentTransform = go.transform;
				go.transform.children.Add(cc.transform);
			}
			return go;
		}
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).isEnabled = ((Behaviour)src).isEnabled;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(f.IsPublic || t.Assembly == typeof(Object).Assembly || f.IsDefined(typeof(SerializeField), false))) continue;
					object v;
					if (MapValue(f.GetValue(src), map, out v)) f.SetValue(dst, v);
				}
		}
		static bool MapValue(object value, Dictionary<Object, Object> map, out object result)
		{
			result = value;
			if (value == null || value is string || value.GetType().IsValueType) return true;
			if (value is Object) { Object o; if (map.TryGetValue((Object)value, out o)) result = o; return true; }
			if (value is Array)
			{
				Array a = (Array)((Array)value).Clone();
				for (int i = 0; i < a.Length; i++) { object v; if (MapValue(a.GetValue(i), map, out v)) a.SetValue(v, i); }
				result = a;
				return true;
			}
			if (value is IList && value.GetType().IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(value.GetType());
				foreach (object x in (IList)value) { object v; MapValue(x, map, out v); l.Add(v); }
				result = l;
				return true;
			}
			if (!value.GetType().IsDefined(typeof(SerializableAttribute), false) || value is Delegate) return false;
			object copy = Activator.CreateInstance(value.GetType(), true);
			foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				object v;
				if (MapValue(f.GetValue(value), map, out v)) f.SetValue(copy, v);
			}
			result = copy;
			return true;
		}

		// Levels
		internal static void LoadLevelNow(int index)
		{
			pendingLevel = -1;
			foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.keepOnLoad)) DestroyNow(go);
			pendingDestroys.RemoveAll(p => p.Key.destroyed);
			MonoBehaviour[] survivors = Active<MonoBehaviour>().ToArray();
			Application.loadedLevel = index;
			Time.levelLoadTime = Time.time;
			int before = scene.Count;
			building = true;
			try { levels[index].Value(); }
			finally { building = false; }
			Awaken(scene.Skip(before));
			foreach (MonoBehaviour b in survivors) if (!b.destroyed) Call(b, "OnLevelWasLoaded", index, true);
			if (pendingAsync != null) { pendingAsync.isDone = true; pendingAsync = null; }
		}

		// The player loop: one frame of game time.
		internal static void Step()
		{
			Time.frameCount++;
			// Unity measures each frame's real duration; here every frame lasts exactly 1/60 s, or
			// 1/captureFramerate when that is above zero, so game time never follows the wall
			// clock.
			Time.deltaTime = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : 1f / 60f;
			Time.time += Time.deltaTime;
			Input.BeginFrame();
			RunStarts();
			float frameDelta = Time.deltaTime;
			fixedAccumulator += frameDelta;
			Time.deltaTime = Time.fixedDeltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				foreach (MonoBehaviour b in Running()) if (!b.destroyed) Call(b, "FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			Time.deltaTime = frameDelta;
			RunStarts();
			foreach (MonoBehaviour b in Running()) if (!b.destroyed && b.enabled) Call(b, "Update");
			RunCoroutines(false);
			RunInvokes();
			foreach (MonoBehaviour b in Running()) if (!b.destroyed && b.enabled) Call(b, "LateUpdate");
			foreach (Component c in Active<Component>().ToArray()) if (!c.destroyed) c.EngineFrame();
			// Unity may call OnGUI several times a frame, once per GUI event such as layout and
			// repaint; here it runs exactly once per frame, after EngineFrame.
			foreach (MonoBehaviour b in Running()) if (!b.destroyed && b.enabled) Call(b, "OnGUI");
			foreach (KeyValuePair<Object, float> p in pendingDestroys.ToArray())
				if (p.Value <= Time.time) { pendingDestroys.Remove(p); DestroyNow(p.Key); }
			RunCoroutines(true);
			if (pendingLevel >= 0) LoadLevelNow(pendingLevel);
			Input.EndFrame();
		}
		static void RunStarts()
		{
			foreach (MonoBehaviour b in Running())
				if (!b.started && !b.destroyed && b.enabled) { b.started = true; Call(b, "Start"); }
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (MonoBehaviour b in Active<MonoBehaviour>().ToArray())
				foreach (Coroutine c in b.coroutines.ToArray())
				{
					if (c.done || b.destroyed || !b.gameObject.activeInHierarchy) { b.coroutines.Remove(c); continue; }
					if (c.Ready(endOfFrame) && !c.MoveNext()) b.coroutines.Remove(c);
				}
		}
		static void RunInvokes()
		{
			foreach (MonoBehaviour b in Active<MonoBehaviour>().Where(m => m.awoken).ToArray())
				foreach (Invocation inv in b.invokes.ToArray())
					while (!b.destroyed && b.invokes.Contains(inv) && inv.time <= Time.time)
					{
						if (inv.repeatRate > 0) inv.time += inv.repeatRate; else b.invokes.Remove(inv);
						Call(b, inv.methodName);
					}
		}
		internal static void SendToAll(string message, object value)
		{
			foreach (MonoBehaviour b in Running()) if (!b.destroyed) Call(b, message, value, true);
		}
	}
}
