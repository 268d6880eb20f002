/*
 * Wraps a native Newton ball-and-socket constraint between a child body and an optional parent.
 * The constructor creates the native joint and registers a callback, which the native side invokes
 * with a timestep and which is forwarded to OnChange subscribers. The query properties read the
 * joint's current state from the native side on every access, while PivotPoint returns the value
 * given at construction.
 */
using System;
using Microsoft.Xna.Framework;
namespace Ngd4Xna
{
    public class NGDBallJoint : NGDJointBase
    {
        public delegate void ChangeEvent(NGDBallJoint ballJoint);

        private Vector3 mPivotPoint;

        private NewtonAPI.NewtonBallCallback mNewtonBallCallback;

        public NGDBallJoint(NGDWorld world, Vector3 pivotPoint, NGDBody childBody,NGDBody parentBody)
            : base(world, NewtonAPI.NewtonConstraintCreateBall(world.Handle,ref pivotPoint, childBody.Handle, (parentBody == null) ? IntPtr.Zero : parentBody.Handle), childBody,parentBody)
        {
            mPivotPoint = pivotPoint;
            
            // The delegate is kept in a field so it stays referenced for the life of the joint
            // object, because the garbage collector cannot see the copy held by native code.
            mNewtonBallCallback = new NewtonAPI.NewtonBallCallback(OnChangeHandler);
            NewtonAPI.NewtonBallSetUserCallback(Handle, mNewtonBallCallback);           
        }

        /// <summary>
        /// Set a cone limit for the Ball joint. the parameters are in radians
        /// </summary>
        public void SetConeLimits(Vector3 pin, float maxConeAngle, float maxTwistAngle)
        {
            NewtonAPI.NewtonBallSetConeLimits(Handle, ref pin, maxConeAngle, maxTwistAngle);
        }


        /// <summary>
        /// The relative joint angle of rotation.
        /// </summary>
        public Vector3 Angle
        {
            get
            {
                Vector3 angle = Vector3.Zero;
                // Each getter fills a zeroed vector through the native call, and nothing is
                // cached.
                NewtonAPI.NewtonBallGetJointAngle(Handle, ref angle);
                return angle;
            }
        }

        /// <summary>
        /// The relative force of the joint.
        /// </summary>
        public Vector3 Force
        {
            get
            {
                Vector3 force = Vector3.Zero;
                NewtonAPI.NewtonBallGetJointForce(Handle, ref force);
                return force;
            }
        }

        /// <summary>
        /// The relative angular speed of the joint.
        /// </summary>
        public Vector3 Omega
        {
            get
            {
                Vector3 omega = Vector3.Zero;
                NewtonAPI.NewtonBallGetJointOmega(Handle, ref omega);

                return omega;
            }
        }


        public Vector3 PivotPoint
        {
            get
            {
                // This is not updated as the bodies move.
                return mPivotPoint;
            }
        }


        private ChangeEvent mOnChange;

        public event ChangeEvent OnChange
        {
            add { mOnChange+= value; }
            remove { mOnChange -= value; }
        }


        private void OnChangeHandler(IntPtr handle, float timestep)
        {
            // Subscribers are called only when at least one exists. The native handle and the
            // timestep are not passed on to them.
            if (mOnChange != null)
                mOnChange(this);
        }
    }
}
