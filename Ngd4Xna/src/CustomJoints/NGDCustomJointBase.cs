using System;
using Microsoft.Xna.Framework;

namespace Ngd4Xna.CustomJoints
{
    /// <summary>
    /// Base of the joints written in managed code over the engine's user joint: each step the
    /// engine calls SubmitConstraint, which adds up to maxDOF rows.
    /// </summary>
    public abstract class NGDCustomJointBase : NGDJointBase
    {
        /// <summary>
        /// The joint frame in the child's and in the parent's space (the world's when there is no
        /// parent); the pin is the frame's Forward.
        /// </summary>
        public Matrix LocalMatrix0 = Matrix.Identity;
        public Matrix LocalMatrix1 = Matrix.Identity;

        /// <summary>
        /// Static, so the engine's pointer stays valid as long as any joint lives; the joint is
        /// found again from its handle.
        /// </summary>
        static readonly NewtonAPI.NewtonUserBilateralCallback mSubmitHandler = SubmitHandler;

        protected NGDCustomJointBase(NGDWorld world, int maxDOF, NGDBody childBody, NGDBody parentBody)
            : base(world, NewtonAPI.NewtonConstraintCreateUserJoint(world.Handle, maxDOF, mSubmitHandler, null,
                childBody.Handle, (parentBody == null) ? IntPtr.Zero : parentBody.Handle), childBody, parentBody)
        {
        }

        protected NGDCustomJointBase(NGDWorld world, int maxDOF, NGDBody childBody)
            : this(world, maxDOF, childBody, null)
        {
        }

        public abstract void GetInfo(ref NGDJointRecord info);

        protected abstract void SubmitConstraint(float timestep, int threadIndex);

        private static void SubmitHandler(IntPtr userJoint, float timestep, int threadIndex)
        {
            NGDCustomJointBase joint = InstanceOf(userJoint) as NGDCustomJointBase;
            if (joint != null)
                joint.SubmitConstraint(timestep, threadIndex);
        }

        protected void CalculateLocalMatrix(Vector3 pivot, Vector3 pinDir, ref Matrix localMatrix0, ref Matrix localMatrix1)
        {
            Matrix pinsAndPivot = NGDMathHelper.GramSchmidt(pinDir);
            pinsAndPivot.Translation = pivot;
            CalculateLocalMatrix(pinsAndPivot, ref localMatrix0, ref localMatrix1);
        }

        protected void CalculateLocalMatrix(Matrix pinsAndPivot, ref Matrix localMatrix0, ref Matrix localMatrix1)
        {
            localMatrix0 = pinsAndPivot * Matrix.Invert(ChildBody.Matrix);
            localMatrix1 = (ParentBody == null) ? pinsAndPivot : pinsAndPivot * Matrix.Invert(ParentBody.Matrix);
        }

        protected void CalculateGlobalMatrix(Matrix localMatrix0, Matrix localMatrix1, ref Matrix matrix0, ref Matrix matrix1)
        {
            matrix0 = localMatrix0 * ChildBody.Matrix;
            matrix1 = (ParentBody == null) ? localMatrix1 : localMatrix1 * ParentBody.Matrix;
        }

        protected void AddLinearRow(Vector3 pivot0, Vector3 pivot1, Vector3 dir)
        {
            NewtonAPI.NewtonUserJointAddLinearRow(Handle, ref pivot0, ref pivot1, ref dir);
        }

        protected virtual void AddAngularRow(float relativeAngle, Vector3 dir)
        {
            NewtonAPI.NewtonUserJointAddAngularRow(Handle, relativeAngle, ref dir);
        }

        protected void SetRowAcceleration(float acceleration)
        {
            NewtonAPI.NewtonUserJointSetRowAcceleration(Handle, acceleration);
        }

        protected void SetRowMinimumFriction(float friction)
        {
            NewtonAPI.NewtonUserJointSetRowMinimumFriction(Handle, friction);
        }

        protected void SetRowMaximumFriction(float friction)
        {
            NewtonAPI.NewtonUserJointSetRowMaximumFriction(Handle, friction);
        }
    }
}
