/*
 * Wraps one tire of a native multi-body vehicle joint by pairing the joint's handle with the
 * tire's index. Torque, brake, rolling-drag and steering calls pass both to the joint library, and
 * the steer angle and body are read back from the native side on every access, so none of these
 * are cached here.
 */
using System;

using Microsoft.Xna.Framework;

namespace Ngd4Xna.CustomJoints
{
    internal class NGDMultiBodyTireWrapper : INGDMultiBodyTire
    {
        private NGDJointBase mJoint;
        private int mIndex = 0;
        private object mUserData = null;

        private Vector3 mLocalPosition;
        private float mMass;
        private float mRadius;
        private float mWidth;
        private float mSuspensionLength;
        private float mSpringConst;
        private float mSpringDamper;

        /// <summary>
        /// Stores the tire's setup values. The index must match the tire's slot in the joint,
        /// because every later native call finds the tire by it.
        /// </summary>
        public NGDMultiBodyTireWrapper(NGDJointBase joint, int tireIndex, 
            object userData, ref Vector3 localPosition, float mass, 
            float radius, float width, float suspensionLength, float springConst, 
            float springDamper)
        {
            mJoint = joint;
            mIndex = tireIndex;
            mUserData = userData;
            mLocalPosition = localPosition;
            mMass = mass;
            mRadius = radius;
            mWidth = width;
            mSuspensionLength = suspensionLength;
            mSpringConst = springConst;
            mSpringDamper = springDamper;
        }

        public void ApplyTorque(float torque)
        {
            JointLibraryAPI.CustomMultiBodyVehicleApplyTorque(mJoint.Handle, mIndex, torque);
        }
        public void ApplyBrake(float brakeTorque)
        {
            JointLibraryAPI.CustomMultiBodyVehicleApplyBrake(mJoint.Handle, mIndex, brakeTorque);
        }
        public void ApplyRollingDrag(float angularDampingCoef)
        {
            JointLibraryAPI.CustomMultiBodyVehicleApplyTireRollingDrag(mJoint.Handle, mIndex, angularDampingCoef);
        }

        /// <summary>
        /// The getter asks the native vehicle each time, so the value is never a stored copy.
        /// </summary>
        public float SteerAngle
        {
            get
            {
                return JointLibraryAPI.CustomMultiBodyVehicleGetTireSteerAngle(mJoint.Handle, mIndex);
            }
            set
            {
                JointLibraryAPI.CustomMultiBodyVehicleApplySteering(mJoint.Handle, mIndex, value);
            }
        }

        /// <summary>
        /// Looks up the native body pointer on each read and gets its managed NGDBody through
        /// InstanceOf.
        /// </summary>
        public NGDBody Body
        {
            get
            {
                IntPtr ptr = JointLibraryAPI.CustomMultiBodyVehicleGetTireBody(mJoint.Handle, mIndex);
                return NGDBody.InstanceOf(ptr);
            }
        }

        public int Index
        {
            get
            {
                return mIndex;
            }
        }
    }
}
