// Stand-in for the touch gesture plug-in: two touches become OnPinch / OnTwist messages to the object.
using UnityEngine;

public enum ContinuousGesturePhase { Started, Updated, Ended }

public class PinchGesture
{
	public ContinuousGesturePhase Phase { get; internal set; }
	// Change of the distance between the fingers since the last frame, in pixels.
	public float Delta { get; internal set; }
}

public class TwistGesture
{
	// Change of the angle between the fingers since the last frame, in degrees.
	public float DeltaRotation { get; internal set; }
}

public abstract class TwoFingerRecognizer : MonoBehaviour
{
	bool active;
	float last;

	internal abstract float Measure(Vector2 a, Vector2 b);
	internal virtual float Change(float from, float to) { return to - from; }
	internal abstract void Send(ContinuousGesturePhase phase, float delta);

	void Update()
	{
		if (Input.touchCount >= 2 && Down(Input.GetTouch(0)) && Down(Input.GetTouch(1)))
		{
			float m = Measure(Input.GetTouch(0).position, Input.GetTouch(1).position);
			if (!active) { active = true; Send(ContinuousGesturePhase.Started, 0f); }
			else if (m != last) Send(ContinuousGesturePhase.Updated, Change(last, m));
			last = m;
		}
		else if (active)
		{
			active = false;
			Send(ContinuousGesturePhase.Ended, 0f);
		}
	}
	static bool Down(Touch t) { return t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled; }
}

public class PinchRecognizer : TwoFingerRecognizer
{
	internal override float Measure(Vector2 a, Vector2 b) { return Vector2.Distance(a, b); }
	internal override void Send(ContinuousGesturePhase phase, float delta)
	{
		gameObject.SendMessage("OnPinch", new PinchGesture { Phase = phase, Delta = delta }, SendMessageOptions.DontRequireReceiver);
	}
}

public class TwistRecognizer : TwoFingerRecognizer
{
	internal override float Measure(Vector2 a, Vector2 b) { return Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg; }
	internal override float Change(float from, float to) { return Mathf.DeltaAngle(from, to); }
	internal override void Send(ContinuousGesturePhase phase, float delta)
	{
		gameObject.SendMessage("OnTwist", new TwistGesture { DeltaRotation = delta }, SendMessageOptions.DontRequireReceiver);
	}
}
