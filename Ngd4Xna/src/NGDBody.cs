/*
 * Wraps a native Newton physics body handle as a managed object whose properties read or write
 * engine state on every access. A static map from handle to wrapper lets native callbacks and
 * other wrappers find the managed object for a handle: both constructors register there, and
 * DestructorHandler removes the entry when the engine destroys the body. The force-and-torque and
 * transform callbacks are given to the engine only while at least one managed subscriber exists.
 * The delegates the engine calls are kept in instance fields so they stay reachable for as long as
 * the body wrapper does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
	public class NGDBody : NGDDisposableObject
	{
		#region Events and delegates

		/// <summary>
		/// The handler's bool result is turned into an int by BuoyancyPlaneHandler before it goes
		/// back to the engine.
		/// </summary>
		public delegate bool BuoyancyPlaneEvent(
			int	collisionID,
			IntPtr pContext,
			ref	Matrix globalSpaceMatrix,
			ref	Plane globalSpacePlane);
		
		public delegate void DestructionEvent(NGDBody body);
		
		public delegate void ForceAndTorqueEvent(
			NGDBody body, 
			float timestep, 
			int threadIndex);
		
		public delegate void TransformEvent(
			NGDBody body, 
			ref Matrix matrix, 
			int threadIndex);

		#endregion

		/// <summary>
		/// Returns null for any handle not registered, for example after DestructorHandler has
		/// removed it.
		/// </summary>
		internal static NGDBody InstanceOf(IntPtr handle)
		{
			if (cache.ContainsKey(handle))
				return cache[handle];
			return null;
		}

		/// <summary>
		/// Shared by every body; an entry lives from construction until DestructorHandler runs.
		/// </summary>
		static Dictionary<IntPtr, NGDBody> cache = 
			new Dictionary<IntPtr, NGDBody>();

		NGDCollisionBase mCollision;
		/// <summary>
		/// Holds only the delegate from the most recent AddBuoyancyForce call.
		/// </summary>
		BuoyancyPlaneEvent mBuoyancyPlane;
		NewtonAPI.NewtonBodyDestructor mDestructorHandler;
		
		#region ForceAndTorqueEvent
		
		/// <summary>
		/// Bound in the constructor, but handed to the engine only when OnForceAndTorque gains its
		/// first subscriber.
		/// </summary>
		NewtonAPI.NewtonApplyForceAndTorque mForceAndTorqueHandler;
		event ForceAndTorqueEvent mOnForceAndTorque;
		
		#endregion

		#region TransformEvent
		
		NewtonAPI.NewtonSetTransform mTransformHandler;
		event TransformEvent mOnTransform;

		#endregion

		public string DebugName;
		
		public object UserData;
		
		public object ImageData;
		
		#region DestructionEvent
		
		event DestructionEvent mOnDestruction;
		
		#endregion

		/// <summary>
		/// With no subscribers the event field is null, so this call throws a
		/// NullReferenceException.
		/// </summary>
		internal Delegate[] GetInvocationList()
		{
			return mOnForceAndTorque.GetInvocationList();
		}
		
		public bool Debug = false;

		#region CTOR/DTOR/Dispose

		/// <summary>
		/// Wraps an existing native body; unlike the public constructor it leaves native user data
		/// alone.
		/// </summary>
		internal NGDBody( 
			IntPtr	handle, 
			NGDCollisionBase collision) : base(handle)
		{
			mCollision = collision;
			// Dictionary.Add throws if this handle is already wrapped, so each native body can
			// have only one wrapper.
			cache.Add(handle, this);

            mDestructorHandler = DestructorHandler;
			// Registered at once, unlike the force and transform callbacks, so destruction is
			// always reported back to this wrapper.
			NewtonAPI.NewtonBodySetDestructorCallback(handle, mDestructorHandler);
			mForceAndTorqueHandler = ForceAndTorqueHandler;
			mTransformHandler = TransformHandler;
		}

		/// <summary>
		/// Creates a new native body in the collision's world, using that collision as its shape.
		/// </summary>
		public NGDBody( NGDCollisionBase collision) :base( NewtonAPI.NewtonCreateBody(collision.World.Handle, collision.Handle))
		{
			mCollision = collision;
			
			NewtonAPI.NewtonBodySetUserData(Handle, Handle);
			cache.Add(Handle, this);

            mDestructorHandler = DestructorHandler;
			NewtonAPI.NewtonBodySetDestructorCallback(Handle, mDestructorHandler);
			
			// Bound here but not registered; the event accessors install and remove them.
			mForceAndTorqueHandler = ForceAndTorqueHandler;
			mTransformHandler = TransformHandler;
		}

		~NGDBody()
		{
            Console.WriteLine("NGDBody.~NGDBody(\"{0}\")", DebugName);
            // Runs on the finalizer thread with userInvoked false.
            Dispose(false);
		}

		#endregion

		#region Public Methods

		public void AddForce(Vector3 force) { NewtonAPI.NewtonBodyAddForce(Handle, ref force); }

		public void AddForceAtGlobalPoint(Vector3 force, Vector3 point)
		{
			// CenterOfMass is in local space, so it is moved to world space to get the lever arm;
			// force and point are taken as world space. Example: centre at the world origin, point
			// (0,1,0), force (1,0,0) give r = (0,1,0) and torque = r × force = (0,0,-1).
			Vector3 r = point - Vector3.Transform(CenterOfMass, Matrix);
			Vector3 torque = Vector3.Cross(r,force);
			AddForce(force);
			AddTorque(torque);
		}
		
		public void AddForceAtLocalPoint(Vector3 force, Vector3 point)
		{
			// Force, point and centre of mass are all local here, so the lever arm and the force
			// are both turned into world space, where the engine applies them.
			Vector3 r = Vector3.TransformNormal(point - CenterOfMass, Matrix);
			force = Vector3.TransformNormal(force, Matrix);
			Vector3 torque = Vector3.Cross(r, force);
			AddForce(force);
			AddTorque(torque);
		}
		
		public void AddTorque(Vector3 force) { NewtonAPI.NewtonBodyAddTorque(Handle, ref force); }
		
		/// <summary>
		/// The engine writes its result into forceOut.
		/// </summary>
		public void CalculateInverseDynamicsForce(float timestep, Vector3 desiredVeloc, ref Vector3 forceOut)
		{
			NewtonAPI.NewtonBodyCalculateInverseDynamicsForce(Handle, timestep, ref desiredVeloc, ref forceOut);
		}
		public void AddImpulse(Vector3 pointDeltaVeloc, Vector3 pointPosit) { NewtonAPI.NewtonBodyAddImpulse(Handle, ref pointDeltaVeloc, ref pointPosit); }
		
		public void AddBuoyancyForce(  
			float				fluidDensity, 
			float				fluidLinearViscosity, 
			float				fluidAngularViscosity, 
			Vector3				gravityVector, 
			BuoyancyPlaneEvent	buoyancyPlane,
			object				context)
		{
			// Replaces any earlier delegate; the engine calls BuoyancyPlaneHandler, which forwards
			// to this one.
			mBuoyancyPlane = buoyancyPlane;
			
			NewtonAPI.NewtonBodyAddBuoyancyForce(
				Handle, 
				fluidDensity, 
				fluidLinearViscosity, 
				fluidAngularViscosity, 
				ref gravityVector, 
				BuoyancyPlaneHandler, 
				IntPtr.Zero);
		}

		public void GetMassMatrix(
			out float mass, 
			out float Ixx, 
			out float Iyy, 
			out float Izz)
		{
			NewtonAPI.NewtonBodyGetMassMatrix(Handle, out mass, out Ixx, out Iyy, out Izz);
		}

		public void GetMassMatrix( 
			out float mass, 
			out Vector3 inertia)
		{
			// The engine writes straight into the fields of inertia.
			NewtonAPI.NewtonBodyGetMassMatrix(Handle, out mass, out inertia.X, out inertia.Y, out inertia.Z);
		}
		
		public void SetMassMatrix(
			float mass,
			float Ixx,
			float Iyy,
			float Izz)
		{
			// Inertia arguments reach the engine as given, so GetMassMatrix reads back what was set.
			NewtonAPI.NewtonBodySetMassMatrix(Handle, mass, Ixx, Iyy, Izz);
		}

		public void SetMassMatrix(
			float mass,
			Vector3 inertia)
		{
			// Sends the three components of inertia as Ixx, Iyy and Izz.
			SetMassMatrix(mass, inertia.X, inertia.Y, inertia.Z);
		}
		
		public void GetInvMass( 
			out float mass, 
			out float Ixx, 
			out float Iyy, 
			out float Izz)
		{
			NewtonAPI.NewtonBodyGetInvMass(Handle, out mass, out Ixx, out Iyy, out Izz);
		}
		
		/// <summary>
		/// The parameters are ref, but they are passed as out, so any incoming values are
		/// overwritten.
		/// </summary>
		public void GetInvMass(
			ref float mass,
			ref Vector3 inertia)
		{
			NewtonAPI.NewtonBodyGetInvMass(Handle, out mass, out inertia.X, out inertia.Y, out inertia.Z);
		}

		public void GetAABB(
			out Vector3 p0, 
			out Vector3 p1)
		{
			NewtonAPI.NewtonBodyGetAABB(Handle, out p0, out p1);
		}
		
		public NGDJointBase GetFirstJoint()
		{
			IntPtr joint = NewtonAPI.NewtonBodyGetFirstJoint(Handle);
			// Maps the native joint back to its wrapper through NGDJointBase.InstanceOf.
			return NGDJointBase.InstanceOf(joint);
		}
		
		/// <summary>
		/// Walk a body's joints by passing the previous result back in.
		/// </summary>
		public NGDJointBase GetNextJoint(NGDJointBase joint)
		{
			IntPtr next = NewtonAPI.NewtonBodyGetNextJoint(Handle, joint.Handle);
			return NGDJointBase.InstanceOf(next);
		}
		
        public NGDContactJoint GetFirstContactJoint()
        {
            IntPtr contactHandle = NewtonAPI.NewtonBodyGetFirstContactJoint(Handle);
            // Builds a new wrapper on every call instead of looking one up, so two calls for the
            // same contact return distinct objects.
            return new NGDContactJoint(contactHandle);
        }

        public NGDContactJoint NextContactJoint(NGDContactJoint contactJoint)
        {
            IntPtr contactHandle = NewtonAPI.NewtonBodyGetNextContactJoint(Handle, contactJoint.Handle);
            return new NGDContactJoint(contactHandle);
        }

		#endregion

		#region Public Properties

		public NGDWorld World
		{
			get
			{
				IntPtr world = NewtonAPI.NewtonBodyGetWorld(Handle);
				// The world is asked from the engine on each read and mapped to its wrapper.
				return NGDWorld.InstanceOf(world);
			}
		}

		public NGDCollisionBase Collision
		{
			// Returns the cached wrapper without asking the engine.
			get { return mCollision; }
			set
			{
				// Both the cached wrapper and the engine's shape are updated, so the getter and
				// the engine stay in step.
				mCollision = value;
				NewtonAPI.NewtonBodySetCollision(Handle, value.Handle);
			}
		}
		
		public Matrix Matrix
		{
            get
            {

				// Starts from identity, and the engine then fills it in.
				Matrix matrix = Matrix.Identity;
				NewtonAPI.NewtonBodyGetMatrix(Handle, ref matrix);
				return matrix;
			}
			set { NewtonAPI.NewtonBodySetMatrix(Handle, ref value); }
		}
		
		public Quaternion Rotation
		{
            get
            {
                Quaternion q = Quaternion.Identity;
				NewtonAPI.NewtonBodyGetRotation(Handle, ref q);
				return q;
			}
		}
		
		public Vector3 Force
		{
            get
            {
                Vector3 force = Vector3.Zero;
				NewtonAPI.NewtonBodyGetForce(Handle, ref force);
				return force;
			}
			set { NewtonAPI.NewtonBodySetForce(Handle, ref value); }
		}
	
		/// <summary>
		/// Read-only; no setter reaches the engine's accumulator.
		/// </summary>
		public Vector3 ForceAcc	
		{
			get
			{
                Vector3 acceleration = Vector3.Zero;
				NewtonAPI.NewtonBodyGetForceAcc(Handle, ref acceleration);
				return acceleration;
			}
		}
		
		public Vector3 Torque
		{
            get
            {
                Vector3 torque = Vector3.Zero;
				NewtonAPI.NewtonBodyGetTorque(Handle, ref torque);
				return torque;
			}
			set { NewtonAPI.NewtonBodySetTorque(Handle, ref value); }
		}
		
		public Vector3 TorqueAcc
		{
			get
			{
                Vector3 acceleration = Vector3.Zero;
				NewtonAPI.NewtonBodyGetTorqueAcc(Handle, ref acceleration);
				return acceleration;
			}
		}
		
		public Vector3 Velocity
		{
            get
            {
                Vector3 velocity = Vector3.Zero;
				NewtonAPI.NewtonBodyGetVelocity(Handle, ref velocity);
				return velocity;
			}
			set { NewtonAPI.NewtonBodySetVelocity(Handle, ref value); }
		}
		
		public Vector3 Omega
		{
            get
            {
                Vector3 omega = Vector3.Zero;
				NewtonAPI.NewtonBodyGetOmega(Handle, ref omega);
				return omega;
			}
			set { NewtonAPI.NewtonBodySetOmega(Handle, ref value); }
		}
		
		/// <summary>
		/// Local to the body, as AddForceAtGlobalPoint shows by moving it through Matrix.
		/// </summary>
		public Vector3 CenterOfMass
		{
            get
            {
                Vector3 centerOfMass = Vector3.Zero;
				NewtonAPI.NewtonBodyGetCentreOfMass(Handle, ref centerOfMass);
				return centerOfMass;
			}
			set { NewtonAPI.NewtonBodySetCentreOfMass(Handle, ref value); }
		}
		
		public float LinearDamping
		{
			get	{ return NewtonAPI.NewtonBodyGetLinearDamping(Handle); }
			set	{ NewtonAPI.NewtonBodySetLinearDamping(Handle, value); }
		}
		
		public Vector3 AngularDamping
		{
            get
            {
                Vector3 damping = Vector3.Zero;
				NewtonAPI.NewtonBodyGetAngularDamping(Handle, ref damping);
				return damping;
			}
			set { NewtonAPI.NewtonBodySetAngularDamping(Handle, ref value); }
		}
		
		public bool ContinuousCollisionCheck
		{
            get
            {
				return NGDUtilities.IntToBool( NewtonAPI.NewtonBodyGetContinuousCollisionMode(Handle));
			}
			
			set
			{
				// Converted with BoolToUInt for the native setter, while the getter reads back
				// through IntToBool.
				NewtonAPI.NewtonBodySetContinuousCollisionMode(Handle, NGDUtilities.BoolToUInt(value));
			}
		}
		
		public int MaterialID
		{
			get { return NewtonAPI.NewtonBodyGetMaterialGroupID(Handle); }
			set 
			{ 
				NewtonAPI.NewtonBodySetMaterialGroupID(Handle, value); 
			}
		}
		
		public bool Frozen
		{
			get	{ return NGDUtilities.IntToBool( NewtonAPI.NewtonBodyGetFreezeState(Handle)); }
			set	
			{ 
				NewtonAPI.NewtonBodySetFreezeState(Handle, NGDUtilities.BoolToInt(value)); 
			}
		}
		
		public bool Sleeping 
		{
			get	{ return NGDUtilities.IntToBool( NewtonAPI.NewtonBodyGetSleepState(Handle)); }
		}
		
		public bool AutoSleep
		{
			get { return NGDUtilities.IntToBool( NewtonAPI.NewtonBodyGetAutoSleep(Handle)); }
			set
			{
				NewtonAPI.NewtonBodySetAutoSleep(Handle, NGDUtilities.BoolToInt(value));
			}
		}
		
		public bool JointRecursiveCollision
		{
			get { return NGDUtilities.IntToBool( NewtonAPI.NewtonBodyGetJointRecursiveCollision(Handle)); }
			set
			{
				NewtonAPI.NewtonBodySetJointRecursiveCollision(Handle, NGDUtilities.BoolToUInt(value));
			}
		}

		#endregion

		#region Public Events

		/// <summary>
		/// Raised from DestructorHandler when the engine destroys the body.
		/// </summary>
		public event DestructionEvent OnDestruction
		{
			add {
				mOnDestruction += value; 
			}
			remove
			{ 
				mOnDestruction -= value; 
			}
		}
		
		public event ForceAndTorqueEvent OnForceAndTorque
		{
			add
			{
				// The native callback is installed only for the first subscriber, so it is never
				// registered twice.
				if (mOnForceAndTorque == null)
					NewtonAPI.NewtonBodySetForceAndTorqueCallback(Handle, mForceAndTorqueHandler);
				mOnForceAndTorque += value;
			}
			
			remove
			{
				// Once the last subscriber leaves, the engine's callback is cleared, so
				// ForceAndTorqueHandler is not called while the event is null.
				mOnForceAndTorque -= value;
				if (mOnForceAndTorque == null)
					NewtonAPI.NewtonBodySetForceAndTorqueCallback(Handle, null);
			}
		}
		
		public event TransformEvent OnTransform
		{
			add
			{
				// Same pattern as OnForceAndTorque: the native callback exists only while the
				// event has subscribers.
				if (mOnTransform == null)
					NewtonAPI.NewtonBodySetTransformCallback(Handle, mTransformHandler);
				mOnTransform += value;
			}
			
			remove
			{
				mOnTransform -= value;
				if (mOnTransform == null)
					NewtonAPI.NewtonBodySetTransformCallback(Handle, null);
			}
		}

		#endregion

		protected override void ReleaseHandle(bool userInvoked)
		{

            Console.WriteLine("NGDBody.ReleaseHandle(\"{0}\")", DebugName);
			// The world handle is asked from the engine at release time, not cached.
			NewtonAPI.NewtonDestroyBody(World.Handle, Handle);
		}

		private int BuoyancyPlaneHandler(
			int			collisionID,
			IntPtr		context,
			ref Matrix globalSpaceMatrix,
			ref Plane	globalSpacePlane)
		{
			// With no delegate set, false is sent to the engine as its int form.
			bool reply = false;
                
			if (mBuoyancyPlane != null)
				reply = mBuoyancyPlane(collisionID, context, ref globalSpaceMatrix, ref globalSpacePlane);

			return NGDUtilities.BoolToInt(reply);
		}
		
		/// <summary>
		/// Subscribers run before the wrapper is marked disposed and removed from the map, so
		/// InstanceOf still finds this body inside an OnDestruction handler.
		/// </summary>
		private void DestructorHandler(IntPtr handle)
		{
            Console.WriteLine("NGDBody.DestructorHandler(\"{0}\")", DebugName);
			System.Diagnostics.Debug.Assert(Handle == handle, "DestructorHandler");
			if (mOnDestruction != null)
				mOnDestruction(this);
			disposed = true;
			// After this, InstanceOf returns null for the handle.
			cache.Remove(Handle);
		}

		private void ForceAndTorqueHandler(
			IntPtr	handle,
			float timestep,
			int	threadIndex)
		{				
			// Called only while the event has subscribers, because the add and remove accessors
			// install and clear the native callback.
			mOnForceAndTorque(this, timestep, threadIndex);
		}

		private void TransformHandler(
			IntPtr		handle,
			ref Matrix		matrix,
			int			threadIndex)
		{
			// On a handle mismatch it logs the name of the body that the handle maps to, then
			// still raises the event on this instance.
			System.Diagnostics.Debug.Assert(Handle == handle);
			if (Handle != handle) {
                NGDBody body = InstanceOf(handle);
                Console.WriteLine("NGDBody.TransformHandler(\"{0}\"): handle mismatch", body.DebugName);
            }
			
			mOnTransform(this, ref matrix, threadIndex);
		}

	}
	
}
