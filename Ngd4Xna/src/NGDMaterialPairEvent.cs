/*
 * Gives a managed object to the contacts of one material pair. Each instance registers itself in a
 * static table under a small integer key, so native code holding only that key can get the object
 * back through InstanceOf. Every accessor and modifier forwards the calling thread's Handle to the
 * matching NewtonAPI call. The index 0 or 1 selects the first or second tangent direction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
    public class NGDMaterialPairEvent
    {
        // Dynamic properties
        public object UserData = null;
        // The pair whose callbacks the engine holds under this event's key
        internal NGDMaterialPair Pair = null;

        // Immutable members
        readonly int mID0 = -1;
        readonly int mID1 = -1;

        // NGDMaterialPairEvent instance cache
        static uint nextKey = 1;
        /// <summary>
        /// Shared by all instances: the constructor adds to it and InstanceOf reads from it. Keys
        /// start at 1, so a registered key is never IntPtr.Zero.
        /// </summary>
        static Dictionary<IntPtr, NGDMaterialPairEvent> cache = new Dictionary<IntPtr, NGDMaterialPairEvent>();

        #region Key Creation
        /// <summary>
        /// Each call takes the next value of the shared static counter, so the first event gets key
        /// 1 and the second gets key 2.
        /// </summary>
        private IntPtr GenerateKey()
        {
            return new IntPtr(nextKey++);
        }
        /// <summary>
        /// Returns null for a key that was never registered, such as IntPtr.Zero, instead of
        /// throwing.
        /// </summary>
        internal static NGDMaterialPairEvent InstanceOf(IntPtr key)
        {
            if (cache.ContainsKey(key)) return cache[key];
            return null;
        }
        IntPtr mKey = IntPtr.Zero;
        internal IntPtr Key 
        { 
            get { return mKey; } 
        }
        #endregion

        /// <summary>
        /// Stays zero until it is assigned outside this constructor; every accessor and modifier
        /// passes it to the native call as it stands. Each thread keeps its own, so solver threads
        /// handling overlaps of the same pair at once do not overwrite one another's material.
        /// </summary>
        readonly System.Threading.ThreadLocal<IntPtr> mHandle = new System.Threading.ThreadLocal<IntPtr>();
        /// <summary>
        /// Reads and writes touch only the calling thread's slot, so a value set on one thread is
        /// not seen on another.
        /// </summary>
        internal IntPtr Handle { get { return mHandle.Value; } set { mHandle.Value = value; } }

        /// <summary>
        /// Registering in the constructor makes each instance findable by its key as soon as it
        /// exists.
        /// </summary>
        internal NGDMaterialPairEvent(int id0, int id1) 
        { 
            mID0 = id0;
            mID1 = id1;
            // Generate key and add 'this' to the cache
            mKey = GenerateKey();
            cache.Add(mKey, this);
        }


        
        // *** ACCESS FUNCTIONS ***

        public uint GetFaceAttribute()
        {
            return NewtonAPI.NewtonMaterialGetContactFaceAttribute(Handle);
        }

        /// <summary>
        /// Dereferences body for its native handle, so a null body throws before the native call.
        /// </summary>
        public uint GetBodyCollisionUserID(NGDBody body)
        {
            return NewtonAPI.NewtonMaterialGetBodyCollisionID(Handle, body.Handle);
        }

        public float GetNormalSpeed()
        {
            return NewtonAPI.NewtonMaterialGetContactNormalSpeed(Handle);
        }

        public Vector3 GetForce()
        {
            Vector3 force = Vector3.Zero;
            // The native call fills force through the reference, starting from the zero vector.
            NewtonAPI.NewtonMaterialGetContactForce(Handle, ref force);
            return force;
        }

        public void GetPositionAndNormal(ref Vector3 position, ref Vector3 normal)
        {
            NewtonAPI.NewtonMaterialGetContactPositionAndNormal(Handle, ref position, ref normal);
        }

        public void GetTangentDirections(ref Vector3 direction1, ref Vector3 direction2)
        {
            NewtonAPI.NewtonMaterialGetContactTangentDirections(Handle, ref direction1, ref direction2);
        }

        public float GetTangentSpeed1()
        {
            // Index 0 picks the first tangent direction. The methods ending in 2 pass index 1
            // instead.
            return NewtonAPI.NewtonMaterialGetContactTangentSpeed(Handle, 0);
        }

        public float GetTangentSpeed2()
        {
            return NewtonAPI.NewtonMaterialGetContactTangentSpeed(Handle, 1);
        }



        // *** MODIFYING FUNCTIONS ***
        public void SetSoftness(float value)
        {
            NewtonAPI.NewtonMaterialSetContactSoftness(Handle, value);
        }

        public void SetElasticity(float value)
        {
            NewtonAPI.NewtonMaterialSetContactElasticity(Handle, value);
        }

        public void EnableFriction1(bool value)
        {
            // NGDUtilities.BoolToInt converts the flag to an int for the native call.
            NewtonAPI.NewtonMaterialSetContactFrictionState(Handle, NGDUtilities.BoolToInt(value), 0);
        }

        public void EnableFriction2(bool value)
        {
            NewtonAPI.NewtonMaterialSetContactFrictionState(Handle, NGDUtilities.BoolToInt(value), 1);
        }

        public void SetFrictionCoef1(float staticCoef, float kineticCoef)
        {
            NewtonAPI.NewtonMaterialSetContactFrictionCoef(Handle, staticCoef, kineticCoef, 0);
        }

        public void SetFrictionCoef2(float staticCoef, float kineticCoef)
        {
            NewtonAPI.NewtonMaterialSetContactFrictionCoef(Handle, staticCoef, kineticCoef, 1);
        }

        public void SetContactNormalAcceleration(float value)
        {
            NewtonAPI.NewtonMaterialSetContactNormalAcceleration(Handle, value);
        }

        public void SetContactNormalDirection(Vector3 direction)
        {
            // direction is passed by ref only to fit the native signature. The parameter is
            // already a copy, so the caller's vector is unaffected.
            NewtonAPI.NewtonMaterialSetContactNormalDirection(Handle, ref direction);
        }

        public void SetTangentAcceleration1(float value)
        {
            NewtonAPI.NewtonMaterialSetContactTangentAcceleration(Handle, value, 0);
        }

        public void SetTangentAcceleration2(float value)
        {
            NewtonAPI.NewtonMaterialSetContactTangentAcceleration(Handle, value, 1);
        }

        public void RotateTangentDirections(Vector3 direction)
        {
            NewtonAPI.NewtonMaterialContactRotateTangentDirections(Handle, ref direction);
        }

    }
}
