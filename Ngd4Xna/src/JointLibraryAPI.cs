/*
 * Declares static extern entry points into JointLibrary.dll for three native helpers: a
 * six-degree-of-freedom joint, a player controller and a multi-body vehicle. Each group follows
 * one pattern: a Create call returns an IntPtr handle, and each later call in that group takes it
 * as its first argument. Bodies are passed as IntPtr handles as well. Vectors and matrices cross
 * as XNA structs, by pointer where declared ref and by value otherwise, so their memory layout
 * must match what the native functions read.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
    /// <summary>
    /// P/Invoke bindings for the native joint library; handles returned here are raw native
    /// pointers and must be passed back unchanged.
    /// </summary>
    class JointLibraryAPI
    {
        /*
         * CustomJoint6DOF
         */
        [DllImport("JointLibrary.dll")]
        internal static extern IntPtr CreateCustomJoint6DOF(ref Matrix pinsAndPivotChildFrame, ref Matrix pinsAndPivotParentFrame, IntPtr child, IntPtr parent);

        /// <summary>
        /// Minimum and maximum limits are set together in one call, each as a ref Vector3 passed as
        /// a pointer to the caller's variable.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomJoint6DOF_SetLinearLimits(IntPtr customJoint6DOF, ref Vector3 minLinearLimits, ref Vector3 maxLinearLimits);

        /// <summary>
        /// Same shape as the linear setter, with one Vector3 for the minimum angles and one for the
        /// maximum.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomJoint6DOF_SetAngularLimits(IntPtr customJoint6DOF, ref Vector3 minAngularLimits, ref Vector3 maxAngularLimits);

        /// <summary>
        /// The getters are declared with ref so the native side can write into the caller's
        /// vectors; the caller supplies the variables that receive both limits.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomJoint6DOF_GetLinearLimits(IntPtr customJoint6DOF, ref Vector3 minLinearLimits, ref Vector3 maxLinearLimits);

        [DllImport("JointLibrary.dll")]
        internal static extern void CustomJoint6DOF_GetAngularLimits(IntPtr customJoint6DOF, ref Vector3 minAngularLimits, ref Vector3 maxAngularLimits);

        /// <summary>
        /// The meaning of order is defined by the native library.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomJoint6DOF_SetReverseUniversal(IntPtr customJoint6DOF, int order);

        /*
         * JointCustomPlayerController
         */
        [DllImport("JointLibrary.dll")]
        internal static extern IntPtr CreateCustomPlayerController(Vector3 pins, IntPtr player, float maxStairStepFactor);

        /// <summary>
        /// The delegate passed in must be kept referenced by the caller; the native side holds only
        /// its pointer.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomPlayerControllerSetPushActorCallback(IntPtr playerController, PlayerCanPushThisBodyCallback callback);

        /// <summary>
        /// Forward speed, side speed and heading are separate floats in that order, so swapping
        /// them still compiles but changes their meaning.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomPlayerControllerSetVelocity(IntPtr playerController, float forwardSpeed, float sideSpeed, float heading);

        /// <summary>
        /// The slope angle is in radians.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomPlayerControllerSetMaxSlope(IntPtr playerController, float maxSlopeAngleInRadian);

        /// <summary>
        /// Unlike the vector getters, this returns its value directly as a float.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern float CustomPlayerControllerGetMaxSlope(IntPtr playerController);

        /// <summary>
        /// Returns a native shape handle as a bare IntPtr; no managed wrapper is created here.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern IntPtr CustomPlayerControllerGetVerticalSensorShape(IntPtr playerController);
        [DllImport("JointLibrary.dll")]
        internal static extern IntPtr CustomPlayerControllerGetHorizontalSensorShape(IntPtr playerController);
        [DllImport("JointLibrary.dll")]
        internal static extern IntPtr CustomPlayerControllerGetDynamicsSensorShape(IntPtr playerController);

        /*
         * CustomMultiBodyVehicle
         */
        [DllImport("JointLibrary.dll")]
        internal static extern IntPtr CreateCustomMultiBodyVehicle(ref Vector3 frontDir,ref Vector3 upDir, IntPtr carBody);

        /// <summary>
        /// Returns the index of the new tire, which the steering, torque, brake and drag calls
        /// take.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern int CustomMultiBodyVehicleAddTire(IntPtr car, IntPtr userData,ref Vector3 localPosition, float mass, float radius, float width, float suspensionLength, float springConst, float springDamper);
        /// <summary>
        /// Takes two tire indices from CustomMultiBodyVehicleAddTire, so both tires must be added
        /// before the differential.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern int CustomMultiBodyVehicleAddSlipDifferencial(IntPtr car, int leftTireIndex, int rightTireIndex, float maxFriction);
        [DllImport("JointLibrary.dll")]
        internal static extern int CustomMultiBodyVehicleGetTiresCount(IntPtr car);
        /// <summary>
        /// Maps a tire index back to that tire's body, returned as a raw handle.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern IntPtr CustomMultiBodyVehicleGetTireBody(IntPtr car, int tireIndex);
        [DllImport("JointLibrary.dll")]
        internal static extern float CustomMultiBodyVehicleGetSpeed(IntPtr car);
        [DllImport("JointLibrary.dll")]
        internal static extern float CustomMultiBodyVehicleGetTireSteerAngle(IntPtr car, int index);

        /// <summary>
        /// The torque, steering and brake calls share one form: the car handle, a tire index and a
        /// single float.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomMultiBodyVehicleApplyTorque(IntPtr car, int tireIndex, float torque);
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomMultiBodyVehicleApplySteering(IntPtr car, int tireIndex, float angle);
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomMultiBodyVehicleApplyBrake(IntPtr car, int tireIndex, float brakeTorque);

        /// <summary>
        /// Rolling drag is given per tire as an angular damping coefficient rather than a torque.
        /// </summary>
        [DllImport("JointLibrary.dll")]
        internal static extern void CustomMultiBodyVehicleApplyTireRollingDrag(IntPtr car, int index, float angularDampingCoef);

        /// <summary>
        /// The int return serves as a bool toward native code.
        /// </summary>
        public delegate int PlayerCanPushThisBodyCallback(IntPtr me, IntPtr hitBody);
    }
}
