/*
 * Defines collision shapes. Each one creates a native Newton collision in the given world and
 * passes the returned handle to NGDCollisionBase, keeping its dimensions for reading later. Box,
 * cylinder and cone each have two constructors: one passes null for the native offset matrix, and
 * the other passes the given offset by reference and also hands it to the base. The null collision
 * takes no dimensions.
 */
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
	public class NGDBox : NGDCollisionBase
	{
		public NGDBox( NGDWorld world, float dx, float dy, float dz )
			:base( world, NewtonAPI.NewtonCreateBox( world.Handle, dx, dy, dz, null ) )
		{
			// These fields only feed the getters below; the native shape is already built, so they
			// do not change its size.
			mDx = dx;
			mDy = dy;
			mDz = dz;
		}

		public NGDBox( NGDWorld world, float dx, float dy, float dz, Matrix offsetMatrix )
			:base( world, NewtonAPI.NewtonCreateBox2( world.Handle, dx, dy, dz, ref offsetMatrix ), offsetMatrix )
		{
			mDx = dx;
			mDy = dy;
			mDz = dz;
		}

		public float Dx
		{
			get{ return mDx; }
		}

		public float Dy
		{
			get{ return mDy; }
		}

		public float Dz
		{
			get{ return mDz; }
		}
		float mDx;
		float mDy;
		float mDz;
	}

	public class NGDCylinder : NGDCollisionBase
	{		
		public NGDCylinder( NGDWorld world, float radius, float length )
			:base( world, NewtonAPI.NewtonCreateCylinder( world.Handle, radius, length, null ) )
		{
			mRadius = radius;
			mLength = length;
		}

		public NGDCylinder( NGDWorld world, float radius, float length, Matrix offsetMatrix )
			:base( world, NewtonAPI.NewtonCreateCylinder2( world.Handle, radius, length, ref offsetMatrix ), offsetMatrix )
		{
			mRadius = radius;
			mLength = length;
		}
		
		public float Radius
		{
			get{ return mRadius; }
		}

		public float Length
		{
			get{ return mLength; }
		}
		float mRadius;
		float mLength;
	}

	public class NGDCone : NGDCollisionBase
	{		
		public NGDCone( NGDWorld world, float radius, float length )
			:base( world, NewtonAPI.NewtonCreateCone( world.Handle, radius, length, null ) )
		{
			mRadius = radius;
			mLength = length;
		}

		public NGDCone( NGDWorld world, float radius, float length, Matrix offsetMatrix )
			:base( world, NewtonAPI.NewtonCreateCone2( world.Handle, radius, length, ref offsetMatrix ), offsetMatrix )
		{
			mRadius = radius;
			mLength = length;
		}
		
		public float Radius
		{
			get{ return mRadius; }
		}

		public float Length
		{
			get{ return mLength; }
		}
		float mRadius;
		float mLength;
	}

	public class NGDNullCollision : NGDCollisionBase
	{		
		/// <summary>
		/// No dimensions are stored, since the native null shape is created from the world handle
		/// alone.
		/// </summary>
		public NGDNullCollision( NGDWorld world )
			:base( world, NewtonAPI.NewtonCreateNull( world.Handle ) )
		{
		}		
	}
}
