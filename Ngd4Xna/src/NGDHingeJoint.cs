/*
 * Wraps a native Newton hinge constraint between a child body and an optional parent, turning
 * about a pin through a pivot. Construction creates the native joint and registers a callback
 * whose result comes from OnChange subscribers. Angle, Force and Omega query the native joint on
 * each access, while PivotPoint and PinDir return the values given at construction.
 */
using System;
using Microsoft.Xna.Framework;
namespace Ngd4Xna
{
    /// <summary>
    /// One degree of freedom rotational
    /// </summary>
    public class NGDHingeJoint : NGDJointBase
    {
        public delegate uint ChangeEvent(NGDHingeJoint hingeJoint);

        private Vector3 mPivotPoint;
        private Vector3 mPinDir;
        private NewtonAPI.NewtonHingeCallback mNewtonHingeCallback;

        public NGDHingeJoint(NGDWorld world, Vector3 pivotPoint, Vector3 pinDir, NGDBody childBody, NGDBody parentBody)
            : base(world,NewtonAPI.NewtonConstraintCreateHinge(world.Handle, ref pivotPoint, ref pinDir, childBody.Handle, (parentBody == null) ? IntPtr.Zero : parentBody.Handle), childBody,parentBody)
        {
            mPivotPoint = pivotPoint;
            mPinDir = pinDir;
            // Kept in a field so the delegate passed to native code is not collected while the
            // joint object lives.
            mNewtonHingeCallback = new NewtonAPI.NewtonHingeCallback(OnChangeHandler);
            NewtonAPI.NewtonHingeSetUserCallback(Handle, mNewtonHingeCallback);    
        }

        public float Angle
        {
            get
            {
                return NewtonAPI.NewtonHingeGetJointAngle(Handle);
            }
        }

        public Vector3 Force
        {
            get
            {
                Vector3 force = Vector3.Zero;
                NewtonAPI.NewtonHingeGetJointForce(Handle, ref force);
                return force;
            }
        }

        public float Omega
        {
            get
            {
                return NewtonAPI.NewtonHingeGetJointOmega(Handle);
            }
        }

        public Vector3 PinDir
        {
            get
            {
                return mPinDir;
            }
        }

        public Vector3 PivotPoint
        {
            get
            {
                return mPivotPoint;
            }
        }


        private ChangeEvent mOnChange;

        public event ChangeEvent OnChange
        {
            add { mOnChange += value; }
            remove { mOnChange -= value; }
        }

        /// <summary>
        /// The update descriptor is not passed on to subscribers. With several subscribers, the
        /// multicast call returns the last one's value; with none, the handler returns 0.
        /// </summary>
        private uint OnChangeHandler(IntPtr handle, ref NewtonAPI.NewtonHingeSliderUpdateDesc desc)
        {
            if (mOnChange != null)
                return mOnChange(this);

            return 0;
        }
    }
}
