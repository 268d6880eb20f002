using System;
using Microsoft.Xna.Framework;

namespace Ngd4Xna.CustomJoints
{
    /// <summary>
    /// A vehicle constraint joint which allows up to 16 tires, differentials and other 
    /// vehicle specific functions.
    /// </summary>
    public class NGDMultiBodyVehicleWrapper : NGDJointBase
    {
        /// <summary>
        /// This is the fixed size of the tire table. Native tire indices are used directly as
        /// slots, so they must stay below 16.
        /// </summary>
        public const int MULTI_BODY_VEHICLE_MAX_TIRES = 16;

        Vector3 mFrontDir;
        Vector3 mUpDir;
        NGDMultiBodyTireWrapper[] mTires = new NGDMultiBodyTireWrapper[MULTI_BODY_VEHICLE_MAX_TIRES];
        NGDBody mCarBody;

        /// <summary>
        /// Constructs a vehicle constraint
        /// </summary>
        /// <param name="frontDir">The front direction of the vehicle as defined in the local space of the chassis</param>
        /// <param name="upDir">The up direction of the vehicle as defined in the local space of the chassis</param>
        /// <param name="carBody">The vehicles chassis</param>
        public NGDMultiBodyVehicleWrapper(Vector3 frontDir, Vector3 upDir, NGDBody carBody)
            : base(carBody.World, JointLibraryAPI.CreateCustomMultiBodyVehicle(ref frontDir, ref upDir, carBody.Handle), carBody, null)
        {
            mFrontDir = frontDir;
            mUpDir = upDir;
            mCarBody = carBody;
        }

        #region Public Functions
        /// <summary>
        /// Adds a new tire to the vehicle
        /// 
        /// This will create a chamferCylinder rigidbody for the tire to use as its collision
        /// mesh and is added to the world.
        /// </summary>
        /// <param name="userData">The user defined data associated with this tire wrapper</param>
        /// <param name="localPosition">The position of the tire in the local space of the chassis</param>
        /// <param name="mass">The mass of the tire</param>
        /// <param name="radius">The radius of the tire</param>
        /// <param name="width">The width of the tire</param>
        /// <param name="suspensionLength">The length of the suspension</param>
        /// <param name="springConst">The springConst which controls how fast the tire oscillates (Hooke's Law F = -kx)</param>
        /// <param name="springDamper">Which defines the exponential decay of the oscillation</param>
        /// <returns>A wrapper containing the tire properties</returns>
        public INGDMultiBodyTire AddTire(Object userData, ref Vector3 localPosition, float mass, float radius, float width, float suspensionLength, float springConst, float springDamper)
        {
            // The returned native index is the tire's slot in mTires and also the index later used
            // by the differential calls.
            int tireIndex = JointLibraryAPI.CustomMultiBodyVehicleAddTire(Handle, IntPtr.Zero, ref localPosition, mass, radius, width, suspensionLength, springConst, springDamper);

            IntPtr bodyHandle = JointLibraryAPI.CustomMultiBodyVehicleGetTireBody(Handle, tireIndex);
            IntPtr collisionHandle = NewtonAPI.NewtonBodyGetCollision(bodyHandle);
            // Wrapping the tire body registers it on the managed side, so contacts and lookups can
            // resolve it; the local variable is not used afterwards.
            NGDChamferCylinder collision = new NGDChamferCylinder(World, collisionHandle);
            NGDBody chamferCylinder = new NGDBody(bodyHandle, collision);

            // The wrapper keeps copies of the build parameters. Changing them here does not change
            // the native tire.
            mTires[tireIndex] = new NGDMultiBodyTireWrapper(this, tireIndex, userData, ref localPosition, mass, radius, width, suspensionLength, springConst, springDamper);
            return mTires[tireIndex];
        }

        /// <summary>
        /// Adds a slip differential which joins the two tires
        /// </summary>
        /// <param name="leftTire">A wrapper containing the left tire properties</param>
        /// <param name="rightTire">A wrapper containing the right tire properties</param>
        /// <param name="maxFriction">The maximum allowable friction between the tires</param>
        /// <returns>True if the differential was created</returns>
        public bool AddSlipDifferencial(INGDMultiBodyTire leftTire, INGDMultiBodyTire rightTire, float maxFriction)
        {
            // This joins the tires by their native indices, so both tires must belong to this
            // vehicle.
            return NGDUtilities.IntToBool(JointLibraryAPI.CustomMultiBodyVehicleAddSlipDifferencial(Handle, leftTire.Index, rightTire.Index, maxFriction));
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The number of tires attached to the vehicle
        /// </summary>
        public int TireCount
        {
            // The count is read from native code each time. Slots below it are filled only for
            // tires added through AddTire.
            get { return JointLibraryAPI.CustomMultiBodyVehicleGetTiresCount(Handle); }
        }

        /// <summary>
        /// Read-Only
        /// Provides access to the tires attached to the vehicle
        /// </summary>
        public INGDMultiBodyTire this[int index]
        {
            // Slots that were never filled return null, and an index of 16 or more throws.
            get { return mTires[index]; }
        }

        /// <summary>
        /// The speed of the vehicle
        /// </summary>
        public float Speed
        {
            get { return JointLibraryAPI.CustomMultiBodyVehicleGetSpeed(Handle); }
        }

        /// <summary>
        /// The front direction of the vehicle as defined in the local space of the chassis
        /// </summary>
        public Vector3 FrontDir
        {
            get { return mFrontDir; }
        }

        /// <summary>
        /// The up direction of the vehicle as defined in the local space of the chassis
        /// </summary>
        public Vector3 UpDir
        {
            get { return mUpDir; }
        }

        /// <summary>
        /// The vehicles chassis
        /// </summary>
        public NGDBody CarBody
        {
            get { return mCarBody; }
        }
        #endregion
    }
}
