/*
 * Wraps a native Newton mesh handle so meshes can be built face by face or from a collision shape,
 * given texture mappings and normals, and read back as XNA vertices and per-material index lists.
 * Reading is done by walking material handles from FirstMaterial through NextMaterial and passing
 * each to the index methods. The native mesh is destroyed when the handle is released.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna
{
	public partial class NGDMesh : NGDDisposableObject
	{
		private NGDMesh(IntPtr handle)
			: base(handle)
		{
		}

		public NGDMesh()
			: base(NewtonAPI.NewtonMeshCreate())
		{
		}

		public NGDMesh(NGDCollisionBase collision)
			: base(NewtonAPI.NewtonMeshCreateFromCollision(collision.Handle))
		{
		}

		/// <summary>
		/// The finalizer passes false so the base class can tell release from garbage collection
		/// apart from an explicit Dispose.
		/// </summary>
		~NGDMesh()
		{
			this.Dispose(false);
		}

		public void CalculateVertexNormals(float angleInRadians)
		{
			NewtonAPI.NewtonMeshCalculateVertexNormals(this.Handle, angleInRadians);
		}

		public void ApplySphericalMapping(int material)
		{
			NewtonAPI.NewtonMeshApplySphericalMapping(this.Handle, material);
		}

		public void ApplyBoxMapping(int front, int side, int top)
		{
			NewtonAPI.NewtonMeshApplyBoxMapping(this.Handle, front, side, top);
		}
		public void ApplyCylindricalMapping(int cylinderMaterial, int capMaterial)
		{
			NewtonAPI.NewtonMeshApplyCylindricalMapping(this.Handle, cylinderMaterial, capMaterial);
		}

		public void BeginFace()
		{
			NewtonAPI.NewtonMeshBeginFace(this.Handle);
		}

		public void AddFace(int vertexCount, ref Vector3[] vertex, int materialIndex)
		{
			// The stride tells the native side how far apart consecutive points lie in the array.
			NewtonAPI.NewtonMeshAddFace(this.Handle, vertexCount, vertex, NGDMesh.kSizeOfVector3, materialIndex);
		}

		public void EndFace()
		{
			NewtonAPI.NewtonMeshEndFace(this.Handle);
		}

		public int GetVertexCount()
		{
			return NewtonAPI.NewtonMeshGetVertexCount(this.Handle);
		}

		public void GetVertex(out VertexPositionNormalTexture[] vertices)
		{
			// The count sizes the output array, and the loop reads that many entries from each
			// stream.
			int vertexCount = this.GetVertexCount();
			Vector3[] points, normals;
			Vector2[] uvs;
			this.GetVertexStreams(
				out points, out normals, out uvs);

			// For a count of 4, entries 0 to 3 each combine the point, normal and texture
			// coordinate at the same position.
			vertices = new VertexPositionNormalTexture[vertexCount];
			for(int index = 0; index < vertexCount; index++)
			{
				vertices[index].Position = points[index];
				vertices[index].Normal = normals[index];
				vertices[index].TextureCoordinate = uvs[index];
			}
		}

		public int FirstMaterial()
		{
			return NewtonAPI.NewtonMeshFirstMaterial(this.Handle);
		}

		public int NextMaterial(int materialHandle)
		{
			return NewtonAPI.NewtonMeshNextMaterial(this.Handle, materialHandle);
		}

		public int GetMaterial(int materialHandle)
		{
			return NewtonAPI.NewtonMeshMaterialGetMaterial(this.Handle, materialHandle);
		}

		public int GetIndexCount(int materialHandle)
		{
			return NewtonAPI.NewtonMeshMaterialGetIndexCount(this.Handle, materialHandle);
		}

		public unsafe void GetIndexStream(int materialHandle, out int[] index)
		{
			int numIndexes = this.GetIndexCount(materialHandle);
			// This overload allocates the array itself, sized to the material's index count.
			index = new int[numIndexes];
			fixed (int* i = &index[0])
			{
				NewtonAPI.NewtonMeshMaterialGetIndexStream(this.Handle, materialHandle, i);
			}

			// Swapping the first two indices of each triple reverses the winding order of every
			// triangle, so (0,1,2) becomes (1,0,2).
			for (int index2 = 0; index2 < index.Length; index2 += 3)
			{
				int temp2 = index[index2 + 1];
				int temp1 = index[index2];
				index[index2] = temp2;
				index[index2 + 1] = temp1;
			}
		}

		public unsafe void GetIndexStream(
			int materialHandle,
			ref short[] index)
		{
			int numIndexes = this.GetIndexCount(materialHandle);
			// This overload writes into a caller-supplied array, so its length must equal the
			// index count exactly.
			if (index.Length != numIndexes) throw new ArgumentException(
				"argument length does not match index count", "index");

			fixed (short* i = &index[0])
			{
				NewtonAPI.NewtonMeshMaterialGetIndexStreamShort(this.Handle, materialHandle, i);
			}
		
			for (int indexNumber = 0; indexNumber < index.Length; indexNumber += 3)
			{
				short temp2 = index[indexNumber + 1];
				short temp1 = index[indexNumber];
				index[indexNumber] = temp2;
				index[indexNumber + 1] = temp1;
			}
		}

		protected override void ReleaseHandle(bool userInvoked)
		{
			Console.WriteLine("NGDMesh.ReleaseHandle()");
			NewtonAPI.NewtonMeshDestroy(this.Handle);
		}

		/// <summary>
		/// Three 4-byte floats make 12 bytes per Vector3.
		/// </summary>
		private const int kSizeOfVector3 = 12;
		private const int kSizeOfVector2 = 8;
	}
}
