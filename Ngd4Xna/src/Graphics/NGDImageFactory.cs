using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Graphics
{
    /// <summary>
    /// Makes the images of a scene, each with its own coloured effect, keeps them and draws them
    /// all.
    /// </summary>
    public class NGDImageFactory
    {
        GraphicsDevice mDevice;
        List<NGDImageBase> mImages = new List<NGDImageBase>();

        public NGDImageFactory(GraphicsDevice device)
        {
            mDevice = device;
        }

        public NGDBoxImage CreateBoxImage(NGDBox box, NGDColor color)
        {
            BasicEffect effect = new BasicEffect(mDevice);
            NGDColor.ApplyColor(color, ref effect);
            NGDBoxImage image = new NGDBoxImage(mDevice, box, effect);
            mImages.Add(image);
            return image;
        }

        public void Draw(Matrix projection, Matrix view)
        {
            // Sprites drawn in the frame before may have turned the depth test off.
            mDevice.DepthStencilState = DepthStencilState.Default;
            foreach (NGDImageBase image in mImages)
                image.Draw(projection, view);
        }
    }
}
