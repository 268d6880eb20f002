using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Tests
{
    /// <summary>
    /// A graphics device on the UI thread and a 64 x 64 render target read back after drawing:
    /// an orthographic camera 4 units wide, so one unit is 16 pixels and the origin is at (32, 32).
    /// </summary>
    public static class Screen
    {
        public const int Size = 64;
        static Game game;
        static RenderTarget2D target;

        public static GraphicsDevice Device
        {
            get
            {
                if (game == null)
                {
                    game = new Game();
                    GraphicsDeviceManager manager = new GraphicsDeviceManager(game);
                    ((IGraphicsDeviceManager)manager).CreateDevice();
                    target = new RenderTarget2D(game.GraphicsDevice, Size, Size, false, SurfaceFormat.Color, DepthFormat.Depth24);
                }
                return game.GraphicsDevice;
            }
        }

        public static Matrix Projection
        {
            get { return Matrix.CreateOrthographic(4, 4, 0.1f, 100); }
        }

        public static Matrix ViewFrom(Vector3 eye, Vector3 up)
        {
            return Matrix.CreateLookAt(eye, Vector3.Zero, up);
        }

        /// <summary>
        /// A plain effect: unlit white, or the texture when one is given.
        /// </summary>
        public static BasicEffect Effect(Texture2D texture = null)
        {
            BasicEffect effect = new BasicEffect(Device);
            effect.LightingEnabled = false;
            effect.DiffuseColor = Vector3.One;
            effect.TextureEnabled = texture != null;
            effect.Texture = texture;
            return effect;
        }

        public static Color[] Draw(Action draw)
        {
            GraphicsDevice device = Device;
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            device.DepthStencilState = DepthStencilState.Default;
            device.SamplerStates[0] = SamplerState.PointClamp;
            draw();
            device.SetRenderTarget(null);
            Color[] pixels = new Color[Size * Size];
            target.GetData(pixels);
            return pixels;
        }

        public static Color At(Color[] pixels, int x, int y)
        {
            return pixels[y * Size + x];
        }
    }
}
