using System;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
	public static class NGDMathHelper
	{
		/// <summary>
		/// An orthonormal frame whose Forward is dir normalised; Up and Right are completed from
		/// the world axis least aligned with dir.
		/// </summary>
		public static Matrix GramSchmidt(Vector3 dir)
		{
			Vector3 front = Vector3.Normalize(dir);
			Vector3 up = Math.Abs(front.Y) < 0.99f ? Vector3.Up : Vector3.Right;
			Vector3 right = Vector3.Normalize(Vector3.Cross(front, up));
			up = Vector3.Cross(right, front);

			Matrix matrix = Matrix.Identity;
			matrix.Forward = front;
			matrix.Up = up;
			matrix.Right = right;
			return matrix;
		}
	}
}
