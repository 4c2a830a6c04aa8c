// Stand-in for the engine's colliders, hits and contacts: box and sphere shapes in world space, no mesh shapes.
using System;
using System.Linq;

namespace UnityEngine
{
	public class PhysicMaterial : Object {}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
		internal float distance;
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public struct ContactPoint { public Vector3 point, normal; }

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
		public GameObject gameObject { get { return transform.gameObject; } }
	}

	// Every shape is a box (half size Half in its own axes) grown by Radius: a box has no radius, a sphere no box.
	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		internal virtual Vector3 Center { get { return transform.position; } }
		internal virtual Vector3 Half { get { return Vector3.zero; } }
		internal virtual float Radius { get { return 0; } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Quaternion q = transform.rotation;
				Vector3 h = Half, a = q * new Vector3(h.x, 0, 0), b = q * new Vector3(0, h.y, 0), c = q * new Vector3(0, 0, h.z);
				Vector3 e = new Vector3(Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
				return new Bounds(Center, (e + Vector3.one * Radius) * 2);
			}
		}

		static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		// Distance along the unit direction at which a sphere of radius r leaving origin first meets the shape;
		// -1 if it never does or starts inside.
		internal float Cast(Vector3 origin, Vector3 dir, float r)
		{
			Vector3 o = origin - Center;
			float rr = Radius + r;
			if (Half == Vector3.zero)
			{
				float b = Vector3.Dot(o, dir), c = o.sqrMagnitude - rr * rr, disc = b * b - c;
				return c <= 0 || disc < 0 ? -1 : -b - MathF.Sqrt(disc);
			}
			Quaternion q = Quaternion.Inverse(transform.rotation);
			o = q * o;
			Vector3 d = q * dir, h = Half + Vector3.one * rr;
			float near = float.MinValue, far = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				float oi = At(o, i), di = At(d, i), hi = At(h, i);
				if (Math.Abs(di) < 1e-9f)
				{
					if (oi < -hi || oi > hi) return -1;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near > far || far <= 0) return -1;
			// The path's distance to the box is convex: narrow in on its least value until a point touches
			// (within rounding), then halve back to the first such point.
			Func<float, float> gap = t => Gap(origin + dir * t) - r - 1e-4f;
			float start = Math.Max(near, 0), low = start, high = far, touch = -1;
			if (gap(start) <= 0) return start > 0 ? start : -1;
			for (int i = 0; i < 60 && touch < 0; i++)
			{
				float a = low + (high - low) * 0.382f, b = low + (high - low) * 0.618f, ga = gap(a), gb = gap(b);
				if (ga <= 0) touch = a;
				else if (gb <= 0) touch = b;
				else if (ga < gb) high = b;
				else low = a;
			}
			if (touch < 0) return -1;
			for (int i = 0; i < 30; i++)
			{
				float m = (start + touch) / 2;
				if (gap(m) <= 0) touch = m; else start = m;
			}
			return touch;
		}

		// Distance from a point to the shape's surface (negative inside a sphere, 0 inside a box).
		internal float Gap(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - Center), h = Half;
			Vector3 c = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
			return (l - c).magnitude - Radius;
		}

		internal static float MaxScale(Vector3 s) { return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Vector3 Center { get { return transform.TransformPoint(center); } }
		internal override Vector3 Half
		{
			get { Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); }
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Vector3 Center { get { return transform.TransformPoint(center); } }
		internal override float Radius { get { return radius * MaxScale(transform.lossyScale); } }
	}

	// A sphere that is grounded when a short ray down the wheel's own down axis meets a solid collider of another body.
	public class WheelCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Vector3 Center { get { return transform.TransformPoint(center); } }
		internal override float Radius { get { return radius * MaxScale(transform.lossyScale); } }
		public bool isGrounded
		{
			get
			{
				Rigidbody body = attachedRigidbody;
				return Physics.Cast(Center, -transform.up, 0, Radius + 0.1f, Physics.DefaultLayers)
					.Any(h => !h.collider.isTrigger && h.collider != this && (body == null || h.collider.attachedRigidbody != body));
			}
		}
	}
}
