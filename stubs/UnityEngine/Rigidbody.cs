// Stand-in for the engine's Rigidbody, ConstantForce and joints: plain integration; a body stops on the surface
// of static solid colliders, with no other collision response; a fixed joint carries its connected body along.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Impulse, VelocityChange, Acceleration = 5 }
	[Flags] public enum RigidbodyConstraints { FreezePositionY = 4 }

	public class Rigidbody : Component
	{
		public float mass = 1, drag, angularDrag = 0.05f;
		public bool useGravity = true, detectCollisions = true;
		public RigidbodyConstraints constraints;
		public float sleepVelocity = 0.14f, sleepAngularVelocity = 0.14f;
		Vector3 v, w, accel, change, torque, spin, com;
		internal Vector3 impact;
		bool kinematic, sleeping, comSet;
		float still;

		public Vector3 velocity { get { return v; } set { v = value; if (value != Vector3.zero) WakeUp(); } }
		public Vector3 angularVelocity { get { return w; } set { w = value; if (value != Vector3.zero) WakeUp(); } }
		public bool isKinematic { get { return kinematic; } set { if (value != kinematic) WakeUp(); kinematic = value; } }
		public bool IsSleeping() { return sleeping; }
		public void WakeUp() { sleeping = false; still = 0; }

		// Unless set, the centre of the body's colliders.
		public Vector3 centerOfMass
		{
			get { return Quaternion.Inverse(transform.rotation) * (worldCenterOfMass - transform.position); }
			set { com = value; comSet = true; }
		}
		public Vector3 worldCenterOfMass
		{
			get
			{
				if (comSet) return transform.position + transform.rotation * com;
				Bounds? s = Shape(false);
				return s == null ? transform.position : s.Value.center;
			}
		}

		// World bounds of the enabled colliders that belong to this body (solid ones only if asked).
		internal Bounds? Shape(bool solid)
		{
			Bounds? shape = null;
			foreach (Collider c in GetComponentsInChildren<Collider>())
				if (c.enabled && !(solid && c.isTrigger) && c.attachedRigidbody == this)
				{
					Bounds b = c.bounds;
					if (shape != null) b.Encapsulate(shape.Value);
					shape = b;
				}
			return shape;
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			WakeUp();
			Vector3 a = mode == ForceMode.Force || mode == ForceMode.Impulse ? force / mass : force;
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) accel += a; else change += a;
		}
		internal void AddTorque(Vector3 t, ForceMode mode)
		{
			WakeUp();
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) torque += t; else spin += t;
		}
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}
		// Pushes away from the explosion (moved down by upwardsModifier), fading to nothing at the radius from the body's nearest point.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
		{
			Vector3 centre = worldCenterOfMass, near = centre;
			Bounds? s = Shape(false);
			if (s != null) near = Physics.Max(s.Value.min, Physics.Min(s.Value.max, explosionPosition));
			float d = Vector3.Distance(near, explosionPosition);
			if (explosionRadius > 0 && d > explosionRadius) return;
			Vector3 dir = (centre - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
			AddForce(dir * explosionForce * (explosionRadius > 0 ? 1 - d / explosionRadius : 1), mode);
		}

		// One fixed step: forces, gravity, drag and constraints; then move, stop on walls, and fall asleep when still.
		internal void Step(float dt, List<Bounds> walls)
		{
			impact = v;
			Vector3 a = accel, dv = change, t = torque, dw = spin;
			accel = change = torque = spin = Vector3.zero;
			if (kinematic || sleeping) return;
			Bounds? shape = Shape(false);
			Vector3 e = shape == null ? Vector3.one * 0.5f : shape.Value.extents;
			Vector3 inertia = mass / 3 * new Vector3(e.y * e.y + e.z * e.z, e.x * e.x + e.z * e.z, e.x * e.x + e.y * e.y) + Vector3.one * 1e-4f;
			v += a * dt + dv;
			if (useGravity) v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1 - drag * dt);
			t = t * dt + dw;
			w += new Vector3(t.x / inertia.x, t.y / inertia.y, t.z / inertia.z);
			w = Vector3.ClampMagnitude(w * Mathf.Clamp01(1 - angularDrag * dt), 7);
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
			transform.position += v * dt;
			if (w.sqrMagnitude > 0) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
			impact = v;
			if (detectCollisions) Stop(walls);
			still = v.sqrMagnitude <= sleepVelocity * sleepVelocity && w.sqrMagnitude <= sleepAngularVelocity * sleepAngularVelocity ? still + dt : 0;
			if (still >= 0.5f) { sleeping = true; v = w = Vector3.zero; }
		}

		// Pushes the body out of each static solid collider along the axis of least overlap and drops the velocity into it.
		void Stop(List<Bounds> walls)
		{
			Bounds? solid = Shape(true);
			if (solid == null) return;
			Bounds b = solid.Value;
			foreach (Bounds o in walls)
			{
				Vector3 up = o.max - b.min, down = b.max - o.min;
				if (up.x <= 0 || up.y <= 0 || up.z <= 0 || down.x <= 0 || down.y <= 0 || down.z <= 0) continue;
				Vector3 p = new Vector3(up.x < down.x ? up.x : -down.x, up.y < down.y ? up.y : -down.y, up.z < down.z ? up.z : -down.z);
				float ax = Math.Abs(p.x), ay = Math.Abs(p.y), az = Math.Abs(p.z);
				Vector3 n = ax <= ay && ax <= az ? new Vector3(p.x, 0, 0) : ay <= az ? new Vector3(0, p.y, 0) : new Vector3(0, 0, p.z);
				transform.position += n;
				b.center += n;
				Vector3 u = n.normalized;
				float into = Vector3.Dot(v, u);
				if (into < 0) v -= u * into;
			}
		}
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 force, relativeForce, torque, relativeTorque;
		internal void Apply()
		{
			Rigidbody body = GetComponent<Rigidbody>();
			if (body == null) return;
			Quaternion r = transform.rotation;
			Vector3 f = force + r * relativeForce, t = torque + r * relativeTorque;
			if (f != Vector3.zero) body.AddForce(f);
			if (t != Vector3.zero) body.AddTorque(t, ForceMode.Force);
		}
	}

	// Keeps the connected body at the pose relative to this object that it had when connected.
	public class FixedJoint : Component
	{
		Rigidbody body;
		Vector3 offset;
		Quaternion turn;
		public Rigidbody connectedBody
		{
			get { return body; }
			set
			{
				body = value;
				if (value == null) return;
				Quaternion inv = Quaternion.Inverse(transform.rotation);
				offset = inv * (value.transform.position - transform.position);
				turn = inv * value.transform.rotation;
			}
		}
		internal void Carry()
		{
			if (body == null) return;
			body.transform.position = transform.position + transform.rotation * offset;
			body.transform.rotation = transform.rotation * turn;
			body.velocity = body.angularVelocity = Vector3.zero;
			body.WakeUp();
		}
	}

	public enum ConfigurableJointMotion { Locked, Limited, Free }
	public struct SoftJointLimit { public float limit, spring, damper; }

	// Holds its settings; it does not constrain anything.
	public class ConfigurableJoint : Component
	{
		public Vector3 axis = Vector3.right, secondaryAxis = Vector3.up, anchor;
		public SoftJointLimit angularYLimit, angularZLimit;
		public ConfigurableJointMotion angularYMotion, angularZMotion;
	}
}
