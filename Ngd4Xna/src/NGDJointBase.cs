using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;

namespace Ngd4Xna
{
	/// <summary>
	/// Settings for one joint between two bodies; extraParameters always starts as 16 floats.
	/// </summary>
	public class NGDJointRecord
	{
		/// <summary>
		/// attachment matrix of the first body
		/// </summary>
		public Matrix attachmenMatrix_0 = new Matrix();
		/// <summary>
		/// attachment matrix of the second body
		/// </summary>
		public Matrix attachmenMatrix_1 = new Matrix();
		/// <summary>
		/// minimum dof along the x,y z components
		/// </summary>
		public Vector3 minLinearDof = new Vector3();
		/// <summary>
		/// maximum dof along the x,y, and z components
		/// </summary>
		public Vector3 maxLinearDof = new Vector3();
		/// <summary>
		/// minimum degree of freedom along the corresponding x,y, z axis of rotation 
		/// </summary>
		public Vector3 minAngularDof = new Vector3();
		/// <summary>
		/// maximum degree of freedom along the corresponding x,y, z axis of rotation 
		/// </summary>
		public Vector3 maxAngularDof = new Vector3();
		/// <summary>
		/// first body
		/// </summary>
		public NGDBody attachBody_0 = null;
		/// <summary>
		/// second body
		/// </summary>
		public NGDBody attachBody_1 = null;
		/// <summary>
		/// collision state between body one and two
		/// </summary>
		public int bodiesCollisionOn = 0;
		/// <summary>
		/// a string used to identify the custom joint
		/// </summary>
		public string discriptionType = null;
		/// <summary>
		/// array of extra parameters needed for the custom joint
		/// </summary>
		public float[] extraParameters = new float[16];
	}

	/// <summary>
	/// Defines a Corkscrew joint
	/// </summary>
	public class NGDCorkscrewJoint : NGDJointBase 
	{
		/// <summary>
		/// delegate for call back functions
		/// </summary>
		public delegate uint ChangeEvent( NGDCorkscrewJoint corkscrewJoint );

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="world">
		/// NGDWorld object
		/// </param>
		/// <param name="pivotPoint">
		/// Defines a point in space, in world coordinates, to where the two bodies are attached.
		/// </param>
		/// <param name="pinDir">
		/// Defines the direction of the joint axis. 
		/// </param>
		/// <param name="childBody">
		/// Defines the child NGDBody.
		/// </param>
		/// <param name="parentBody">
		/// Defines the parent NGDBody (Optional).
		/// </param>
		public NGDCorkscrewJoint(
			NGDWorld			world,
			Vector3				pivotPoint, 
			Vector3				pinDir,
			NGDBody				childBody, 
			NGDBody				parentBody )
			: base( world, 
					NewtonAPI.NewtonConstraintCreateCorkscrew( world.Handle,
																ref pivotPoint, 
																ref pinDir, 
																childBody.Handle, 
																( parentBody == null ) ? IntPtr.Zero : parentBody.Handle ), 
					childBody, 
					parentBody )
		{
			// These keep the values given at creation, so PivotPoint and PinDir do not follow the
			// bodies as they move.
			mPivotPoint = pivotPoint;
			mPinDir		= pinDir;
			// The delegate is kept in a field because Newton holds only a native pointer to it.
			// Without this reference the garbage collector could reclaim it while Newton still
			// calls it.
			mNewtonCorkscrewCallback = new NewtonAPI.NewtonCorkscrewCallback(OnChangeHandler);
			NewtonAPI.NewtonCorkscrewSetUserCallback(Handle, mNewtonCorkscrewCallback);
		}

		/// <summary>
		/// Calculate the acceleration of a soft joint.
		/// </summary>
		/// <param name="desc">
		/// Defines the Corkscrew update descriptor.
		/// </param>
		/// <param name="position">
		/// Defines the current position of the joint.
		/// </param>
		/// <returns>
		/// acceleration of a soft limit. 
		/// </returns>
		public float CalculateStopAccel( ref NewtonAPI.NewtonHingeSliderUpdateDesc desc, float position)
		{
			return NewtonAPI.NewtonCorkscrewCalculateStopAccel(Handle, ref desc, position);
		}

