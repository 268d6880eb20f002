/*
 * Draws coloured line segments in world space with the depth test off, so they show over
 * everything drawn before them; each consecutive pair of vertices is one segment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Graphics
{
    /// <summary>
    /// Draws a line list in world space with its vertex colours, over whatever is drawn already.
    /// </summary>
    public class NGDLines
    {
        GraphicsDevice mDevice;
        BasicEffect mEffect;

        public NGDLines(GraphicsDevice device)
        {
            mDevice = device;
            mEffect = new BasicEffect(device);
            mEffect.VertexColorEnabled = true;
        }

        public void Draw(ref VertexPositionColor[] lines, Matrix projection, Matrix view)
        {
            // Fewer than two vertices make no segment; an odd trailing vertex is dropped by the
            // halving below, e.g. 5 vertices draw 2 segments.
            if (lines.Length < 2)
                return;
            mEffect.Projection = projection;
            mEffect.View = view;
            mDevice.DepthStencilState = DepthStencilState.None;
            foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                mDevice.DrawUserPrimitives(PrimitiveType.LineList, lines, 0, lines.Length / 2);
            }
            // The default state is set afterwards so later draws in the frame are depth tested
            // again.
            mDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
