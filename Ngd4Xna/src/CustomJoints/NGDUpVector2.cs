/*
 * Keeps one body's frame axis aligned with a pin direction in world space while leaving spin about
 * that axis free. The constructor builds a frame from the pin at the body's position and stores it
 * as both joint frames. Each step, SubmitConstraint compares the Forward axes of the two frames
 * and submits two angular rows.
 */
using System;
using Microsoft.Xna.Framework;
namespace Ngd4Xna.CustomJoints
{
    public class NGDUpVector2 : NGDCustomJointBase
    {
        private Vector3 mPinDir;

        public NGDUpVector2(NGDWorld world, Vector3 pinDir, NGDBody childBody)
            : base(world, 2, childBody)
        {
            mPinDir = pinDir;
            Matrix m = NGDMathHelper.GramSchmidt(mPinDir);
            m.Translation = childBody.Matrix.Translation;
            CalculateLocalMatrix(m, ref LocalMatrix0, ref LocalMatrix1);
        }

        public Vector3 PinDir
        {
            get { return mPinDir; }
            // Only the world-side target LocalMatrix1 is rebuilt, and without the translation the
            // constructor set, so the new pin takes effect on the next SubmitConstraint.
            set { mPinDir = value; LocalMatrix1 = NGDMathHelper.GramSchmidt(mPinDir); }
        }

        public override void GetInfo(ref NGDJointRecord info)
        {
        }

        protected override void SubmitConstraint(float timestep, int threadIndex)
        {
            Matrix matrix0 = Matrix.Identity;
            Matrix matrix1 = Matrix.Identity;

            CalculateGlobalMatrix(LocalMatrix0, LocalMatrix1, ref matrix0, ref matrix1);

            Vector3 v = Vector3.Cross(matrix0.Forward, matrix1.Forward);
            // mag is the squared sine of the angle between the forward axes, so the 1e-6 threshold
            // corresponds to about 0.001 radians.
            float mag = Vector3.Dot(v, v);

            if (mag > 1.0e-6f)
            {
                // calculate the angle between forward vectors
                mag = (float)Math.Sqrt(mag);
                v *= (1.0f / mag);
                float angle = (float)Math.Asin(mag);
                // The first row drives the misalignment angle to zero about the rotation axis v.
                // The second holds rotation about the axis perpendicular to both v and the pin.
                AddAngularRow(angle, v);
                Vector3 angularProd = Vector3.Cross(v, matrix1.Forward);
                AddAngularRow(0.0f, angularProd);
            }
            else
            {
                // Near alignment the cross product has no reliable direction, so the rows fall
                // back to the body's Up and Right axes with zero error.
                AddAngularRow(0.0f, matrix0.Up);
                AddAngularRow(0.0f, matrix0.Right);
            }
        }
    }
}
