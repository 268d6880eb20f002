/*
 * Draws a flat rectangle of the given width and depth in the XZ plane, centred on the origin, with
 * every normal pointing up. The constructor builds the vertices and indexes once from those sizes,
 * and Draw hands them to the base class's indexed triangle list helper.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Graphics
{
	public class NGDQuadImage : NGDImageBase
	{
		#region Constructors
		public NGDQuadImage( GraphicsDevice device, float width, float depth, BasicEffect effect )
			:base( device, effect )
		{
			mWidth = width;
			mDepth = depth;
			InitVertices();
		}
		#endregion

		#region Properties
		public float Width { get { return mWidth; } }
        public float Depth { get { return mDepth; } }
		#endregion

        public override void Draw(Matrix projection, Matrix view)
        {
            DrawIndexedTriangleList(ref vertices, ref indexes, projection, view);
        }

		protected void InitVertices()
		{
			// Halving centres the quad, so a width of 4 spans x from -2 to 2.
			float halfWidth = (Width / 2.0f);
            float halfDepth = (Depth / 2.0f);

			vertices = new VertexPositionNormalTexture[4];
			// The corners run around the rectangle in order, so the index list can split it along
			// the 0–2 diagonal.
			vertices[0] = new VertexPositionNormalTexture(new Vector3(-halfWidth, 0, -halfDepth), Vector3.Up, Vector2.Zero );
			vertices[1] = new VertexPositionNormalTexture(new Vector3(halfWidth, 0, -halfDepth), Vector3.Up, Vector2.Zero);
			vertices[2] = new VertexPositionNormalTexture(new Vector3(halfWidth, 0, halfDepth), Vector3.Up, Vector2.Zero);
			vertices[3] = new VertexPositionNormalTexture(new Vector3(-halfWidth, 0, halfDepth), Vector3.Up, Vector2.Zero);

			indexes = new int[6];
			// The two triangles 0-1-2 and 0-2-3 share the edge from 0 to 2 and together cover the
			// whole quad.
			indexes[0] = 0;
			indexes[1] = 1;
			indexes[2] = 2;
			indexes[3] = 0;
			indexes[4] = 2;
			indexes[5] = 3;
		}

		#region Variables
		float mWidth;
		float mDepth;

		VertexPositionNormalTexture[] vertices;
		int[] indexes;
		#endregion
	}
}
