/*
 * Wraps a native player controller from the joint library around one body: the constructor creates
 * the controller, and every member afterwards forwards the resulting handle to a JointLibraryAPI
 * call.
 */
using System;
using Microsoft.Xna.Framework;

namespace Ngd4Xna.CustomJoints
{
    /// <summary>
    /// Create a player controller for a player-character body, using the joint library's player controller.
    /// Use for 1st/3rd person games.
    /// </summary>
    public class NGDPlayerControllerWrapper : NGDJointBase
    {
        /// <summary>
        /// Reads and writes go straight to the native controller; no slope value is cached on the
        /// managed side.
        /// </summary>
        float MaxSlope { get { return JointLibraryAPI.CustomPlayerControllerGetMaxSlope(Handle); } set { JointLibraryAPI.CustomPlayerControllerSetMaxSlope(Handle, value); } }

        NGDCollisionBase VerticalSensorShape { get { IntPtr ptr = JointLibraryAPI.CustomPlayerControllerGetVerticalSensorShape(Handle); return null; } }

        NGDCollisionBase HorizontalSensorShape { get { IntPtr ptr = JointLibraryAPI.CustomPlayerControllerGetHorizontalSensorShape(Handle); return null; } }

        NGDCollisionBase DynamicSensorShape { get { IntPtr ptr = JointLibraryAPI.CustomPlayerControllerGetDynamicsSensorShape(Handle); return null; } }


        /// <summary>
        /// The native controller is created while the base constructor's arguments are evaluated,
        /// so the base receives a ready handle; pin and maxStairStepFactor reach the library
        /// unchanged.
        /// </summary>
        public NGDPlayerControllerWrapper(Vector3 pin, NGDBody childBody, float maxStairStepFactor)
            : base(childBody.World, JointLibraryAPI.CreateCustomPlayerController(pin, childBody.Handle, maxStairStepFactor), childBody, null)
        {
        }

        public void SetVelocity(float forwardSpeed, float sideSpeed, float heading)  // m/s
        {
            JointLibraryAPI.CustomPlayerControllerSetVelocity(Handle, forwardSpeed, sideSpeed, heading);
        }
    }
}
