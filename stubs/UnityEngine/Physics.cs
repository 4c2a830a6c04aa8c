// Stand-in for the engine's Physics: ray and sphere casts against box and sphere colliders, and the fixed step
// (constant forces, bodies, stopping on static colliders, fixed joints, trigger and collision messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		internal const int DefaultLayers = ~(1 << 2);
		// Colliders this close count as touching for collision messages; triggers need this much overlap.
		const float Margin = 0.01f;
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		class Contact { public Collider a, b; public bool trigger; }
		static List<Contact> contacts = new List<Contact>();

		internal static void Reset() { gravity = new Vector3(0, -9.81f, 0); contacts.Clear(); }

		static Collider[] Live() { return Engine.Active<Collider>().Where(c => c.enabled).ToArray(); }
		static bool InMask(Collider c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }
		internal static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		internal static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

		// Every collider in the mask that a sphere of the radius (0: a ray) meets within the distance, nearest first.
		internal static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float radius, float distance, int layerMask)
		{
			Vector3 d = direction.normalized;
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Live())
			{
				if (!InMask(c, layerMask)) continue;
				float t = c.Cast(origin, d, radius);
				if (t >= 0 && t <= distance) hits.Add(new RaycastHit { point = origin + d * t, collider = c, distance = t });
			}
			// Hits come back sorted nearest first, so RaycastAll and SphereCastAll return them in
			// that order, while Unity gives no set order for these calls.
			return hits.OrderBy(h => h.distance).ToArray();
		}
		static bool First(RaycastHit[] hits, out RaycastHit hit)
		{
			hit = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { return Cast(origin, direction, 0, distance, DefaultLayers).Length > 0; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return First(Cast(origin, direction, 0, distance, DefaultLayers), out hitInfo); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask = DefaultLayers) { return First(Cast(ray.origin, ray.direction, 0, distance, layerMask), out hitInfo); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return Cast(ray.origin, ray.direction, 0, distance, layerMask); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance) { return Cast(origin, direction, 0, distance, DefaultLayers); }
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance) { return First(Cast(origin, direction, radius, distance, DefaultLayers), out hitInfo); }
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance) { return Cast(ray.origin, ray.direction, radius, distance, DefaultLayers); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance) { return Cast(origin, direction, radius, distance, DefaultLayers); }
		public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return Live().Any(c => InMask(c, layerMask) && c.Gap(position) <= radius); }

		internal static void Simulate(float dt)
		{
			foreach (ConstantForce f in Engine.Active<ConstantForce>().ToArray()) if (f.enabled) f.Apply();
			Collider[] all = Live();
			List<Bounds> walls = all.Where(c => !c.isTrigger && c.attachedRigidbody == null).Select(c => c.bounds).ToList();
			foreach (Rigidbody b in Engine.Active<Rigidbody>().ToArray()) b.Step(dt, walls);
			foreach (FixedJoint j in Engine.Active<FixedJoint>().ToArray()) j.Carry();
			Touch(all);
		}

		/// <summary>
		/// Contacts are tested on axis-aligned bounds only, so a sphere or a rotated box touches
		/// sooner here than in Unity, which tests the true shapes.
		/// </summary>
		static bool Overlap(Bounds a, Bounds b, float margin)
		{
			Vector3 lo = Max(a.min, b.min), hi = Min(a.max, b.max);
			return hi.x - lo.x >= -margin && hi.y - lo.y >= -margin && hi.z - lo.z >= -margin;
		}
		static bool Same(Contact x, Contact y)
		{
			return x.trigger == y.trigger && (ReferenceEquals(x.a, y.a) && ReferenceEquals(x.b, y.b) || ReferenceEquals(x.a, y.b) && ReferenceEquals(x.b, y.a));
		}

		// Pairs whose bounds overlap, one of them on a body: enter and exit messages as pairs begin and end.
		static void Touch(Collider[] all)
		{
			Bounds[] box = all.Select(c => c.bounds).ToArray();
			Rigidbody[] body = all.Select(c => c.attachedRigidbody).ToArray();
			List<Contact> now = new List<Contact>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Rigidbody p = body[i], q = body[j];
					if (p == q || (p != null && !p.detectCollisions) || (q != null && !q.detectCollisions)) continue;
					bool trigger = all[i].isTrigger || all[j].isTrigger;
					if (!trigger && (p == null || p.isKinematic) && (q == null || q.isKinematic)) continue;
					if (Overlap(box[i], box[j], trigger ? -Margin : Margin)) now.Add(new Contact { a = all[i], b = all[j], trigger = trigger });
				}
			List<Contact> old = contacts;
			contacts = now;
			foreach (Contact c in old) if (!now.Exists(n => Same(n, c)) && all.Contains(c.a) && all.Contains(c.b)) Send(c, "Exit");
			foreach (Contact c in now) if (!old.Exists(o => Same(o, c))) Send(c, "Enter");
		}

		static void Send(Contact c, string phase)
		{
			object x = c.trigger ? (object)c.b : Hit(c.a, c.b), y = c.trigger ? (object)c.a : Hit(c.b, c.a);
			string message = (c.trigger ? "OnTrigger" : "OnCollision") + phase;
			Tell(c.a, message, x);
			Tell(c.b, message, y);
		}
		static void Tell(Collider c, string message, object value)
		{
			if (c == null || !c.gameObject.activeInHierarchy) return;
			c.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = c.attachedRigidbody;
			if (r != null && r.gameObject != c.gameObject) r.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}

		// The collision as self sees it: one contact in the middle of the overlap, its normal along the axis of least overlap, pointing at self.
		static Collision Hit(Collider self, Collider other)
		{
			Bounds s = self.bounds, o = other.bounds;
			Vector3 lo = Max(s.min, o.min), hi = Min(s.max, o.max), gap = hi - lo, d = s.center - o.center;
			Vector3 n = gap.x <= gap.y && gap.x <= gap.z ? new Vector3(d.x < 0 ? -1 : 1, 0, 0)
				: gap.y <= gap.z ? new Vector3(0, d.y < 0 ? -1 : 1, 0) : new Vector3(0, 0, d.z < 0 ? -1 : 1);
			return new Collision { collider = other, relativeVelocity = Speed(self) - Speed(other), contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n } } };
		}
		static Vector3 Speed(Collider c) { Rigidbody r = c.attachedRigidbody; return r == null ? Vector3.zero : r.impact; }
	}
}
