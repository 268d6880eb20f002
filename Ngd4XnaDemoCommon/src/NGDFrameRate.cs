using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Services
{
    /// <summary>
    /// Counts the frames drawn each second of game time and draws the figure at its position in
    /// its colour with the demo font.
    /// </summary>
    public class NGDFrameRate : DrawableGameComponent
    {
        static readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);

        Vector2 mPosition;
        Color mColor;
        SpriteBatch mSpriteBatch;
        SpriteFont mFont;
        int mFrames;
        int mFrameRate;
        TimeSpan mElapsed;

        public NGDFrameRate(Game game, Vector2 position, Color color)
            : base(game)
        {
            mPosition = position;
            mColor = color;
        }

        /// <summary>
        /// The frames drawn in the last whole second.
        /// </summary>
        public int FrameRate
        {
            get { return mFrameRate; }
        }

        protected override void LoadContent()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mFont = Game.Content.Load<SpriteFont>(@"Fonts\DemoFont");
        }

        public override void Update(GameTime gameTime)
        {
            mElapsed += gameTime.ElapsedGameTime;
            if (mElapsed >= OneSecond)
            {
                mFrameRate = mFrames;
                mFrames = 0;
                mElapsed -= OneSecond;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            mFrames++;
            mSpriteBatch.Begin();
            mSpriteBatch.DrawString(mFont, "FPS: " + mFrameRate, mPosition, mColor);
            mSpriteBatch.End();
        }
    }
}
