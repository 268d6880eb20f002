/*
 * Builds and draws a solid box centred on the origin from 36 textured vertices, twelve triangles,
 * held in one vertex buffer. Both constructors store the edge lengths and fill the buffer with the
 * atlas layout, where each face samples its own cell of a single texture. SetTextureRepeat later
 * swaps that buffer for one where every face shows the whole texture, tiled a chosen number of
 * times. Draw hands the current buffer and triangle count to the base class, so the two must
 * always describe the same buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Graphics
{
    // A 'box' drawn using a triangle list
    public class NGDBoxImage : NGDImageBase
    {
        /// <summary>
        /// Full edge length along X. Vertices sit at plus and minus half of it, so a width of 2
        /// spans x from -1 to 1.
        /// </summary>
        float mWidth;
        /// <summary>
        /// Full edge length along Y, used the same way.
        /// </summary>
        float mHeight;
        /// <summary>
        /// Full edge length along Z. The front face lies at +depth/2 and the back face at -depth/2.
        /// </summary>
        float mDepth;

        /// <summary>
        /// Replaced as a whole whenever the vertices are rebuilt; its contents are never edited in
        /// place.
        /// </summary>
        VertexBuffer vertexBuffer;
        /// <summary>
        /// Always 36 / 3 = 12 after either InitVertices overload runs.
        /// </summary>
        int triangleCount;

        /// <summary>
        /// The dimensions must be stored before InitVertices runs, because it reads them to scale
        /// the unit-cube corners.
        /// </summary>
        public NGDBoxImage(GraphicsDevice device, float width, float height, float depth, BasicEffect effect)
            : base(device, effect)
        {
            mWidth = width;
            mHeight = height;
            mDepth = depth;

            // Init the vertices to draw this box
            InitVertices();
        }

        /// <summary>
        /// Copies the collision box's three edge lengths and its offset matrix, so the drawn box
        /// takes the physics shape's size and offset.
        /// </summary>
        public NGDBoxImage(GraphicsDevice device, NGDBox box, BasicEffect effect)
            : base(device, effect)
        {
            mWidth = box.Dx;
            mHeight = box.Dy;
            mDepth = box.Dz;

            OffsetMatrix = box.OffsetMatrix;

            // Init the vertices to draw this box
            InitVertices();
        }

        public override void Draw(Matrix projection, Matrix view)
        {
            // The base class draws whichever buffer is current, so after SetTextureRepeat the
            // repeating layout is drawn with no change here.
            DrawTriangleList(ref vertexBuffer, triangleCount, projection, view);
        }

        /// <summary>
        /// Read-only. A new size would only show after the vertex buffer is rebuilt, because the
        /// buffer holds positions that are already scaled.
        /// </summary>
        public float Depth
        {
            get { return mDepth; }
        }

        public float Height
        {
            get { return mHeight; }
        }

        public float Width
        {
            get { return mWidth; }
        }

        // repeat the individual faces of the box
        public void SetTextureRepeat(int repeatU, int repeatV)
        {
            // This rebuilds the whole vertex buffer from the current dimensions and replaces the
            // atlas layout with one where every face shows the full texture; the old buffer is
            // released first.
            vertexBuffer.Dispose();
            // Both arguments scale the texture corners. (1, 1) shows the texture once per face,
            // and (2, 3) reaches coordinate (2, 3), which tiles it twice across and three times
            // down when the sampler wraps.
            InitVertices(repeatU, repeatV);
        }


        // Create the 'repeating' cube: each face has exactly the same texture
        protected void InitVertices(int repeatU, int repeatV)
        {
            // The component-wise product turns the ±0.5 unit corners below into half extents; for
            // a 2 x 4 x 6 box, topRightFront becomes (1, 2, 3).
            Vector3 dimension = new Vector3(mWidth, mHeight, mDepth);
            Vector2 repeat = new Vector2(repeatU, repeatV);

            // Six faces of two triangles of three vertices make 36. No vertex is shared, so each
            // corner repeats with the normal and texture coordinate of its face. The triangles are
            // wound clockwise as seen from outside the box, which XNA's default rasterizer state
            // treats as facing the viewer.
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[36];
            Vector3 topLeftFront = new Vector3(-0.5f, 0.5f, 0.5f) * dimension;
            Vector3 bottomLeftFront = new Vector3(-0.5f, -0.5f, 0.5f) * dimension;
            Vector3 topRightFront = new Vector3(0.5f, 0.5f, 0.5f) * dimension;
            Vector3 bottomRightFront = new Vector3(0.5f, -0.5f, 0.5f) * dimension;
            Vector3 topLeftBack = new Vector3(-0.5f, 0.5f, -0.5f) * dimension;
            Vector3 topRightBack = new Vector3(0.5f, 0.5f, -0.5f) * dimension;
            Vector3 bottomLeftBack = new Vector3(-0.5f, -0.5f, -0.5f) * dimension;
            Vector3 bottomRightBack = new Vector3(0.5f, -0.5f, -0.5f) * dimension;

            // Texture corners run from (0, 0) to (repeatU, repeatV) rather than from 0 to 1.
            Vector2 textureTopLeft = new Vector2(0.0f, 0.0f) * repeat;
            Vector2 textureTopRight = new Vector2(1.0f, 0.0f) * repeat;
            Vector2 textureBottomLeft = new Vector2(0.0f, 1.0f) * repeat;
            Vector2 textureBottomRight = new Vector2(1.0f, 1.0f) * repeat;

            // Each normal points straight out of its face, so lighting treats every face as flat.
            Vector3 frontNormal = new Vector3(0.0f, 0.0f, 1.0f);
            Vector3 backNormal = new Vector3(0.0f, 0.0f, -1.0f);
            Vector3 topNormal = new Vector3(0.0f, 1.0f, 0.0f);
            Vector3 bottomNormal = new Vector3(0.0f, -1.0f, 0.0f);
            Vector3 leftNormal = new Vector3(-1.0f, 0.0f, 0.0f);
            Vector3 rightNormal = new Vector3(1.0f, 0.0f, 0.0f);

            // Front face.
            vertices[0] = new VertexPositionNormalTexture(bottomRightFront, frontNormal, textureBottomRight);
            vertices[1] = new VertexPositionNormalTexture(bottomLeftFront, frontNormal, textureBottomLeft);
            vertices[2] = new VertexPositionNormalTexture(topLeftFront, frontNormal, textureTopLeft);
            vertices[3] = new VertexPositionNormalTexture(topLeftFront, frontNormal, textureTopLeft);
            vertices[4] = new VertexPositionNormalTexture(topRightFront, frontNormal, textureTopRight);
            vertices[5] = new VertexPositionNormalTexture(bottomRightFront, frontNormal, textureBottomRight);

            // Back face.
            vertices[6] = new VertexPositionNormalTexture(bottomLeftBack, backNormal, textureBottomRight);
            // Seen from -Z, left and right swap. The back face therefore pairs bottomLeftBack with
            // the bottom-right texture corner, so the image reads unmirrored from behind.
            vertices[7] = new VertexPositionNormalTexture(bottomRightBack, backNormal, textureBottomLeft);
            vertices[8] = new VertexPositionNormalTexture(topRightBack, backNormal, textureTopLeft);
            vertices[9] = new VertexPositionNormalTexture(topRightBack, backNormal, textureTopLeft);
            vertices[10] = new VertexPositionNormalTexture(topLeftBack, backNormal, textureTopRight);
            vertices[11] = new VertexPositionNormalTexture(bottomLeftBack, backNormal, textureBottomRight);

            // Top face.
            vertices[12] = new VertexPositionNormalTexture(topLeftFront, topNormal, textureBottomLeft);
            // The top's front edge takes the bottom of the texture, so the image stands upright
            // for a viewer looking down from the front.
            vertices[13] = new VertexPositionNormalTexture(topLeftBack, topNormal, textureTopLeft);
            vertices[14] = new VertexPositionNormalTexture(topRightBack, topNormal, textureTopRight);
            vertices[15] = new VertexPositionNormalTexture(topRightBack, topNormal, textureTopRight);
            vertices[16] = new VertexPositionNormalTexture(topRightFront, topNormal, textureBottomRight);
            vertices[17] = new VertexPositionNormalTexture(topLeftFront, topNormal, textureBottomLeft);

            // Bottom face. 
            vertices[18] = new VertexPositionNormalTexture(bottomRightFront, bottomNormal, textureTopRight);
            // The bottom's front edge takes the top of the texture.
            vertices[19] = new VertexPositionNormalTexture(bottomRightBack, bottomNormal, textureBottomRight);
            vertices[20] = new VertexPositionNormalTexture(bottomLeftBack, bottomNormal, textureBottomLeft);
            vertices[21] = new VertexPositionNormalTexture(bottomLeftBack, bottomNormal, textureBottomLeft);
            vertices[22] = new VertexPositionNormalTexture(bottomLeftFront, bottomNormal, textureTopLeft);
            vertices[23] = new VertexPositionNormalTexture(bottomRightFront, bottomNormal, textureTopRight);

            // Left face.
            vertices[24] = new VertexPositionNormalTexture(bottomLeftFront, leftNormal, textureBottomRight);
            vertices[25] = new VertexPositionNormalTexture(bottomLeftBack, leftNormal, textureBottomLeft);
            vertices[26] = new VertexPositionNormalTexture(topLeftBack, leftNormal, textureTopLeft);
            vertices[27] = new VertexPositionNormalTexture(topLeftBack, leftNormal, textureTopLeft);
            vertices[28] = new VertexPositionNormalTexture(topLeftFront, leftNormal, textureTopRight);
            vertices[29] = new VertexPositionNormalTexture(bottomLeftFront, leftNormal, textureBottomRight);

            // Right face. 
            vertices[30] = new VertexPositionNormalTexture(bottomRightBack, rightNormal, textureBottomRight);
            vertices[31] = new VertexPositionNormalTexture(bottomRightFront, rightNormal, textureBottomLeft);
            vertices[32] = new VertexPositionNormalTexture(topRightFront, rightNormal, textureTopLeft);
            vertices[33] = new VertexPositionNormalTexture(topRightFront, rightNormal, textureTopLeft);
            vertices[34] = new VertexPositionNormalTexture(topRightBack, rightNormal, textureTopRight);
            vertices[35] = new VertexPositionNormalTexture(bottomRightBack, rightNormal, textureBottomRight);

            // Sized exactly to the array. This overload overwrites vertexBuffer without releasing
            // it, so a caller that rebuilds must dispose the old buffer first, as SetTextureRepeat
            // does.
            vertexBuffer = new VertexBuffer(Device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.None);
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertices);
            triangleCount = vertices.Length / 3;
        }

        /// <summary>
        /// Creates a textured image with the various faces of the box textured differently.
        /// The 6 textures are laid out in one texture, split into a 4x4 grid of cells:
        /// 
        ///   :-------------------------------------------
        ///   :          :    Top   :          :          :
        ///   :-------------------------------------------
        ///   :          :   Front  :          :          :
        ///   :-------------------------------------------
        ///   :          :  Bottom  :   Right  :   Left   :
        ///   :-------------------------------------------
        ///   :          :   Back   :          :          :
        ///   :-------------------------------------------
        ///   
        ///   The texture is then an entire composite HxW image.
        /// </summary>
        protected void InitVertices()
        {
            // Positions are built exactly as in the repeating overload; only the texture
            // coordinates differ.
            Vector3 dimension = new Vector3(mWidth, mHeight, mDepth);

            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[36];
            Vector3 topLeftFront = new Vector3(-0.5f, 0.5f, 0.5f) * dimension;
            Vector3 bottomLeftFront = new Vector3(-0.5f, -0.5f, 0.5f) * dimension;
            Vector3 topRightFront = new Vector3(0.5f, 0.5f, 0.5f) * dimension;
            Vector3 bottomRightFront = new Vector3(0.5f, -0.5f, 0.5f) * dimension;
            Vector3 topLeftBack = new Vector3(-0.5f, 0.5f, -0.5f) * dimension;
            Vector3 topRightBack = new Vector3(0.5f, 0.5f, -0.5f) * dimension;
            Vector3 bottomLeftBack = new Vector3(-0.5f, -0.5f, -0.5f) * dimension;
            Vector3 bottomRightBack = new Vector3(0.5f, -0.5f, -0.5f) * dimension;

            // Each face covers a quarter of the texture in both directions
            Vector2 textureTopLeft = new Vector2(0.0f, 0.0f);
            // These corners span one grid cell, from 0 to 0.25 each way. Adding a face's offset
            // moves that cell to the face's place in the atlas.
            Vector2 textureTopRight = new Vector2(0.25f, 0.0f);
            Vector2 textureBottomLeft = new Vector2(0.0f, 0.25f);
            Vector2 textureBottomRight = new Vector2(0.25f, 0.25f);

            Vector3 frontNormal = new Vector3(0.0f, 0.0f, 1.0f);
            Vector3 backNormal = new Vector3(0.0f, 0.0f, -1.0f);
            Vector3 topNormal = new Vector3(0.0f, 1.0f, 0.0f);
            Vector3 bottomNormal = new Vector3(0.0f, -1.0f, 0.0f);
            Vector3 leftNormal = new Vector3(-1.0f, 0.0f, 0.0f);
            Vector3 rightNormal = new Vector3(1.0f, 0.0f, 0.0f);

            // offset the front face -- it is first
            Vector2 offset = new Vector2(0.25f, 0.25f);


            // Front face.
            vertices[0] = new VertexPositionNormalTexture(bottomRightFront, frontNormal, textureBottomRight + offset);
            // The front cell starts at (0.25, 0.25), column 1 row 1. Its bottom-right vertex gets
            // (0.25, 0.25) + (0.25, 0.25) = (0.5, 0.5), the far corner of that cell.
            vertices[1] = new VertexPositionNormalTexture(bottomLeftFront, frontNormal, textureBottomLeft + offset);
            vertices[2] = new VertexPositionNormalTexture(topLeftFront, frontNormal, textureTopLeft + offset);
            vertices[3] = new VertexPositionNormalTexture(topLeftFront, frontNormal, textureTopLeft + offset);
            vertices[4] = new VertexPositionNormalTexture(topRightFront, frontNormal, textureTopRight + offset);
            vertices[5] = new VertexPositionNormalTexture(bottomRightFront, frontNormal, textureBottomRight + offset);

            // 2nd face, back
            offset = new Vector2(0.25f, 0.75f);

            // Back face.
            vertices[6] = new VertexPositionNormalTexture(bottomLeftBack, backNormal, textureBottomRight + offset);
            // Offset (0.25, 0.75) is column 1 row 3, the lowest row, so v runs from 0.75 to
            // exactly 1.0.
            vertices[7] = new VertexPositionNormalTexture(bottomRightBack, backNormal, textureBottomLeft + offset);
            vertices[8] = new VertexPositionNormalTexture(topRightBack, backNormal, textureTopLeft + offset);
            vertices[9] = new VertexPositionNormalTexture(topRightBack, backNormal, textureTopLeft + offset);
            vertices[10] = new VertexPositionNormalTexture(topLeftBack, backNormal, textureTopRight + offset);
            vertices[11] = new VertexPositionNormalTexture(bottomLeftBack, backNormal, textureBottomRight + offset);


            // 3rd face is the top
            offset = new Vector2(0.25f, 0);

            // Top face.
            vertices[12] = new VertexPositionNormalTexture(topLeftFront, topNormal, textureBottomLeft + offset);
            // Offset (0.25, 0) is column 1 row 0, directly above the front cell. Because the top's
            // front edge maps to the cell's bottom, the two pictures meet along a shared edge in
            // the atlas.
            vertices[13] = new VertexPositionNormalTexture(topLeftBack, topNormal, textureTopLeft + offset);
            vertices[14] = new VertexPositionNormalTexture(topRightBack, topNormal, textureTopRight + offset);
            vertices[15] = new VertexPositionNormalTexture(topRightBack, topNormal, textureTopRight + offset);
            vertices[16] = new VertexPositionNormalTexture(topRightFront, topNormal, textureBottomRight + offset);
            vertices[17] = new VertexPositionNormalTexture(topLeftFront, topNormal, textureBottomLeft + offset);


            // 4th face bottom
            offset = new Vector2(0.25f, 0.5f);

            // Bottom face. 
            vertices[18] = new VertexPositionNormalTexture(bottomRightFront, bottomNormal, textureTopRight + offset);
            // Column 1 row 2, directly below the front cell. The bottom's front edge maps to the
            // cell's top, so the picture continues on from the front face.
            vertices[19] = new VertexPositionNormalTexture(bottomRightBack, bottomNormal, textureBottomRight + offset);
            vertices[20] = new VertexPositionNormalTexture(bottomLeftBack, bottomNormal, textureBottomLeft + offset);
            vertices[21] = new VertexPositionNormalTexture(bottomLeftBack, bottomNormal, textureBottomLeft + offset);
            vertices[22] = new VertexPositionNormalTexture(bottomLeftFront, bottomNormal, textureTopLeft + offset);
            vertices[23] = new VertexPositionNormalTexture(bottomRightFront, bottomNormal, textureTopRight + offset);


            // 5th face left
            offset = new Vector2(0.75f, 0.5f);

            // Left face.
            vertices[24] = new VertexPositionNormalTexture(bottomLeftFront, leftNormal, textureBottomRight + offset);
            // Offset (0.75, 0.5) is column 3 row 2, the rightmost cell, so u reaches 0.75 + 0.25 =
            // 1.0.
            vertices[25] = new VertexPositionNormalTexture(bottomLeftBack, leftNormal, textureBottomLeft + offset);
            vertices[26] = new VertexPositionNormalTexture(topLeftBack, leftNormal, textureTopLeft + offset);
            vertices[27] = new VertexPositionNormalTexture(topLeftBack, leftNormal, textureTopLeft + offset);
            vertices[28] = new VertexPositionNormalTexture(topLeftFront, leftNormal, textureTopRight + offset);
            vertices[29] = new VertexPositionNormalTexture(bottomLeftFront, leftNormal, textureBottomRight + offset);


            // 6th face -- right
            offset = new Vector2(0.5f, 0.5f);

            // Right face. 
            vertices[30] = new VertexPositionNormalTexture(bottomRightBack, rightNormal, textureBottomRight + offset);
            // Offset (0.5, 0.5) is column 2 row 2. Column 0 and the cells right of column 1 in
            // rows 0, 1 and 3 are never sampled.
            vertices[31] = new VertexPositionNormalTexture(bottomRightFront, rightNormal, textureBottomLeft + offset);
            vertices[32] = new VertexPositionNormalTexture(topRightFront, rightNormal, textureTopLeft + offset);
            vertices[33] = new VertexPositionNormalTexture(topRightFront, rightNormal, textureTopLeft + offset);
            vertices[34] = new VertexPositionNormalTexture(topRightBack, rightNormal, textureTopRight + offset);
            vertices[35] = new VertexPositionNormalTexture(bottomRightBack, rightNormal, textureBottomRight + offset);

            // WriteOnly: the CPU fills this buffer once, here, and does not read it back.
            vertexBuffer = new VertexBuffer(Device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertices);
            triangleCount = vertices.Length / 3;
        }
    }
}
