using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
	/// <summary>
	/// Managed face of one native collision shape; the static cache maps each native handle back
	/// to this object so native callbacks can find it.
	/// </summary>
	public abstract class NGDCollisionBase : NGDDisposableObject
	{
		public delegate void PolygonEvent(object userData, int vertexCount, Vector3[] vertices, int faceId);

		static Dictionary<IntPtr, NGDCollisionBase> cache = new Dictionary<IntPtr, NGDCollisionBase>();

		NGDWorld mWorld;
		Matrix mOffsetMatrix;

		internal static NGDCollisionBase InstanceOf(IntPtr handle)
		{
			if (cache.ContainsKey(handle))
				return cache[handle];
			return null;
		}

		internal static void GetInfo(IntPtr handle, ref NewtonAPI.NewtonCollisionInfoRecord info)
		{
			NewtonAPI.NewtonCollisionGetInfo(handle, ref info);
		}

		protected NGDCollisionBase(NGDWorld world, IntPtr handle)
			: this(world, handle, Matrix.Identity)
		{
		}

		protected NGDCollisionBase(NGDWorld world, IntPtr handle, Matrix offsetMatrix)
			: base(handle)
		{
			mWorld = world;
			mOffsetMatrix = offsetMatrix;
			// A handle wrapped a second time (a tire's shape, say) points to its newest wrapper.
			cache[handle] = this;
		}

		public NGDWorld World
		{
			get { return mWorld; }
		}

		public Matrix OffsetMatrix
		{
			get { return mOffsetMatrix; }
		}

		/// <summary>
		/// Hands each face of the shape, placed at matrix, to the callback in world space.
		/// </summary>
		public void ForEachPolygonDo(Matrix matrix, PolygonEvent callback, object userData)
		{
			NewtonAPI.NewtonCollisionIterator handler = delegate(IntPtr data, int vertexCount, Vector3[] faceArray, int faceId)
			{
				callback(userData, vertexCount, faceArray, faceId);
			};
			NewtonAPI.NewtonCollisionForEachPolygonDo(Handle, ref matrix, handler, IntPtr.Zero);
			GC.KeepAlive(handler);
		}

		protected override void ReleaseHandle(bool userInvoked)
		{
			cache.Remove(Handle);
			NewtonAPI.NewtonReleaseCollision(mWorld.Handle, Handle);
		}
	}

	public enum NGDCollisionType
	{
		NGD_SHAPE_CHAMFERCYLINDER = NewtonAPI.SERIALIZE_ID_CHAMFERCYLINDER,
	}
}
