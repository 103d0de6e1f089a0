using Microsoft.Xna.Framework;

namespace libCgfx
{
	public class Model
	{
		public string Name { get; internal set; }
		public Mesh[] Meshes { get; internal set; }
		public Material[] Materials { get; internal set; }

		/// <summary>The skeleton of a skeletal model; null for a plain one.</summary>
		public Skeleton SkeletonSobj { get; internal set; }
	}

	public class Mesh
	{
		public string Name { get; internal set; }

		/// <summary>Index into the materials of the mesh's own model.</summary>
		public int MaterialIndex { get; internal set; }

		public Vertex[] Vertices { get; internal set; }

		/// <summary>Triangle indices into Vertices, three a triangle.</summary>
		public int[] Faces { get; internal set; }

		public bool HasNormals { get; internal set; }
		public bool HasColor0 { get; internal set; }
		public bool HasUv0 { get; internal set; }
		public bool HasUv1 { get; internal set; }
	}

	public struct Vertex
	{
		public float X, Y, Z, Nx, Ny, Nz, U0, V0, U1, V1, R, G, B, A;

		/// <summary>Sets the attribute of a usage code; positions get the shape's offset added.</summary>
		internal void Set(int usage, float[] c, Vector3 positionOffset)
		{
			switch (usage)
			{
				case 0: X = c[0] + positionOffset.X; Y = c[1] + positionOffset.Y; Z = c[2] + positionOffset.Z; break;
				case 1: Nx = c[0]; Ny = c[1]; Nz = c[2]; break;
				case 3: R = c[0]; G = c[1]; B = c[2]; A = c[3]; break;
				case 4: U0 = c[0]; V0 = c[1]; break;
				case 5: U1 = c[0]; V1 = c[1]; break;
			}
		}
	}

	public class Material
	{
		public string Name { get; internal set; }

		/// <summary>Name of the texture of texture mapper 0; empty when there is none.</summary>
		public string TextureName { get; internal set; }
	}
}
