// Stand-in for the engine's NavMeshAgent: no navigation mesh; it walks straight toward its destination on the
// ground plane (keeping its height) at its speed, turning at its angular speed to face the way it walks.
using System;

namespace UnityEngine
{
	public class NavMeshAgent : Behaviour
	{
		public float radius = 0.5f, speed = 3.5f, acceleration = 8, angularSpeed = 120, stoppingDistance, height = 2, baseOffset;
		Vector3 target;
		bool going;

		public Vector3 destination { get { return going ? target : transform.position; } set { target = value; going = true; } }
		public void Warp(Vector3 newPosition) { transform.position = newPosition; }

		internal override void EngineFrame()
		{
			if (!enabled || !going) return;
			Vector3 d = target - transform.position;
			d.y = 0;
			float dist = d.magnitude;
			if (dist <= stoppingDistance || dist < 1e-4f) return;
			transform.position += d / dist * Math.Min(speed * Time.deltaTime, dist);
			Quaternion look = Quaternion.LookRotation(d);
			float angle = Quaternion.Angle(transform.rotation, look), turn = angularSpeed * Time.deltaTime;
			transform.rotation = angle <= turn ? look : Quaternion.Slerp(transform.rotation, look, turn / angle);
		}
	}
}
