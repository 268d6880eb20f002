using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Ngd4Xna.Input
{
    /// <summary>
    /// The mouse as it is this frame and as it was the frame before; the state is handed in each
    /// frame.
    /// </summary>
    public class NGDMouseTracker
    {
        MouseState mPrevious;
        MouseState mCurrent;

        public void Update(MouseState state)
        {
            mPrevious = mCurrent;
            mCurrent = state;
        }

        public bool LeftPressed
        {
            get { return mCurrent.LeftButton == ButtonState.Pressed && mPrevious.LeftButton == ButtonState.Released; }
        }

        public bool LeftReleased
        {
            get { return mCurrent.LeftButton == ButtonState.Released && mPrevious.LeftButton == ButtonState.Pressed; }
        }

        /// <summary>
        /// True while the right button stays down from one frame to the next.
        /// </summary>
        public bool RightDragged
        {
            get { return mCurrent.RightButton == ButtonState.Pressed && mPrevious.RightButton == ButtonState.Pressed; }
        }

        public Point Movement
        {
            get { return new Point(mCurrent.X - mPrevious.X, mCurrent.Y - mPrevious.Y); }
        }

        /// <summary>
        /// In wheel units: one notch is 120.
        /// </summary>
        public int WheelMovement
        {
            get { return mCurrent.ScrollWheelValue - mPrevious.ScrollWheelValue; }
        }
    }
}
