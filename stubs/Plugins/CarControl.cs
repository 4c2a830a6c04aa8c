// Stand-in for the vehicle physics plug-in: drives the car's Rigidbody from steer, motor and brake input.
using UnityEngine;

[System.Serializable]
public class CarFriction
{
	public float grip = 100f;
}

public class CarControl : MonoBehaviour
{
	public float steerInput, motorInput, brakeInput;
	public int gearInput = 1;
	public float steerMax = 30f;
	public CarWheel WheelFL, WheelFR, WheelRL, WheelRR;
	public CarFriction ForwardWheelFriction = new CarFriction();

	const float topSpeed = 20f, acceleration = 10f, braking = 20f, wheelBase = 2.5f;

	void FixedUpdate()
	{
		Rigidbody rb = rigidbody;
		bool rear = WheelRL.isGrounded() || WheelRR.isGrounded();
		if (rb.isKinematic || !(rear || WheelFL.isGrounded() || WheelFR.isGrounded())) return;
		float dt = Time.fixedDeltaTime;
		Vector3 v = rb.velocity, f = transform.forward, r = transform.right, up = transform.up;
		float speed = Vector3.Dot(v, f), side = Vector3.Dot(v, r);
		float s = Mathf.MoveTowards(speed, motorInput * topSpeed * (gearInput < 0 ? -1 : 1), acceleration * Mathf.Abs(motorInput) * dt);
		s = Mathf.MoveTowards(s, 0f, braking * brakeInput * dt);
		// Grip takes away part of the sideways slip each step.
		rb.velocity = v + f * (s - speed) - r * (side * Mathf.Clamp01(ForwardWheelFriction.grip * dt * 0.25f));
		Vector3 w = rb.angularVelocity;
		rb.angularVelocity = w - up * Vector3.Dot(w, up) + up * (steerInput * steerMax * Mathf.Deg2Rad * s / wheelBase);
	}
}

public class CarWheel : MonoBehaviour
{
	public WheelCollider getWheelCollider() { return GetComponent<WheelCollider>(); }
	public bool isGrounded() { return getWheelCollider().isGrounded; }
}

// Base for scripts that feed the car: hands them the CarControl beside them.
public class CarExternalInput : MonoBehaviour
{
	CarControl carControl;
	protected CarControl m_CarControl { get { if (carControl == null) carControl = GetComponent<CarControl>(); return carControl; } }
}

public class CarSettings : MonoBehaviour
{
	public bool tc = true;
}

public class CarSound : MonoBehaviour
{
	public int currentGear { get { return Vector3.Dot(rigidbody.velocity, transform.forward) < -0.1f ? -1 : 1; } }
}
