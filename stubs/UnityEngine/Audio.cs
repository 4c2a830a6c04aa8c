// Stand-in for the engine's audio: silent sources that play for their clip's length on game time.
namespace UnityEngine
{
	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		// A blank clip (the host's placeholders): length = lengthSamples / frequency seconds.
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public static class AudioSettings
	{
		public static double dspTime { get { return Time.time; } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, time;
		public bool mute, loop;
		public AudioVelocityUpdateMode velocityUpdateMode;
		bool playing;
		float wait, oneShots;

		public bool isPlaying { get { return playing || oneShots > 0; } }

		// Restarts a playing source; a stopped one starts from its time (0 unless a script set it).
		public void Play() { if (playing) time = 0; PlayDelayed(0); }
		public void PlayDelayed(float delay) { playing = clip != null; wait = delay; }
		public void PlayScheduled(double dspTime) { PlayDelayed((float)(dspTime - AudioSettings.dspTime)); }
		public void Stop() { playing = false; time = 0; oneShots = 0; }
		public void PlayOneShot(AudioClip clip) { if (clip != null) oneShots = Mathf.Max(oneShots, clip.length); }

		internal override void EngineFrame()
		{
			oneShots -= Time.deltaTime;
			if (!playing) return;
			if (wait > 0) { wait -= Time.deltaTime; return; }
			time += Time.deltaTime;
			if (clip != null && time < clip.length) return;
			if (loop && clip != null) time -= clip.length; else { playing = false; time = 0; }
		}
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public sealed class AudioListener : Behaviour {}
}
