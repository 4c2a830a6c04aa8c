// Small helpers the level builders use to lay out objects, as a scene file would.
using UnityEngine;

public static class Scene
{
	/// <summary>
	/// The parent is set before the local position, so the position is relative to the parent. With
	/// no parent it is the world position.
	/// </summary>
	public static GameObject Obj(string name, Transform parent = null, Vector3 position = default(Vector3), int layer = 0)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		go.transform.parent = parent;
		go.transform.localPosition = position;
		return go;
	}

	public static BoxCollider Box(GameObject go, Vector3 size, bool isTrigger = false)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = isTrigger;
		return box;
	}

	/// <summary>
	/// The clip is mono at 44100 Hz with length × 44100 samples, truncated. For example, 0.5 s
	/// gives 22050 samples.
	/// </summary>
	public static AudioClip Sound(string name, float length) { return AudioClip.Create(name, (int)(length * 44100), 1, 44100, false); }

	public static AudioSource Audio(GameObject go, AudioClip clip)
	{
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		return source;
	}

	// A clip of the given length; events are pairs of time and function name.
	public static AnimationClip Clip(string name, float length, params object[] events)
	{
		AnimationClip clip = new AnimationClip { name = name, length = length };
		// Events come in pairs, and a trailing odd element is ignored. Each time must be a boxed
		// float, because unboxing an int or double with (float) throws. The pair (0.2f,
		// "WingsFlap") adds one event at 0.2 s.
		for (int i = 0; i + 1 < events.Length; i += 2)
			clip.AddEvent(new AnimationEvent { time = (float)events[i], functionName = (string)events[i + 1] });
		return clip;
	}

	// A clip that plays over and over until it is stopped.
	public static AnimationClip Loop(string name, float length, params object[] events)
	{
		AnimationClip clip = Clip(name, length, events);
		clip.wrapMode = WrapMode.Loop;
		return clip;
	}

	public static Animation Anim(GameObject go, params AnimationClip[] clips)
	{
		Animation anim = go.AddComponent<Animation>();
		foreach (AnimationClip clip in clips) anim.AddClip(clip, clip.name);
		// The first clip becomes the default clip. With no clips, the default is left unset.
		if (clips.Length > 0) anim.clip = clips[0];
		return anim;
	}

	public static Renderer Mesh(GameObject go)
	{
		go.AddComponent<MeshFilter>().mesh = new Mesh();
		Renderer r = go.AddComponent<MeshRenderer>();
		// Each call creates a new material from the Diffuse shader, so renderers never share one.
		r.sharedMaterial = new Material(Shader.Find("Diffuse"));
		return r;
	}

	public static Camera Cam(GameObject go, float fov, int cullingMask, float depth)
	{
		Camera cam = go.AddComponent<Camera>();
		cam.fieldOfView = fov;
		cam.cullingMask = cullingMask;
		cam.depth = depth;
		return cam;
	}

	public static Texture2D White() { return new Texture2D(4, 4); }
}
