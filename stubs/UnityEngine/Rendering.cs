// Stand-in for the engine's rendering, particles, GUI and textures: nothing is drawn; the screen reads black.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public sealed class Material : Object
	{
		public Color color = Color.white;
		public int renderQueue = 2000;
		internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Material(Shader shader) {}
		public Material(Material source) { name = source.name + " (Instance)"; color = source.color; renderQueue = source.renderQueue; floats = new Dictionary<string, float>(source.floats); }

		// Kept as the engine keeps them; nothing is drawn, so no shader reads them.
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
	}

	public sealed class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
		// Nothing is drawn, so no shader reads it.
		public static void SetGlobalFloat(string propertyName, float value) {}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		bool ownMaterial;

		// Seen by an enabled camera whose culling mask holds its layer.
		public bool isVisible
		{
			get
			{
				return enabled && gameObject.activeInHierarchy
					&& Engine.Active<Camera>().Any(c => c.enabled && (c.cullingMask & (1 << gameObject.layer)) != 0 && c.Sees(bounds));
			}
		}
		// A unit box around the object, scaled by its world scale.
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
		// This renderer's own copy of its shared material, made on first use.
		public Material material
		{
			get
			{
				if (!ownMaterial && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); ownMaterial = true; }
				return sharedMaterial;
			}
		}
		internal override void AfterCopy() { ownMaterial = false; }
	}

	public sealed class MeshRenderer : Renderer {}

	public sealed class Mesh : Object
	{
		public Vector2[] uv = new Vector2[0];
	}

	public sealed class MeshFilter : Component
	{
		Mesh shared;
		bool ownMesh;

		// This filter's own mesh: the one assigned, or after Instantiate a copy of it made on first use.
		public Mesh mesh
		{
			get
			{
				if (!ownMesh && shared != null) { shared = new Mesh { name = shared.name + " Instance", uv = (Vector2[])shared.uv.Clone() }; ownMesh = true; }
				return shared;
			}
			set { shared = value; ownMesh = true; }
		}
		internal override void AfterCopy() { ownMesh = false; }
	}

	// Only its clock runs: time advances by deltaTime x playbackSpeed while playing.
	public sealed class ParticleSystem : Component
	{
		public float time, playbackSpeed = 1f;
		bool playing;

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		public void Clear() {}
		public void Emit(int count) {}
		internal override void EngineFrame() { if (playing) time += Time.deltaTime * playbackSpeed; }
	}

	public static class GUI
	{
		public static void DrawTexture(Rect position, Texture2D image) {}
	}

	public static class GUIUtility
	{
		public static int hotControl { get { return 0; } }
	}

	public sealed class GUITexture : Behaviour
	{
		public Rect pixelInset;
		public bool HitTest(Vector3 p)
		{
			Rect r = pixelInset;
			return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
		}
	}

	public enum RenderTextureFormat { ARGB32 }

	public sealed class RenderTexture : Object
	{
		public static RenderTexture active;
		public int width { get; private set; }
		public int height { get; private set; }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
		public bool Create() { return true; }
		internal static void Reset() { active = null; }
	}

	// Pixels are kept bottom row first, as the engine does.
	public sealed class Texture2D : Object
	{
		Color32[] pixels;
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }

		// Nothing is ever drawn, so the screen (or active render texture) is black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
				for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
					pixels[y * width + x] = new Color32(0, 0, 0, 255);
		}

		// An 8-bit RGBA PNG, top row first.
		public byte[] EncodeToPNG()
		{
			MemoryStream data = new MemoryStream();
			using (ZLibStream z = new ZLibStream(data, CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + width * 4];
				for (int y = height - 1; y >= 0; y--)
				{
					for (int x = 0; x < width; x++)
					{
						Color32 c = pixels[y * width + x];
						row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8; header[9] = 6;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", data.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] b = new byte[data.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(data.Length + 8), ~crc);
			png.Write(b, 0, b.Length);
		}
	}
}
