/*
 * Builds and draws a triangle mesh of a cylinder lying along the X axis and centred on the origin,
 * with optional flat caps at both ends. Each constructor stores the size and side count and then
 * calls InitVertices. InitVertices fills, once, the two cap fans, the side strip and the arrays of
 * normal line ends. CalcUV then replaces the side texture coordinates with a wrap around the axis.
 * Draw only submits the prebuilt arrays, and the accessors are read-only, so the shape cannot
 * change after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Graphics
{
    public class NGDCylinderImage : NGDImageBase
    {
        float mRadius  = 0f;
        float mLength  = 0f;
        /// <summary>
        /// Both constructors overwrite this default.
        /// </summary>
        int mSides = 10;
        bool mCapped = false;

        /// <summary>
        /// Each cap array holds Sides rim vertices plus a centre vertex at index Sides. Its indexes
        /// form a fan of Sides triangles.
        /// </summary>
        VertexPositionNormalTexture[] leftCapVertices  = null;
        int[] leftCapIndexes                     = null;

        /// <summary>
        /// Holds Sides+1 pairs of vertices. The even index is at the left end (-Length/2) and the
        /// odd index at the right end (+Length/2), both at the same angle.
        /// </summary>
        VertexPositionNormalTexture[] sideVertices = null;
        int[] sideIndexes                    = null;

        VertexPositionNormalTexture[] rightCapVertices = null;
        int[] rightCapIndexes                    = null;

        /// <summary>
        /// Each array stores two points per vertex: the vertex position and the position plus its
        /// unit normal. Each pair is the two ends of one line segment.
        /// </summary>
        VertexPositionColor[] leftCapNormals = null;
        VertexPositionColor[] sideNormals = null;
        VertexPositionColor[] rightCapNormals = null;        

        //=================================================================================
        // Constructor
        //=================================================================================
        public NGDCylinderImage(GraphicsDevice device, float radius, float length, int sides, bool capped, BasicEffect effect)
            : base(device, effect)
        {
            mRadius = radius;
            mLength = length;
            mSides = sides;
            mCapped = capped;

            // Must come after the fields are set, because InitVertices reads them through the
            // accessors.
            InitVertices();
        }

        //=================================================================================
        // Constructor
        //=================================================================================
        public NGDCylinderImage(GraphicsDevice device, NGDCylinder cylinder, int sides, BasicEffect effect)
            : base(device, effect)
        {
            mRadius = cylinder.Radius;
            mLength = cylinder.Length;
            // Only this constructor copies an offset from the shape. The other constructor keeps
            // the base class default.
            OffsetMatrix = cylinder.OffsetMatrix;
            mSides = sides;
            // An image built from a collision cylinder is always drawn with both ends closed.
            mCapped = true;

            InitVertices();
        }

        //=================================================================================
        // Accessors
        //=================================================================================
        public float Radius
        {
            get
            {
                return mRadius;
            }
        }

        public float Length
        {
            get
            {
                return mLength;
            }
        }

        public int Sides
        {
            get
            {
                return mSides;
            }
        }

        public bool Capped
        {
            get
            {
                return mCapped;
            }
        }

        //=================================================================================
        // Make Shape
        //=================================================================================
        protected void InitVertices()
        {
            float x = 0f;
            float y = 0f;

            // The step divides by Sides, so Sides must be at least 1; with 10 sides each step is
            // 36 degrees of angle.
            float angleStep = MathHelper.TwoPi / Sides;
            float angle = 0f;

            // The extra slot holds the centre vertex at index Sides.
            leftCapVertices  = new VertexPositionNormalTexture[Sides + 1];
            rightCapVertices = new VertexPositionNormalTexture[Sides + 1];

            for (int i = 0; i < Sides; i++)
            {
                float halfLength = Length / 2;
                // Rim points lie in the Y-Z plane. For example, radius 2 at 36 degrees gives Y of
                // about 1.62 and Z of about 1.18.
                float heightY = Radius * (float)Math.Cos(angle);
                float heightZ = Radius * (float)Math.Sin(angle);

                // Maps the rim onto a circle of radius 0.5 around (0.5, 0.5) in texture space, so
                // angle 0 gives (1, 0.5).
                x = 0.5f * (float)Math.Cos(angle) + 0.5f;
                y = 0.5f * (float)Math.Sin(angle) + 0.5f;

                leftCapVertices[i] = new VertexPositionNormalTexture(new Vector3(-halfLength, heightY, heightZ), Vector3.Left, new Vector2(x, y));
                rightCapVertices[i] = new VertexPositionNormalTexture(new Vector3(halfLength, heightY, heightZ), Vector3.Right, new Vector2(x, y));

                angle += angleStep;
            }

            // The centre vertex sits on the axis at the same end as its rim and takes the middle
            // of the texture.
            leftCapVertices[Sides] = new VertexPositionNormalTexture(new Vector3(-Length / 2, 0, 0), Vector3.Left, new Vector2(0.5f, 0.5f));
            rightCapVertices[Sides] = new VertexPositionNormalTexture(new Vector3(Length / 2, 0, 0), Vector3.Right, new Vector2(0.5f, 0.5f));

            // Indexes
            leftCapIndexes = new int[3 * Sides];
            rightCapIndexes = new int[3 * Sides];
            for (int i = 0; i < Sides; i++)
            {
                // Each triangle is the centre, rim i and rim i+1, and the modulo closes the last
                // one back to rim 0. With 10 sides, i = 9 gives (10, 9, 0).
                leftCapIndexes[3 * i + 0] = Sides;
                leftCapIndexes[3 * i + 1] = (i) % Sides;
                leftCapIndexes[3 * i + 2] = (i + 1) % Sides;

                // Writes the same three indices in reverse order, giving the right cap the
                // opposite winding. This matches its Right normal against the left cap's Left
                // normal.
                rightCapIndexes[3 * i + 2] = Sides;
                rightCapIndexes[3 * i + 1] = (i) % Sides;
                rightCapIndexes[3 * i + 0] = (i + 1) % Sides;
            }

            // Body
            angle = 0;

            List<VertexPositionNormalTexture> vertsList = new List<VertexPositionNormalTexture>();

            // One pair more than the sides: the last pair, at a full turn, closes the seam with U 1.
            for (int i = 0; i <= Sides; i++)
            {
                float halfLength = Length / 2;
                float heightY = Radius * (float)Math.Cos(angle);
                float heightZ = Radius * (float)Math.Sin(angle);

                // The normal is radial, with X always 0, and is normalised to length 1 whatever
                // the radius.
                Vector3 n = new Vector3(0, heightY, heightZ);
                n.Normalize();

                // The texture coordinates set here are placeholders that CalcUV replaces at the
                // end of InitVertices.
                vertsList.Add(new VertexPositionNormalTexture(new Vector3(-halfLength, heightY, heightZ), n, new Vector2(0, 0)));
                vertsList.Add(new VertexPositionNormalTexture(new Vector3(halfLength, heightY, heightZ), n, new Vector2(0, 1)));

                angle += angleStep;
            }

            sideVertices = vertsList.ToArray();
            // Six indexes per side, for two triangles per quad.
            sideIndexes = new int[6 * Sides];

            for (int i = 0; i < Sides; i++)
            {
                // Two triangles per quad join the pair at angle i to the pair at i+1. The final
                // quad ends on the seam pair, not back on vertices 0 and 1 whose U is 0.
                sideIndexes[6 * i + 0] = 2 * i;
                sideIndexes[6 * i + 1] = 2 * i + 1;
                sideIndexes[6 * i + 2] = 2 * i + 2;
                sideIndexes[6 * i + 3] = 2 * i + 2;
                sideIndexes[6 * i + 4] = 2 * i + 1;
                sideIndexes[6 * i + 5] = 2 * i + 3;
            }



            // Build arrays for normal lines
            leftCapNormals = new VertexPositionColor[2 * leftCapVertices.Length];
            for (int i = 0; i < leftCapVertices.Length; i++)
            {
                leftCapNormals[2 * i] = new VertexPositionColor(leftCapVertices[i].Position, Color.White);
                // Translating the normal by the vertex position adds the two, so the line ends one
                // unit out from the vertex.
                leftCapNormals[2 * i + 1] = new VertexPositionColor(Vector3.Transform(leftCapVertices[i].Normal, Matrix.CreateTranslation(leftCapVertices[i].Position)), Color.White);
            }

            sideNormals = new VertexPositionColor[2 * sideVertices.Length];
            for (int i = 0; i < sideVertices.Length; i++)
            {
                sideNormals[2 * i] = new VertexPositionColor(sideVertices[i].Position, Color.White);
                sideNormals[2 * i + 1] = new VertexPositionColor(Vector3.Transform(sideVertices[i].Normal, Matrix.CreateTranslation(sideVertices[i].Position)), Color.White);
            }

            rightCapNormals = new VertexPositionColor[2 * rightCapVertices.Length];
            for (int i = 0; i < leftCapVertices.Length; i++)
            {
                rightCapNormals[2 * i] = new VertexPositionColor(rightCapVertices[i].Position, Color.White);
                rightCapNormals[2 * i + 1] = new VertexPositionColor(Vector3.Transform(rightCapVertices[i].Normal, Matrix.CreateTranslation(rightCapVertices[i].Position)), Color.White);
            }

            // Calculate UV
            CalcUV(ref sideVertices);
            // CalcUV derives U from Atan2, which at a full turn lands near 0, or just below 1
            // after rounding. Forcing the seam pair to 1 makes, with 10 sides, the last quad run
            // from U 0.9 to 1.
            sideVertices[2 * Sides].TextureCoordinate.X = sideVertices[2 * Sides + 1].TextureCoordinate.X = 1f;
        }

        //=================================================================================
        // Make it wrap around uniformly
        //=================================================================================
        private void CalcUV(ref VertexPositionNormalTexture[] vertices)
        {
            // maxVertex starts at the lowest value and collects the maximum position, minVertex
            // the other way round.
            Vector3 maxVertex = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);
            Vector3 minVertex = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);
            
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3.Max(ref vertices[i].Position, ref maxVertex, out maxVertex);
                Vector3.Min(ref vertices[i].Position, ref minVertex, out minVertex);
            }
            
            // Lo and Upper Bounds along AXIS of Cylinder

            float loX = minVertex.X;
            // Only the X bounds are used because the axis runs along X, so rangeX equals Length.
            float upX = maxVertex.X;
            float rangeX = upX - loX;            

            for (int i = 0; i < vertices.Length; i++)
            {
                float y = vertices[i].Position.Y;
                float z = vertices[i].Position.Z;
                float x = vertices[i].Position.X;
                
                // Atan2(z, y) measures the angle from +Y towards +Z, the same way the vertices
                // were placed. Negative results are moved up by a full turn so that U falls in [0,
                // 1).
                float rotX = (float)Math.Atan2(z, y);
                float offsetX = x - upX;
                
                if (rotX < 0f)
                    rotX += MathHelper.TwoPi;

                // For side pair i this gives about i/Sides. With 10 sides, the pair at 108 degrees
                // gets U 0.3.
                float U = rotX / MathHelper.TwoPi;
                // V is 0 at the right end (x = upX) and 1 at the left end. For example, length 4
                // gives upX 2, and a left vertex has offsetX -4, so V = 1. A zero Length makes
                // rangeX 0, and V comes out NaN.
                float V = offsetX / -(rangeX);

                vertices[i].TextureCoordinate.X = U;
                vertices[i].TextureCoordinate.Y = V;
            }
        }

        //=================================================================================
        // Draws the object
        //=================================================================================
        public override void Draw(Matrix projection, Matrix view)
        {
            // Draws in the order left cap, side, right cap. With Capped false, only the side is
            // drawn and both ends stay open.
            if (Capped)
                DrawIndexedTriangleList(ref leftCapVertices, ref leftCapIndexes, projection, view);
            
            DrawIndexedTriangleList(ref sideVertices, ref sideIndexes, projection, view);

            if (Capped)
                DrawIndexedTriangleList(ref rightCapVertices, ref rightCapIndexes, projection, view);
        }
    }
}
