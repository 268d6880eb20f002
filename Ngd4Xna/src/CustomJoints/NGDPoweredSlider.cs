using System;

using Microsoft.Xna.Framework;

namespace Ngd4Xna.CustomJoints
{
    /* Public Class: NGDPoweredSlider
     * Params:
     *  pivotPoint (Vector3) -- The pivot point of the joint in WORLD SPACE (Scene Space)
     *  pinDir (Vector3) -- The direction of the joint's pin / axis
     *  childBody (NGDBody) -- The child body (the body the joint is connected to)
     *  parentBody (NGDBody) -- The parent body (optional) -- Note -- Do NOT pass in
     *      null to this, instead, find the world's static body and pass that.
     ***/
    public class NGDPoweredSlider : NGDCustomJointBase
    {
        public float MinDistance = -10f;
        public float MaxDistance = 10f;
        public float Distance = 5f;

        private float mJointDist = 0f;
        private float mControlDist = 0f;

        //=================================================================================
        // Constructor
        //=================================================================================
        public NGDPoweredSlider(NGDWorld world, Vector3 pivotPoint, Vector3 pinDir, NGDBody childBody, NGDBody parentBody)
            : base(world, 6, childBody, parentBody)
        {
            CalculateLocalMatrix(pivotPoint, pinDir, ref LocalMatrix0, ref LocalMatrix1);
        }

        //=================================================================================
        // GetInfo -- We don't have anything atm
        //=================================================================================
        public override void GetInfo(ref NGDJointRecord info)
        {
            
        }

        //=================================================================================
        // Submit Constraint
        //=================================================================================
        protected override void SubmitConstraint(float timestep, int threadIndex)
        {
            Matrix matrix0 = Matrix.Identity;
            Matrix matrix1 = Matrix.Identity;

            CalculateGlobalMatrix(LocalMatrix0, LocalMatrix1, ref matrix0, ref matrix1);

            // ======
            // Constrain movement on the lateral axis
            // ======
            Vector3 p0 = matrix0.Translation;
            // p1 is the projection of the child pivot onto the parent's pin line, so the rows
            // below only remove offset across the pin.
            Vector3 p1 = matrix1.Translation +
                matrix1.Forward * Vector3.Dot(p0 - matrix1.Translation, matrix1.Forward);
            
            AddLinearRow(p0, p1, matrix0.Up);

            // ======
            // Constrain axist rotation
            // ======
            AddLinearRow(p0, p1, matrix0.Right);

            // Constrain the second frame
            Vector3 r0 = p0 + matrix0.Forward * 50;
            Vector3 r1 = p1 + matrix1.Forward * 50;
            AddLinearRow(r0, r1, matrix0.Up);
            AddLinearRow(r0, r1, matrix0.Right);

            Vector3 s0 = p0 + matrix0.Up * 50;
            Vector3 s1 = p1 + matrix1.Up * 50;
            AddLinearRow(s0, s1, matrix0.Right);

            // ========
            // Move the bounds into the WORLD, which means moving them along the forward (relative)
            // axis, then setting forward = parent's forward, p0 = forward * min / max
            // ========
            mJointDist = Vector3.Dot(matrix0.Translation - matrix1.Translation, matrix0.Forward);
            
            // Check Distance is within constraints
            
            if (mJointDist < MinDistance)
            {
                p0 = matrix0.Translation;
                p1 = p0 + matrix0.Forward * (MinDistance - mJointDist);
                AddLinearRow(p0, p1, matrix0.Forward);
                // Below the minimum, only the minimum friction is set to zero, so the row can push
                // toward the limit but not pull back; above the maximum, the maximum friction is
                // zeroed instead.
                SetRowMinimumFriction(0f);
            }
            else if (mJointDist > MaxDistance)
            {
                p0 = matrix0.Translation;
                p1 = p0 + matrix0.Forward * (MaxDistance - mJointDist);
                AddLinearRow(p0, p1, matrix0.Forward);
                SetRowMaximumFriction(0f);
            }
            else
            {
                // Keep in window
                Distance = Math.Min(Distance, MaxDistance);
                Distance = Math.Max(Distance, MinDistance);

                // Then set  locked control distance to said distance
                mControlDist = Distance;

                // Move the child to the target (emulate a powered motor)
                float moveDist = mControlDist - mJointDist;
                p0 = matrix0.Translation;
                p1 = p0 + matrix0.Forward * moveDist;

                AddLinearRow(p0, p1, matrix0.Forward);
            }
        }
    }
}
