// Stand-in for the engine's legacy Animation: named clips play once through their length, or over and over (wrapMode Loop),
// send their events and move their object by their local position curves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	// Default plays a clip once.
	public enum WrapMode { Default, Loop }

	// A straight line from one key to the other, level before the first and after the last.
	public sealed class AnimationCurve
	{
		float timeStart, valueStart, timeEnd, valueEnd;
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };
		}
		public float Evaluate(float time) { return Mathf.Lerp(valueStart, valueEnd, (time - timeStart) / (timeEnd - timeStart)); }
	}

	// The host makes clips: new AnimationClip { name = "x", length = 1f }, then AddEvent and SetCurve.
	public sealed class AnimationClip : Object
	{
		static readonly string[] axes = { "localPosition.x", "localPosition.y", "localPosition.z" };
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		AnimationCurve[] localPosition = new AnimationCurve[3];
		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
		// Only the animated object's own local position can be curved.
		public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
		{
			localPosition[System.Array.IndexOf(axes, propertyName)] = curve;
		}
		// The curved axes at the time, the others as they are.
		internal Vector3 Sample(float time, Vector3 position)
		{
			AnimationCurve[] c = localPosition;
			return new Vector3(c[0] == null ? position.x : c[0].Evaluate(time), c[1] == null ? position.y : c[1].Evaluate(time), c[2] == null ? position.z : c[2].Evaluate(time));
		}
	}

	public sealed class AnimationState
	{
		public bool enabled;
		public float time, speed = 1f, weight;
		public int layer;
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return time / length; } set { time = value * length; } }
		internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		List<AnimationState> states = new List<AnimationState>();
		List<string> queued = new List<string>();

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { clip = clip, name = newName });
		}

		AnimationState Find(string name)
		{
			AnimationState a = this[name];
			if (a == null) Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
			return a;
		}

		// Plays the default clip, which counts as one of this animation's clips.
		public bool Play()
		{
			if (clip == null) return false;
			if (!states.Exists(s => s.clip == clip)) AddClip(clip, clip.name);
			return Play(states.Find(s => s.clip == clip).name);
		}
		// Stops the other states of its layer; keeps its own time, so a script may set time or speed first.
		public bool Play(string animation)
		{
			AnimationState a = Find(animation);
			if (a == null) return false;
			foreach (AnimationState s in states)
				if (s != a && s.layer == a.layer) { s.enabled = false; s.time = 0; }
			a.enabled = true;
			a.weight = 1f;
			return true;
		}
		public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			AnimationState a = Find(animation);
			if (a != null) { a.enabled = true; a.weight = targetWeight; }
		}
		// Starts once no state is playing.
		public void PlayQueued(string animation)
		{
			if (states.Exists(s => s.enabled)) queued.Add(animation); else Play(animation);
		}
		public void Stop()
		{
			foreach (AnimationState s in states) { s.enabled = false; s.time = 0; }
			queued.Clear();
		}
		public void Rewind() { foreach (AnimationState s in states) s.time = 0; }
		public void Rewind(string name) { AnimationState a = this[name]; if (a != null) a.time = 0; }
		public void Sample() { foreach (AnimationState s in states) if (s.enabled) Apply(s); }
		public bool IsPlaying(string name) { AnimationState a = this[name]; return a != null && a.enabled; }

		void Apply(AnimationState s) { transform.localPosition = s.clip.Sample(s.time, transform.localPosition); }
		// Sends the clip's events from one time to another (or on to the end of the pass).
		void SendEvents(AnimationClip clip, float from, float to, bool back, bool toEnd)
		{
			foreach (AnimationEvent e in clip.events.ToArray())
				if (back ? e.time <= from && (e.time > to || toEnd) : from <= e.time && (e.time < to || toEnd))
					gameObject.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
		}

		// Each playing state advances by deltaTime x speed, sends the events it passes to this object and
		// moves it to the clip's pose at the new time. At its end (its start when playing backwards) a
		// looping state goes on from the other end; any other stops there, rewound.
		internal override void EngineFrame()
		{
			foreach (AnimationState s in states.ToArray())
			{
				if (!s.enabled) continue;
				float from = s.time;
				s.time += Time.deltaTime * s.speed;
				bool back = s.speed < 0, done = back ? s.time <= 0 : s.speed > 0 && s.time >= s.length;
				bool loop = s.clip.wrapMode == WrapMode.Loop;
				SendEvents(s.clip, from, s.time, back, done);
				if (done && loop)
				{
					s.time -= (float)System.Math.Floor(s.time / s.length) * s.length;
					SendEvents(s.clip, back ? s.length : 0, s.time, back, false);
				}
				else if (done) s.time = back ? 0 : s.length;
				Apply(s);
				if (done && !loop) { s.enabled = false; s.time = 0; }
			}
			if (queued.Count > 0 && !states.Exists(s => s.enabled)) { string next = queued[0]; queued.RemoveAt(0); Play(next); }
		}

		// A copy gets its own states.
		internal override void AfterCopy()
		{
			states = states.ConvertAll(s => s.Copy());
		}
	}
}
