// Stand-in for the engine's legacy Animation: named clips play once through their length and send their events; nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	// The host makes clips: new AnimationClip { name = "x", length = 1f }, then AddEvent.
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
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
		public void Sample() {}
		public bool IsPlaying(string name) { AnimationState a = this[name]; return a != null && a.enabled; }

		// Each playing state advances by deltaTime x speed, sends the events it passes to this object
		// and stops (rewound) at its end, or at its start when playing backwards.
		internal override void EngineFrame()
		{
			foreach (AnimationState s in states.ToArray())
			{
				if (!s.enabled) continue;
				float from = s.time;
				s.time += Time.deltaTime * s.speed;
				bool back = s.speed < 0, done = back ? s.time <= 0 : s.speed > 0 && s.time >= s.length;
				foreach (AnimationEvent e in s.clip.events.ToArray())
					if (back ? e.time <= from && (e.time > s.time || done) : from <= e.time && (e.time < s.time || done))
						gameObject.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
				if (done) { s.enabled = false; s.time = 0; }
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
