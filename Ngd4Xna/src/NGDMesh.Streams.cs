/*
 * Reads the mesh's vertex positions, normals and texture coordinates from the engine into three
 * new arrays of equal length, one element per vertex.
 */
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
	public partial class NGDMesh
	{
		/// <summary>
		/// Positions, normals and texture coordinates of the mesh's vertices, GetVertexCount each.
		/// </summary>
		public unsafe void GetVertexStreams(out Vector3[] vertices, out Vector3[] normals, out Vector2[] uvs)
		{
			int vertexCount = this.GetVertexCount();
			vertices = new Vector3[vertexCount];
			normals = new Vector3[vertexCount];
			uvs = new Vector2[vertexCount];
			// An empty mesh returns empty arrays, since taking &array[0] of a zero-length array
			// would throw.
			if (vertexCount == 0)
				return;

			// The arrays are pinned while the engine writes through the pointers. Each stride is
			// one element's size, so the data lands packed.
			fixed (Vector3* v = &vertices[0], n = &normals[0])
			fixed (Vector2* t = &uvs[0])
			{
				NewtonAPI.NewtonMeshGetVertexStreams(this.Handle, NGDMesh.kSizeOfVector3, v, NGDMesh.kSizeOfVector3, n, NGDMesh.kSizeOfVector2, t);
			}
		}
	}
}
