/*
 * Models a spring between attach points on two bodies, each point given in its body's local space.
 * Each call to ApplyForceAndTorque handles one body: if it is the child or the parent, the force
 * is computed from the current world-space attach points and applied at that body's point. Any
 * other body gets no force. Calling it for both bodies gives them equal and opposite forces.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Ngd4Xna.CustomJoints
{
    public class NGDSpring
    {
        NGDBody mChildBody;
        Vector3 mChildAttachPoint;

        NGDBody mParentBody;
        Vector3 mParentAttachPoint;

        float mRestLength;
        float mCoeficient;

        public NGDSpring(NGDBody childBody, Vector3 childAttachPoint, NGDBody parentBody, Vector3 parentAttachPoint, float restLength, float coefficient)
        {
            mChildBody = childBody;
            mChildAttachPoint = childAttachPoint;

            mParentBody = parentBody;
            mParentAttachPoint = parentAttachPoint;

            mRestLength = restLength;
            mCoeficient = coefficient;
        }

        public void ApplyForceAndTorque(NGDBody body)
        {
            if (body == ChildBody)
            {
                Vector3 dir = (ChildAttachPointGlobal - ParentAttachPointGlobal);
                // stretch is negative when the spring is longer than RestLength. Example: rest
                // length 2, current length 3 and coefficient 10 give a stretch of -1 and a force
                // of 10 pointing from the child's point toward the parent's, which pulls the
                // bodies together.
                float stretch = RestLength - dir.Length();
                // If the attach points coincide there is no direction to push along, so the force
                // stays zero rather than the NaN that Normalize would give.
                if (dir != Vector3.Zero) dir.Normalize();
                Vector3 force = dir * Coeficient * stretch;

                body.AddForceAtGlobalPoint(force, ChildAttachPointGlobal);
            }else if (body == ParentBody)
            {
                // The direction is reversed here so the parent receives the opposite of the
                // child's force.
                Vector3 dir = (ParentAttachPointGlobal - ChildAttachPointGlobal);


                float stretch = RestLength - dir.Length();
                if (dir != Vector3.Zero) dir.Normalize();

                Vector3 force = dir * Coeficient * stretch;
                body.AddForceAtGlobalPoint(force, ParentAttachPointGlobal);
            }

        }

        public NGDBody ChildBody { get { return mChildBody; } }
        public NGDBody ParentBody { get { return mParentBody; } }
        public Vector3 ChildAttachPointLocal { get { return mChildAttachPoint; } }
        public Vector3 ParentAttachPointLocal { get { return mParentAttachPoint; } }
        /// <summary>
        /// This is recomputed on every access from the body's current Matrix, so it follows the
        /// body as it moves.
        /// </summary>
        public Vector3 ChildAttachPointGlobal { get { return Vector3.Transform( mChildAttachPoint, ChildBody.Matrix); } }
        public Vector3 ParentAttachPointGlobal { get { return Vector3.Transform(mParentAttachPoint, ParentBody.Matrix); } }

        public float RestLength { get { return mRestLength; } }
        public float Coeficient { get { return mCoeficient; } }


    }
}
