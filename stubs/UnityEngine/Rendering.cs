// Stand-in for the Unity engine: meshes, materials, textures, GL and the math types that the
// scripts in src/ and the player call. Nothing is drawn; meshes compute their box and normals,
// and GL keeps the line vertices it is given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public int[] triangles { get; set; }
		public Vector2[] uv { get; set; }
		public Vector2[] uv2 { get; set; }
		public Color[] colors { get; set; }
		public Vector3[] normals { get; set; }
		public Bounds bounds { get; private set; }

		public void RecalculateBounds()
		{
			var min = vertices.Aggregate(Vector3.Min);
			var max = vertices.Aggregate(Vector3.Max);
			bounds = new Bounds((min + max) / 2, max - min);
		}

		/// <summary>Each vertex gets the normalised sum of the normals of the triangles it is in.</summary>
		public void RecalculateNormals()
		{
			var sums = new Vector3[vertices.Length];
			for (var i = 0; i + 2 < triangles.Length; i += 3)
			{
				var a = vertices[triangles[i]];
				var normal = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a).normalized;
				for (var k = i; k < i + 3; k++)
					sums[triangles[k]] = sums[triangles[k]] + normal;
			}
			normals = sums.Select(n => n.normalized).ToArray();
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Never returns null: any name gives a new shader of that name, unlike Unity, which
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }
		public Texture2D mainTexture { get; set; }

		/// <summary>
		/// Always returns true and activates nothing, unlike Unity, which sets the pass up for
		/// drawing.
		/// </summary>
		public bool SetPass(int pass) => true;
	}

	public enum TextureFormat
	{
		ARGB32 = 5,
	}

	public class Texture2D : Object
	{
		/// <summary>
		/// The format and mip-chain arguments are ignored, and no pixels are ever stored.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		public int width { get; }
		public int height { get; }

		/// <summary>Refuses data shorter than width x height x 4 bytes, as the engine does for ARGB32.</summary>
		public void LoadRawTextureData(byte[] data)
		{
			if (data.Length < width * height * 4)
				throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
		}

		/// <summary>
		/// Uploads nothing, unlike Unity, which sends the pixel changes to the GPU here.
		/// </summary>
		public void Apply()
		{
		}
	}

	public static class GL
	{
		public const int LINES = 1;

		/// <summary>The vertices given since the last Begin, two for each line.</summary>
		public static readonly List<Vector3> Vertices = new List<Vector3>();

		public static void Begin(int mode) => Vertices.Clear();
		public static void Vertex(Vector3 v) => Vertices.Add(v);
		public static void End() { }
		public static void Color(Color c) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadIdentity() { }
		public static void LoadProjectionMatrix(Matrix4x4 mat) { }
		public static void MultMatrix(Matrix4x4 m) { }
	}

	/// <summary>
	/// Holds no elements, unlike Unity's 4x4 matrix, so the matrices given to GL and Camera carry
	/// no values.
	/// </summary>
	public struct Matrix4x4
	{
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0, 0, 0);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		/// <summary>Equal within 1e-5, as the engine compares vectors.</summary>
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public override bool Equals(object other) => other is Vector3 v && this == v;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
	}

	public struct Quaternion
	{
		private System.Numerics.Quaternion q;

		/// <summary>Rotates z degrees about Z, then x about X, then y about Y, as the engine does.</summary>
		public static Quaternion Euler(float x, float y, float z)
		{
			const float radians = (float)(Math.PI / 180);
			return new Quaternion { q = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * radians, x * radians, z * radians) };
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			var v = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(point.x, point.y, point.z), rotation.q);
			return new Vector3(v.X, v.Y, v.Z);
		}
	}

	public struct Bounds
	{
		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
		public Vector3 min => center - size / 2;
		public Vector3 max => center + size / 2;
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white => new Color(1, 1, 1, 1);
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
	}
}
