using Microsoft.Xna.Framework;

namespace libCgfx
{
	public class Skeleton
	{
		/// <summary>Every bone, in the order of the bones DICT.</summary>
		public Bone[] Bones { get; internal set; }
	}

	public class Bone
	{
		public int JointId { get; internal set; }

		/// <summary>The parent bone; null for a root.</summary>
		public Bone Parent { get; internal set; }

		public Vector3 Scale { get; internal set; }

		/// <summary>Euler angles in radians, applied about X, then Y, then Z.</summary>
		public Vector3 Rotation { get; internal set; }

		/// <summary>Translation relative to the parent.</summary>
		public Vector3 Translation { get; internal set; }

		/// <summary>
		/// The bone's transform in the model (row vectors): scale, rotation about X, Y and Z, translation,
		/// then the parent's transform.
		/// </summary>
		public Matrix GetMatrix() =>
			Matrix.CreateScale(Scale) * Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) *
			Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Translation) *
			(Parent == null ? Matrix.Identity : Parent.GetMatrix());
	}

	public static class Util
	{
		/// <summary>The point transformed by the matrix.</summary>
		public static Vector3 Multiply(Vector3 vector, Matrix matrix) => Vector3.Transform(vector, matrix);
	}
}
