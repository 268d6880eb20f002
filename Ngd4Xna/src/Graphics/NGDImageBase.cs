/*
 * Base of images drawn at a body's place. A subclass implements Draw and calls one of the two
 * protected helpers, which first load the effect's World with OffsetMatrix * Matrix and the given
 * view and projection, then draw a triangle list once for each pass of the effect's current
 * technique. One helper draws from a vertex buffer bound to the device; the other draws from user
 * arrays of vertices and indices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Graphics
{
    /// <summary>
    /// Something drawn where a body is: the effect draws it at OffsetMatrix * Matrix, the offset
    /// placing it in the body's space and Matrix being the body's pose.
    /// </summary>
    public abstract class NGDImageBase
    {
        GraphicsDevice mDevice;
        BasicEffect mBasicEffect;
        Matrix mMatrix = Matrix.Identity;
        Matrix mOffsetMatrix = Matrix.Identity;

        protected NGDImageBase(GraphicsDevice device, BasicEffect effect)
        {
            mDevice = device;
            mBasicEffect = effect;
        }

        public GraphicsDevice Device
        {
            get { return mDevice; }
        }

        public BasicEffect BasicEffect
        {
            get { return mBasicEffect; }
        }

        public Matrix Matrix
        {
            get { return mMatrix; }
            set { mMatrix = value; }
        }

        public Matrix OffsetMatrix
        {
            get { return mOffsetMatrix; }
            set { mOffsetMatrix = value; }
        }

        public abstract void Draw(Matrix projection, Matrix view);

        private void ApplyTransforms(Matrix projection, Matrix view)
        {
            // XNA multiplies row vectors, so the offset is applied first, in the body's space,
            // then the pose; e.g. an offset translation of (0, 1, 0) on an unturned body at (5, 0,
            // 0) draws at (5, 1, 0).
            mBasicEffect.World = OffsetMatrix * Matrix;
            mBasicEffect.View = view;
            mBasicEffect.Projection = projection;
        }

        /// <summary>
        /// triangleCount is a primitive count, not a vertex count. The buffer stays bound to the
        /// device after the call.
        /// </summary>
        protected void DrawTriangleList(ref VertexBuffer vertexBuffer, int triangleCount, Matrix projection, Matrix view)
        {
            ApplyTransforms(projection, view);
            mDevice.SetVertexBuffer(vertexBuffer);
            foreach (EffectPass pass in mBasicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                mDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, triangleCount);
            }
        }

        protected void DrawIndexedTriangleList(ref VertexPositionNormalTexture[] vertices, ref int[] indexes, Matrix projection, Matrix view)
        {
            ApplyTransforms(projection, view);
            foreach (EffectPass pass in mBasicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Every three indices make one triangle, e.g. 36 indices draw 12; a count that is
                // not a multiple of three drops the leftover indices.
                mDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indexes, 0, indexes.Length / 3);
            }
        }
    }
}
