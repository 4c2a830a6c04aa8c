// Stand-in for the engine's Camera: projection from its transform and the screen (perspective, or orthographic
// for the GUI camera); it draws nothing.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60, nearClipPlane = 0.3f, far = 1000, depth, orthographicSize = 5;
		public bool orthographic;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;

		public static Camera main { get { return Engine.Active<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }
		public static Camera mainCamera { get { return main; } }

		// The engine keeps the near plane in front of the camera.
		public float near { get { return nearClipPlane; } set { nearClipPlane = Mathf.Max(value, 0.01f); } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return pixelWidth / (float)pixelHeight; } }

		// Half the height of the view at a depth in front of the camera.
		float HalfHeight(float z) { return orthographic ? orthographicSize : MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) * z; }

		// Pixels from the bottom left; z is the depth in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(l.z);
			return new Vector3((l.x / (h * aspect) + 1) * pixelWidth / 2, (l.y / h + 1) * pixelHeight / 2, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 l = new Vector3((position.x * 2 / pixelWidth - 1) * h * aspect, (position.y * 2 / pixelHeight - 1) * h, position.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) { return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z)); }
		// From the near plane, away from the camera.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(o, orthographic ? transform.forward : o - transform.position);
		}
		public Ray ViewportPointToRay(Vector3 position) { return ScreenPointToRay(new Vector3(position.x * pixelWidth, position.y * pixelHeight, 0)); }
		public void Render() {}

		// Whether a box may show: not all its corners lie beyond one side of the view (near, far, left, right,
		// bottom, top), as the engine culls.
		internal bool Sees(Bounds box)
		{
			Quaternion q = Quaternion.Inverse(transform.rotation);
			Vector3[] l = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				Vector3 e = new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1);
				l[i] = q * (box.center + Vector3.Scale(box.extents, e) - transform.position);
			}
			return !l.All(p => p.z < nearClipPlane) && !l.All(p => p.z > far)
				&& !l.All(p => p.x > HalfHeight(p.z) * aspect) && !l.All(p => p.x < -HalfHeight(p.z) * aspect)
				&& !l.All(p => p.y > HalfHeight(p.z)) && !l.All(p => p.y < -HalfHeight(p.z));
		}
	}
}
