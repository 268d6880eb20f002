using System;
using Microsoft.Xna.Framework;

namespace Ngd4Xna.CustomJoints
{
    //dry rolling friction custom joint
    public class NGDDryRollingFriction : NGDCustomJointBase
    {
        // local variables
        float mFrictionCoef;
        float mFrictionTorque;


        //dry rolling friction joint
        public NGDDryRollingFriction(NGDWorld world, float radius, float coefficient, NGDBody childBody)
            : base(world, 1, childBody, null)
        {
            // Only inertia.X is used below, so the torque limit assumes the body's inertia about
            // its local X axis.
            float mass;
            Vector3 inertia;

            // get the mass and inertia of the body
            childBody.GetMassMatrix(out mass, out inertia);

            mFrictionCoef = coefficient;

            // calculate the torque, given the radius of rotation and inertia
            mFrictionTorque = inertia.X * radius;
        }


        //overrides for Joint Library support
        public override void GetInfo(ref NGDJointRecord info)
        {
        }

        /// <summary>
        /// Called each simulation step; it either adds one angular constraint row or damps the spin
        /// directly, never both.
        /// </summary>
        protected override void SubmitConstraint(float timestep, int threadIndex)
        {
            //apply rolling friction to spinning cylinders: decreases spin at a constant rate
            float mag = (float)Math.Sqrt(Vector3.Dot(ChildBody.Omega, ChildBody.Omega));

            // to prevent the body from undulating when it comes to a stop, when the 
            // magnitude is small, damp the spin directly instead of adding a constraint row.
            if (mag > 0.1)
            {
                // Safe to divide here because mag is above 0.1 in this branch.
                Vector3 pin = Vector3.Multiply(ChildBody.Omega, 1.0f / mag); // normalize the angular velocity vector

                this.AddAngularRow(0.0f, pin); //constrain the rotation axis
                // The requested deceleration would stop the spin in one step, e.g. mag 2 at a
                // timestep of 1/60 asks for -120; the friction bounds below cap the torque, so the
                // spin falls at a steady rate instead.
                SetRowAcceleration(-(mag / timestep)); // basically set the angular velocity to 0, yield control to friction
                // the 'acceleration' is the amount of velocity the body will change due to this constraint
                // as negative acceleration means slow down, the -mag is conversion from magnitude into acceleration
                // as speed / time = acceleration

                // friction coefficient applied here:
                float f = mFrictionTorque * mFrictionCoef;
                // The symmetric bounds let the row push against the spin in either direction, but
                // by no more than f.
                SetRowMinimumFriction(-f);
                SetRowMaximumFriction(f);
            }
            else
            {
                // Each step keeps 20% of the spin, so 0.1 becomes 0.02, then 0.004, approaching
                // zero without ever reversing direction.
                ChildBody.Omega = Vector3.Multiply(ChildBody.Omega, 0.2f);
            }
        }
    }
}
