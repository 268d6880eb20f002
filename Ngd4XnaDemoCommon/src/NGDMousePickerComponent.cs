/*
 * Lets the mouse drag bodies. Each update unprojects the mouse into a ray from the near to the far
 * plane. A fresh left press casts that ray and picks the nearest body with mass. Until the left
 * button is released, the body's force callback pulls the picked point toward a target that keeps
 * the same fraction along each new ray. Pick hooks PullToMouse into OnForceAndTorque and turns
 * auto sleep off; Release undoes both and restores the body's own auto sleep setting.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ngd4Xna.Demo.Common;
using Ngd4Xna.Input;

namespace Ngd4Xna.Services
{
    /// <summary>
    /// Left press picks the nearest dynamic body under the mouse; while the button is held a
    /// spring pulls the picked point toward the mouse at the depth it was picked; release lets go.
    /// </summary>
    public class NGDMousePickerComponent : GameComponent
    {
        /// <summary>
        /// The force is scaled by the body's mass in PullToMouse, so these act per unit mass and
        /// light and heavy bodies are dragged alike.
        /// </summary>
        const float Stiffness = 100.0f;
        const float Damping = 10.0f;

        NGDWorld mWorld;
        NGDIPickerCamera mCamera;
        NGDMouseTracker mMouse = new NGDMouseTracker();
        NGDBody mPickedBody;
        bool mPickedAutoSleep;
        Vector3 mLocalPoint;
        Vector3 mTarget;
        /// <summary>
        /// Fraction of the way from near to far where the pick hit: 0 at the near plane, 1 at the
        /// far plane.
        /// </summary>
        float mDepth;

        public NGDMousePickerComponent(Game game, NGDWorld world, NGDIPickerCamera camera)
            : base(game)
        {
            mWorld = world;
            mCamera = camera;
        }

        public NGDBody PickedBody
        {
            get { return mPickedBody; }
        }

        public override void Update(GameTime gameTime)
        {
            Update(Mouse.GetState());
            base.Update(gameTime);
        }

        public void Update(MouseState state)
        {
            // The tracker has to see every state so that LeftPressed and LeftReleased fire only on
            // the frame the button changes.
            mMouse.Update(state);
            Viewport viewport = Game.GraphicsDevice.Viewport;
            Vector3 near = viewport.Unproject(new Vector3(state.X, state.Y, 0), mCamera.ProjectionMatrix, mCamera.ViewMatrix, Matrix.Identity);
            Vector3 far = viewport.Unproject(new Vector3(state.X, state.Y, 1), mCamera.ProjectionMatrix, mCamera.ViewMatrix, Matrix.Identity);

            if (mMouse.LeftPressed)
                Pick(near, far);
            else if (mMouse.LeftReleased)
                Release();
            // Keeping the fraction found at the pick holds the target at the picked depth as the
            // mouse moves.
            if (mPickedBody != null)
                mTarget = Vector3.Lerp(near, far, mDepth);
        }

        void Pick(Vector3 near, Vector3 far)
        {
            NGDBody nearest = null;
            float nearestParam = 1.0f;
            // The engine asks the filter only for hits nearer than the last answer.
            mWorld.RayCast(near, far, (body, collision, data) => IsDynamic(body),
                (body, normal, collisionID, param, data) => { nearest = body; return nearestParam = param; }, null);
            // A press that hits no body with mass picks nothing.
            if (nearest == null)
                return;

            mPickedBody = nearest;
            mDepth = nearestParam;
            mTarget = Vector3.Lerp(near, far, nearestParam);
            // The hit point is kept in body space, so it turns and moves with the body.
            mLocalPoint = Vector3.Transform(mTarget, Matrix.Invert(nearest.Matrix));
            // Turning auto sleep off wakes the body and keeps it awake while it is dragged.
            mPickedAutoSleep = nearest.AutoSleep;
            nearest.AutoSleep = false;
            nearest.OnForceAndTorque += PullToMouse;
        }

        void Release()
        {
            // A release with nothing picked, such as after a press that missed, does nothing.
            if (mPickedBody == null)
                return;
            mPickedBody.OnForceAndTorque -= PullToMouse;
            mPickedBody.AutoSleep = mPickedAutoSleep;
            mPickedBody = null;
        }

        static bool IsDynamic(NGDBody body)
        {
            float mass;
            Vector3 inertia;
            body.GetMassMatrix(out mass, out inertia);
            // A zero mass marks a static body, such as a floor, so the filter skips it.
            return mass > 0.0f;
        }

        void PullToMouse(NGDBody body, float timestep, int threadIndex)
        {
            float mass;
            Vector3 inertia;
            body.GetMassMatrix(out mass, out inertia);
            Vector3 point = Vector3.Transform(mLocalPoint, body.Matrix);
            // For example, with mass 2, the target 0.5 above the point and the body at rest, the
            // force is 2 × 100 × 0.5 = 100 upward. Applying it at the point rather than the centre
            // also turns the body.
            Vector3 force = (Stiffness * (mTarget - point) - Damping * body.Velocity) * mass;
            body.AddForceAtGlobalPoint(force, point);
        }
    }
}
