/*
 * Builds and draws a triangle mesh for a cylinder with rounded rims, centred on the origin with
 * its axis along x. InitVertices samples a full torus whose tube radius is half the width. It then
 * indexes only the outer half of the tube, plus two flat fans that close each end at a centre
 * vertex. Draw passes the stored vertex and index arrays to the base class's indexed triangle
 * drawing. Both constructors set the size and slice counts and then call InitVertices; the second
 * also copies the offset matrix from a physics shape.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
namespace Ngd4Xna.Graphics
{
    public class NGDChamferCylinderImage : NGDImageBase
    {
        private float mRadius;
        private float mWidth;
        int uIntervals;
        int vIntervals;

        VertexPositionNormalTexture[] vertices;
        int[] indices;
        VertexPositionColor[] normals;

        public NGDChamferCylinderImage(GraphicsDevice device, float radius, float width, int radialSlices, int concentricSlices, BasicEffect effect)
            : base(device, effect)
        {
            // A multiple of 4 lets the quarter-turn index bounds below land exactly on vertices
            // where the tube reaches x equal to plus or minus half the width.
            if (concentricSlices % 4 != 0)
                throw new ArgumentException("Parameter \"concentricSlices\" must be a multiple of 4");

            mRadius = radius;
            mWidth = width;
            this.uIntervals = radialSlices;
            this.vIntervals = concentricSlices;

            InitVertices();

        }

        public NGDChamferCylinderImage(GraphicsDevice device, NGDChamferCylinder cylinder, int radialSlices, int concentricSlices, BasicEffect effect)
            : base(device, effect)
        {
            if (concentricSlices % 4 != 0)
                throw new ArgumentException("Parameter \"concentricSlices\" must be a multiple of 4");

            mRadius = cylinder.Radius;
            mWidth = cylinder.Length;
            OffsetMatrix = cylinder.OffsetMatrix;
            this.uIntervals = radialSlices;
            this.vIntervals = concentricSlices;

            InitVertices();
        }

        public float Radius { get { return mRadius; } }
        public float Width { get { return mWidth; } }

        #region Private Methods

        /// <summary>
        /// Maps ring slice i and tube slice j to vertex index i * vIntervals + j, matching the
        /// order in which the vertex loops add them. The modulo wraps both counters, so u + 1 or v
        /// + 1 past the last slice reuses the first and closes the mesh seams. For example, with 8
        /// concentric slices, j = 9 gives tube slice 1.
        /// </summary>
        private int CalcIndex(int i, int j)
        {
            i %= uIntervals;
            j %= vIntervals;
            return i * vIntervals + j;
        }

        protected void InitVertices()
        {
            List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
            float deltaTheta = MathHelper.TwoPi / uIntervals;
            float deltaPhi = MathHelper.TwoPi / vIntervals;

            float tubeRadius = this.Width / 2;
            float ringRadius = this.Radius - tubeRadius;
            float theta = 0f;
            for (int i = 0; i < uIntervals; i++)
            {
                // ring is the centre of the tube cross-section at this angle. It lies in the y-z
                // plane at a distance of Radius minus half the width from the axis, and each
                // normal points from it to its vertex.
                Vector3 ring = new Vector3(0, ringRadius * (float)Math.Sin(theta), ringRadius * (float)Math.Cos(theta));

                float phi = 0f;
                for (int j = 0; j < vIntervals; j++)
                {

                    float x = tubeRadius * (float)Math.Sin(phi);
                    float y = (ringRadius + tubeRadius * (float)Math.Cos(phi)) * (float)Math.Sin(theta);
                    float z = (ringRadius + tubeRadius * (float)Math.Cos(phi)) * (float)Math.Cos(theta);

                    Vector3 vert = new Vector3(x, y, z);
                    Vector3 normal = (vert - ring);
                    normal.Normalize();

                    vertices.Add(new VertexPositionNormalTexture(vert, normal, Vector2.Zero));

                    phi += deltaPhi;
                }

                theta += deltaTheta;
            }

            // These are the centre vertices of the two flat ends, at index Length-2 (+x) and
            // Length-1 (-x), and the end fans below use them.
            vertices.Add(new VertexPositionNormalTexture(new Vector3(this.Width / 2, 0, 0), Vector3.Right, Vector2.Zero));
            vertices.Add(new VertexPositionNormalTexture(new Vector3(-this.Width / 2, 0, 0), Vector3.Left, Vector2.Zero));

            this.vertices = vertices.ToArray();

            List<int> indices = new List<int>();

            for (int u = 0; u < uIntervals; u++)
            {
                // v covers the half of the tube where cos(phi) is at least 0, from phi of 270 to
                // 450 degrees, which is the outer rounded rim. With 8 concentric slices, v runs
                // from 6 to 9, giving 4 bands of two triangles for each ring slice.
                for (int v = vIntervals - vIntervals / 4; v < vIntervals + vIntervals / 4; v++)
                {
                    indices.Add(CalcIndex(u + 1, v + 1));
                    indices.Add(CalcIndex(u, v));
                    indices.Add(CalcIndex(u + 1, v));

                    indices.Add(CalcIndex(u, v + 1));
                    indices.Add(CalcIndex(u, v));
                    indices.Add(CalcIndex(u + 1, v + 1));
                }
            }

            for (int u = 0; u < uIntervals; u++)
            {
                // Each end is a fan from its centre vertex to the tube ring at a quarter-turn.
                // Index Length-1 joins the ring where x is minus half the width. Index Length-2
                // joins the ring where x is plus half the width, reached by wrapping to slice
                // vIntervals/4. The two fans list their ring vertices in opposite order.
                indices.Add(this.vertices.Length - 1);
                indices.Add(CalcIndex(u + 1, vIntervals - vIntervals / 4));
                indices.Add(CalcIndex(u, vIntervals - vIntervals / 4));

                indices.Add(this.vertices.Length - 2);
                indices.Add(CalcIndex(u, vIntervals + vIntervals / 4));
                indices.Add(CalcIndex(u + 1, vIntervals + vIntervals / 4));

            }

            this.indices = indices.ToArray();

            // Pairs each vertex position with that position plus its normal, giving unit-length
            // line segments that show the normals.
            normals = new VertexPositionColor[2 * this.vertices.Length];
            for (int i = 0; i < this.vertices.Length; i++)
            {
                normals[2 * i] = new VertexPositionColor(this.vertices[i].Position, Color.White);
                normals[2 * i + 1] = new VertexPositionColor(Vector3.Transform(this.vertices[i].Normal, Matrix.CreateTranslation(this.vertices[i].Position)), Color.White);
            }
        }

        #endregion

        public override void Draw(Matrix projection, Matrix view)
        {
            DrawIndexedTriangleList(ref vertices, ref indices, projection, view);
        }
    }
}
