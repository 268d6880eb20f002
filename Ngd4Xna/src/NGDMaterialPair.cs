using System;

namespace Ngd4Xna
{
    /// <summary>
    /// A class used to define material interaction properties between two bodies.
    /// </summary>
    public class NGDMaterialPair
    {
        /// <summary>
        /// Native code holds only these delegate references, so keeping them in fields, and the
        /// pair in the pair event that the static cache keeps, stops the garbage collector from
        /// freeing them while callbacks can still fire.
        /// </summary>
        private NewtonAPI.NewtonOnAABBOverlap mAABBOverlapHandler;
        private NewtonAPI.NewtonContactProcess mContactProcessHandler;
        internal AABBOverlapEvent mOnAABBOverlap;
        internal ContactProcessEvent mOnContactProcess;

        private NGDMaterialPairEvent mPairEvent;
        private NGDWorld mWorld;
        private int mID0;
        private int mID1;

        public delegate bool AABBOverlapEvent(NGDMaterialPairEvent collisionEvent, NGDBody body0, NGDBody body1, int threadIndex);
        public delegate void ContactProcessEvent(NGDContactJoint contactJoint, float timestep, int threadIndex);

        /// <summary>
        /// The two IDs are the material group IDs passed to every native setter, so the pair must
        /// stay tied to the same world that created them.
        /// </summary>
        public NGDMaterialPair(NGDWorld world, int id0, int id1)
        {
            mWorld = world;
            mID0 = id0;
            mID1 = id1;

            // Delegates are built once here; SetCollisionEvents hands the same instances to the
            // native side each time it is called.
            mAABBOverlapHandler = AABBOverlapHandler;
            mContactProcessHandler = ContactProcessHandler;
        }

        #region Public Functions
        public void SetSurfaceThickness(float value)
        {
            NewtonAPI.NewtonMaterialSetSurfaceThickness(World.Handle, mID0, mID1, value);
        }

        public void SetDefaultSoftness(float value)
        {
            NewtonAPI.NewtonMaterialSetDefaultSoftness(World.Handle, mID0, mID1, value);
        }

        public void SetDefaultElasticity(float value)
        {
            NewtonAPI.NewtonMaterialSetDefaultElasticity(World.Handle, mID0, mID1, value);
        }

        public void SetDefaultCollidable(bool value)
        {
            NewtonAPI.NewtonMaterialSetDefaultCollidable(World.Handle, mID0, mID1, NGDUtilities.BoolToInt(value));
        }

        public void SetDefaultFriction(float staticFriction, float kineticFriction)
        {
            NewtonAPI.NewtonMaterialSetDefaultFriction(World.Handle, mID0, mID1, staticFriction, kineticFriction);
        }

        public void SetContiniousCollision(bool on)
        {
            NewtonAPI.NewtonMaterialSetContinuousCollisionMode(World.Handle, mID0, mID1, NGDUtilities.BoolToInt(on));
        }

        /// <summary>
        /// Calling this again replaces both callbacks for the whole pair, since the handlers read
        /// the fields rather than per-event state, and reuses the pair's event.
        /// </summary>
        public void SetCollisionEvents(AABBOverlapEvent onAABBOverlap, ContactProcessEvent onProcess, Object userData)
        {
            // The pair event's Key is stored as native pair user data, which is how the handlers
            // find this event again from a raw material handle.
            if (mPairEvent == null) mPairEvent = new NGDMaterialPairEvent(mID0, mID1);
            NGDMaterialPairEvent materialPairEvent = mPairEvent;

            mOnAABBOverlap = onAABBOverlap;
            mOnContactProcess = onProcess;
            materialPairEvent.UserData = userData;
            materialPairEvent.Pair = this;

            NewtonAPI.NewtonMaterialSetCollisionCallback(World.Handle, mID0, mID1, materialPairEvent.Key, mAABBOverlapHandler, mContactProcessHandler);
        }
        #endregion

        #region Public Properties
        public NGDWorld World
        {
            get { return mWorld; }
        }

        public int ID0
        {
            get { return mID0; }
        }

        public int ID1
        {
            get { return mID1; }
        }
        #endregion

        #region Private
        /// <summary>
        /// A nonzero return lets the pair go on to contact processing. When no event is found or no
        /// callback is set, the overlap is always accepted.
        /// </summary>
        private int AABBOverlapHandler(IntPtr materialHandle, IntPtr body0Handle, IntPtr body1Handle, int threadIndex)
        {
            IntPtr materialPairHandle = NewtonAPI.NewtonMaterialGetMaterialPairUserData(materialHandle);
            NGDMaterialPairEvent materialPairEvent = NGDMaterialPairEvent.InstanceOf(materialPairHandle);

            if (materialPairEvent != null)
            {
                if (mOnAABBOverlap != null)
                {
                    // The material handle is valid only during this callback, so it is refreshed
                    // on the shared event, for this thread, before user code sees it.
                    materialPairEvent.Handle = materialHandle;

                    NGDBody body0 = NGDBody.InstanceOf(body0Handle);
                    NGDBody body1 = NGDBody.InstanceOf(body1Handle);

                    return NGDUtilities.BoolToInt(mOnAABBOverlap(materialPairEvent, body0, body1, threadIndex));
                }
            }

            return NGDUtilities.BoolToInt(true);
        }

        /// <summary>
        /// A contact joint wrapper is created for each callback and is always built, even when no
        /// callback is set.
        /// </summary>
        private void ContactProcessHandler(IntPtr contactJointHandle, float timestep, int threadIndex)
        {
            NGDContactJoint contactJoint = new NGDContactJoint(contactJointHandle);

            if (mOnContactProcess != null)
            {
                mOnContactProcess(contactJoint, timestep, threadIndex);
            }
        }
        #endregion
    }
}
