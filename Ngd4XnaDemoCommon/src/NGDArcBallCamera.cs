/*
 * Keeps a camera orbiting a target point and supplies the projection and view matrices that
 * drawing code reads. Each frame, Update reads the mouse: a right-button drag turns the eye offset
 * about the target, and the wheel scales that offset. The view matrix is rebuilt on every read
 * from the target, offset and up vector. SetPerspective reads the viewport, so it needs a graphics
 * device and is called from Initialize rather than the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Ngd4Xna.Input;

namespace Ngd4Xna.Demo.Common
{
    public enum ArcBallCameraMode
    {
        Free,
        RollConstrained
    }


    /// <summary>
    /// Read-only camera matrices; drawing calls pass projection before view.
    /// </summary>
    public interface NGDIPickerCamera
    {
        Matrix ProjectionMatrix { get; }
        Matrix ViewMatrix { get; }
    }
}

namespace Ngd4Xna.Demo.Common
{
    /// <summary>
    /// A camera orbiting a target: a right-button drag turns it about the target and the wheel
    /// moves it in and out. RollConstrained keeps its up axis; Free turns up with it, as an arc
    /// ball does.
    /// </summary>
    public class NGDArcBallCamera : GameComponent, NGDIPickerCamera
    {
        const float RadiansPerPixel = 0.01f;
        const float ZoomPerNotch = 0.1f;

        ArcBallCameraMode mMode;
        NGDMouseTracker mMouse = new NGDMouseTracker();
        Vector3 mTarget;
        /// <summary>
        /// Eye position minus target; its length is the orbit distance.
        /// </summary>
        Vector3 mOffset = Vector3.Backward;
        Vector3 mUp = Vector3.Up;
        Matrix mProjection = Matrix.Identity;

        public NGDArcBallCamera(Game game, ArcBallCameraMode mode)
            : base(game)
        {
            mMode = mode;
        }

        public void SetPerspective(float fieldOfView, float nearPlane, float farPlane)
        {
            // The aspect ratio is taken once, here; a later viewport change takes effect only
            // after this is called again.
            mProjection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, Game.GraphicsDevice.Viewport.AspectRatio, nearPlane, farPlane);
        }

        public void LookAt(Vector3 eye, Vector3 target, Vector3 up)
        {
            mTarget = target;
            mOffset = eye - target;
            mUp = Vector3.Normalize(up);
        }

        public Matrix ProjectionMatrix
        {
            get { return mProjection; }
        }

        public Matrix ViewMatrix
        {
            get { return Matrix.CreateLookAt(mTarget + mOffset, mTarget, mUp); }
        }

        public override void Update(GameTime gameTime)
        {
            Update(Mouse.GetState());
            base.Update(gameTime);
        }

        public void Update(MouseState state)
        {
            mMouse.Update(state);
            if (mMouse.RightDragged)
                Orbit(-mMouse.Movement.X * RadiansPerPixel, -mMouse.Movement.Y * RadiansPerPixel);
            if (mMouse.WheelMovement != 0)
                mOffset *= MathHelper.Max(0.1f, 1.0f - ZoomPerNotch * mMouse.WheelMovement / 120.0f);
        }

        void Orbit(float yaw, float pitch)
        {
            Vector3 right = Vector3.Normalize(Vector3.Cross(-mOffset, mUp));
            Matrix turn = Matrix.CreateFromAxisAngle(mUp, yaw) * Matrix.CreateFromAxisAngle(right, pitch);
            Vector3 offset = Vector3.TransformNormal(mOffset, turn);
            if (mMode == ArcBallCameraMode.Free)
                mUp = Vector3.Normalize(Vector3.TransformNormal(mUp, turn));
            else if (System.Math.Abs(Vector3.Dot(Vector3.Normalize(offset), mUp)) > 0.99f)
                offset = Vector3.TransformNormal(mOffset, Matrix.CreateFromAxisAngle(mUp, yaw));
            mOffset = offset;
        }
    }
}