		/// <summary>
		/// Calculate the angular acceleration of a soft joint, in radians per second squared.
		/// </summary>
		/// <param name="desc">
		/// Defines the Corkscrew update descriptor.
		/// </param>
		/// <param name="angle">
		/// Defines the current position of the joint.
		/// </param>
		/// <returns>
		/// angular acceleration of a soft limit. 
		/// </returns>
		public float CalculateStopAlpha( ref NewtonAPI.NewtonHingeSliderUpdateDesc desc, float angle)
		{
			return NewtonAPI.NewtonCorkscrewCalculateStopAlpha(Handle, ref desc, angle);
		}

		/// <summary>
		/// Retrieve the current joint force.
		/// </summary>
		/// <returns>
		/// Current joint force.
		/// </returns>
		public Vector3 Force
		{
			get
			{
				Vector3 result = Vector3.Zero;
				// Newton writes the force into result; it stays Vector3.Zero only if the call
				// leaves it untouched.
				NewtonAPI.NewtonCorkscrewGetJointForce(Handle, ref result);
				return result;
			}
		}

		/// <summary>
		/// Retrieve the angular velocity of the joint.
		/// </summary>
		/// <returns>
		/// The current joint's acceleration.
		/// </returns>
		public float Omega
		{
			get
			{
				return NewtonAPI.NewtonCorkscrewGetJointOmega(Handle);
			}
		}

		/// <summary>
		/// Gets the direction of the joint axis. 
		/// </summary>
		public Vector3 PinDir
		{
			get { return mPinDir; } 
		}

		/// <summary>
		/// Gets the point in space, in world coordinates, to where the two bodies are attached.
		/// </summary>
		public Vector3 PivotPoint
		{
			get { return mPivotPoint; } 
		}

		/// <summary>
		/// Gets the Joint's position along the pin axis, in meters. 
		/// </summary>
		public float Position
		{
			get { return NewtonAPI.NewtonCorkscrewGetJointPosit(Handle); }
		}

		/// <summary>
		/// NGD Corkscrew joint call back function 
		/// </summary>
		public event ChangeEvent OnChange;

		/// <summary>
		/// The update descriptor is not passed on; subscribers get only the joint. With no
		/// subscriber, 0 is returned to Newton.
		/// </summary>
		private uint OnChangeHandler( IntPtr handle, ref NewtonAPI.NewtonHingeSliderUpdateDesc desc )
		{
			if ( OnChange != null )
				return OnChange( this );
			return 0;
		}

		Vector3 mPivotPoint;
		Vector3 mPinDir;
		/// <summary>
		/// This must live as long as the native joint, which is why it is a field and not a local.
		/// </summary>
		NewtonAPI.NewtonCorkscrewCallback mNewtonCorkscrewCallback;
	}

	/// <summary>
	/// Managed face of one native joint; the static cache maps each native handle back to this
	/// object so the joint iterations can find it.
	/// </summary>
	public abstract class NGDJointBase
	{
		static Dictionary<IntPtr, NGDJointBase> cache = new Dictionary<IntPtr, NGDJointBase>();

		IntPtr mHandle;
		NGDWorld mWorld;
		NGDBody mChildBody;
		NGDBody mParentBody;

		internal static NGDJointBase InstanceOf(IntPtr handle)
		{
			if (cache.ContainsKey(handle))
				return cache[handle];
			return null;
		}

		protected NGDJointBase(NGDWorld world, IntPtr handle, NGDBody childBody, NGDBody parentBody)
		{
			mWorld = world;
			mHandle = handle;
			mChildBody = childBody;
			mParentBody = parentBody;
			// A destroyed joint's handle may come back for a new joint, which then takes it over.
			cache[handle] = this;
		}

		public IntPtr Handle
		{
			get { return mHandle; }
		}

		public NGDWorld World
		{
			get { return mWorld; }
		}

		public NGDBody ChildBody
		{
			get { return mChildBody; }
		}

		/// <summary>
		/// Null when the child is joined to the world.
		/// </summary>
		public NGDBody ParentBody
		{
			get { return mParentBody; }
		}
	}
}
