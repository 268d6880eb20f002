/*
 * Wraps a native physics world handle from NewtonAPI, forwarding settings, stepping, queries and
 * casts to the engine. A static cache maps each native handle to its wrapper so handles returned
 * by the engine can be turned back into managed objects. Native callbacks go to private handler
 * methods that resolve IntPtr handles through the InstanceOf lookups and then invoke user
 * delegates stored in fields. The events register their native callback when the first subscriber
 * arrives and clear it when the last leaves. Releasing the handle drops the cache entry and then
 * destroys the native world.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
    public class NGDWorld : NGDDisposableObject
    {
        private object m_userData;
        /// <summary>
        /// Shared by every world: Initialize adds an entry and ReleaseHandle removes it.
        /// </summary>
        private static Dictionary<IntPtr, NGDWorld> cache = new Dictionary<IntPtr, NGDWorld>();
        /// <summary>
        /// Returns null for a handle that was never registered or has already been released.
        /// </summary>
        internal static NGDWorld InstanceOf(IntPtr handle)
        {
            if (NGDWorld.cache.ContainsKey(handle))
                return NGDWorld.cache[handle];
            else
                return null;
        }

        /// <summary>
        /// Null allocator delegates are passed to NewtonCreate for this constructor.
        /// </summary>
        public NGDWorld()
            :
            base(NewtonAPI.NewtonCreate(null, null))
        {
            Initialize();
        }
        public NGDWorld(NewtonAPI.NewtonAllocMemory memAlloc, NewtonAPI.NewtonFreeMemory memFree)
            :
            base(NewtonAPI.NewtonCreate(memAlloc, memFree))
        {
            // Kept in fields: the engine calls them for every allocation it makes.
            m_MemAlloc = memAlloc;
            m_MemFree = memFree;
            Initialize();

        }
        /// <summary>
        /// Dictionary.Add throws if the same handle is already cached. The three handler delegates
        /// are built once and kept in fields, so the same instances stay referenced while the
        /// engine holds them and the events can reuse them.
        /// </summary>
        private void Initialize()
        {
            NewtonAPI.NewtonWorldSetUserData(Handle, this.Handle);
            cache.Add(Handle, this);

            m_BodyLeaveWorldHandler = new NewtonAPI.NewtonBodyLeaveWorld(BodyLeaveWorldHandler);
            m_GetTickCountHandler = new NewtonAPI.NewtonGetTicksCountCallback(GetTicksCountHandler);
            m_IslandUpdateHandler = new NewtonAPI.NewtonIslandUpdate(IslandUpdateHandler);
        }
        ~NGDWorld()
        {
            Dispose(false);
        }

        /// <summary>
        /// Seconds left over, smaller than one step, carried between calls of the fixed-step
        /// Update; the variable-step overload never touches it.
        /// </summary>
        private float accumulatedGameTime = 0f;
        private NewtonAPI.NewtonAllocMemory m_MemAlloc;
        private NewtonAPI.NewtonFreeMemory m_MemFree;

        /// <summary>
        /// Variable step: the whole elapsed frame time goes to the engine in one update.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Single time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            NewtonAPI.NewtonUpdate(Handle, time);
        }

        /// <summary>
        /// Fixed step: with targetFPS 60 the step is about 0.01667 s, so an elapsed 0.04 s runs two
        /// steps and carries about 0.00667 s into the next call.
        /// </summary>
        public void Update(GameTime gameTime, int targetFPS)
        {
            Single timestep = 1.0f / targetFPS;
            Single time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            accumulatedGameTime += time;

            // A banked whole step runs now. With targetFPS 0 the step is infinite and no step ever
            // runs.
            while (accumulatedGameTime >= timestep)
            {
                NewtonAPI.NewtonUpdate(Handle, timestep);
                accumulatedGameTime -= timestep;
            }
        }

        public void DestroyAllBodies()
        {
            NewtonAPI.NewtonDestroyAllBodies(Handle);
        }
        public void NewtonInvalidateCache()
        {
            NewtonAPI.NewtonInvalidateCache(Handle);
        }
        public void SetSolverModel(SolverModel model, int limit)
        {
            // Exact and Adaptive send their enum value (0 or 1) and ignore limit; any other model,
            // such as Linear, sends limit instead, so Linear with limit 4 sends 4.
            if (model == SolverModel.Exact || model == SolverModel.Adaptive)
                NewtonAPI.NewtonSetSolverModel(Handle, (int)model);
            else
                NewtonAPI.NewtonSetSolverModel(Handle, limit);
        }
        public void SetFrictionModel(FrictionModel model)
        {
            NewtonAPI.NewtonSetFrictionModel(Handle, (int)model);
        }
        public void SetMinimumFrameRate(float frameRate)
        {
            NewtonAPI.NewtonSetMinimumFrameRate(Handle, frameRate);
        }
        public void SetWorldSize(Vector3 minPoint, Vector3 maxPoint)
        {
            NewtonAPI.NewtonSetWorldSize(Handle, ref minPoint, ref maxPoint);
        }
        public void SetPlatformArchitecture(NGDWorld.PlatformArchitecture mode)
        {
            NewtonAPI.NewtonSetPlatformArchitecture(Handle, (int)mode);
        }
        /// <summary>
        /// The engine writes a description into a 32-character buffer; "LCD" and "Enhanced" map to
        /// their values, and any other text maps to Best.
        /// </summary>
        public PlatformArchitecture GetPlatformArchitecture()
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(32);
            NewtonAPI.NewtonGetPlatformArchitecture(Handle, buffer);
            string describe = buffer.ToString();
            if (describe == "LCD")
                return NGDWorld.PlatformArchitecture.LCD;
            else if (describe == "Enhanced")
                return NGDWorld.PlatformArchitecture.Enhanced;
            else
                return NGDWorld.PlatformArchitecture.Best;
        }
        public void NewtonSetMultiThreadSolverOnSingleIsland(int mode)
        {
            NewtonAPI.NewtonSetMultiThreadSolverOnSingleIsland(Handle, mode);
        }

        public UInt32 ReadPerformanceTicks(UInt32 thread, UInt32 performanceEntry)
        {
            return NewtonAPI.NewtonReadPerformanceTicks(Handle, thread, performanceEntry);
        }

        /// <summary>
        /// Returns null when the engine gives a handle that has no cached wrapper.
        /// </summary>
        public NGDBody GetFirstBody()
        {
            IntPtr r = NewtonAPI.NewtonWorldGetFirstBody(Handle);
            return NGDBody.InstanceOf(r);
        }

        /// <summary>
        /// curBody must not be null, since its Handle is read.
        /// </summary>
        public NGDBody GetNextBody(NGDBody curBody)
        {
            IntPtr r = NewtonAPI.NewtonWorldGetNextBody(this.Handle, curBody.Handle);
            return NGDBody.InstanceOf(r);
        }

        public delegate void ForEachBodyEvent(NGDBody body);

        /// <summary>
        /// Iteration stops at the first null, which also happens when a native body has no wrapper;
        /// callback must not be null.
        /// </summary>
        public void ForEachBodyDo(ForEachBodyEvent callback)
        {
            for (NGDBody body = GetFirstBody(); body != null; body = GetNextBody(body))
            {
                callback.Invoke(body);
            }
        }

        /// <summary>
        /// Holds the user callback while the engine walks the box; each call replaces it.
        /// </summary>
        private ForEachBodyEvent m_ForEachBody;
        public void ForEachBodyInAABBDo(ref  Vector3 p0, ref  Vector3 p1, ForEachBodyEvent callback)
        {
            m_ForEachBody = callback;
            NewtonAPI.NewtonWorldForEachBodyInAABBDo(Handle, ref p0, ref p1, ForEachBodyDoHandler);
        }
        /// <summary>
        /// Bodies without a wrapper are skipped.
        /// </summary>
        private void ForEachBodyDoHandler(IntPtr body)
        {
            NGDBody b = NGDBody.InstanceOf(body);
            if (b != null)
                if (m_ForEachBody != null)
                    m_ForEachBody.Invoke(b);
        }


        public delegate void ForEachJointEvent(NGDJointBase joint);

        /// <summary>
        /// Holds the user callback while the engine walks the joints; each call replaces it.
        /// </summary>
        private ForEachJointEvent m_ForEachJoint;
        public void ForEachJointDo(ForEachJointEvent callback)
        {
            m_ForEachJoint = callback;
            NewtonAPI.NewtonWorldForEachJointDo(this.Handle, ForEachJointDoHandler);
        }
        private void ForEachJointDoHandler(IntPtr joint)
        {
            // Joints without a wrapper are skipped.
            NGDJointBase j = NGDJointBase.InstanceOf(joint);
            if (j != null)
                if (m_ForEachJoint != null)
                    m_ForEachJoint.Invoke(j);
        }

        public delegate bool RayCastPrefilterEvent(NGDBody body, NGDCollisionBase collision, object userData);

        public delegate float RayCastFilterEvent(NGDBody body, Vector3 hitNormal, int collisionID, float intersectParam, object userData);

        /// <summary>
        /// These three fields are shared by RayCast and ConvexCast and keep the last call's values
        /// after it returns.
        /// </summary>
        NGDWorld.RayCastPrefilterEvent m_WorldRayPrefilter;
        NGDWorld.RayCastFilterEvent m_WorldRayFilter;
        object RayCastUserData;

        /// <summary>
        /// The native user-data pointer is always IntPtr.Zero; the managed userData reaches the
        /// callbacks through RayCastUserData instead. A null user callback becomes a null native
        /// callback.
        /// </summary>
        public void RayCast(Vector3 p0, Vector3 p1, RayCastPrefilterEvent prefilter, RayCastFilterEvent filter, object userData)
        {
            //store user callback
            m_WorldRayPrefilter = prefilter;
            m_WorldRayFilter = filter;
            RayCastUserData = userData;
            //cast prefilter callback
            NewtonAPI.NewtonWorldRayPrefilterCallback p1Handler;
            if (prefilter != null)
                p1Handler = new NewtonAPI.NewtonWorldRayPrefilterCallback(RayPrefilterHandler);
            else
                p1Handler = null;
            //cast filter callback
            NewtonAPI.NewtonWorldRayFilterCallback f1Handler;
            if (filter != null)
                f1Handler = new NewtonAPI.NewtonWorldRayFilterCallback(RayFilterHandler);
            else
                f1Handler = null;
            // intern cast
            NewtonAPI.NewtonWorldRayCast(Handle, ref p0, ref p1, f1Handler, IntPtr.Zero, p1Handler);
        }

        /// <summary>
        /// Turns the user's bool into the engine's uint through NGDUtilities.BoolToUInt; the native
        /// userData argument is not used.
        /// </summary>
        uint RayPrefilterHandler(IntPtr newtonBody, IntPtr newtonCollision, IntPtr userData)
        {
            return NGDUtilities.BoolToUInt(
                m_WorldRayPrefilter(NGDBody.InstanceOf(newtonBody), NGDCollisionBase.InstanceOf(newtonCollision), RayCastUserData));
        }
        /// <summary>
        /// The hit normal is passed to the user by value, and the user's float result goes straight
        /// back to the engine.
        /// </summary>
        float RayFilterHandler(IntPtr newtonBody, ref Vector3 hitNormal, int collisionID, IntPtr userData, float intersectParam)
        {
            return m_WorldRayFilter(NGDBody.InstanceOf(newtonBody), hitNormal, collisionID, intersectParam, RayCastUserData);
        }

        /// <summary>
        /// Managed form of one convex-cast hit, with the hit body resolved to its wrapper.
        /// </summary>
        public struct ConvexCastReturnInfo
        {
            public Vector3 m_point;
            public Vector3 m_normal;
            public float m_penetration;
            public float m_intersectionParam;
            public int m_contactID;
            public NGDBody m_hitBody;
        }

        /// <summary>
        /// The length of info caps how many hits the engine may report. Only the first hitCount
        /// entries are written and later ones keep their old contents. For example, with an info
        /// array of 4 and 2 hits, entries 0 and 1 are filled and 2 is returned. collision and info
        /// must not be null. m_WorldRayFilter is left as it is.
        /// </summary>
        public int ConvexCast(Matrix matrix, Vector3 target, NGDCollisionBase collision, ref float hitParam, object userData, RayCastPrefilterEvent prefilter, ref NGDWorld.ConvexCastReturnInfo[] info)
        {
            //store user callback
            m_WorldRayPrefilter = prefilter;
            RayCastUserData = userData;
            //cast prefilter callback
            NewtonAPI.NewtonWorldRayPrefilterCallback p1Handler;
            if (prefilter != null)
                p1Handler = new NewtonAPI.NewtonWorldRayPrefilterCallback(RayPrefilterHandler);
            else
                p1Handler = null;
            // prepare info structure for interop
            NewtonAPI.NewtonWorldConvexCastReturnInfo[] ci = new NewtonAPI.NewtonWorldConvexCastReturnInfo[info.Length];

            // intern cast
            int hitCount = NewtonAPI.NewtonWorldConvexCast(Handle, ref matrix, ref target, collision.Handle,
                ref hitParam, IntPtr.Zero, p1Handler, ci, ci.Length);
            //fill info structure
            for (int i = 0; i < hitCount; i++)
            {
                info[i].m_point = ci[i].m_point;
                info[i].m_normal = ci[i].m_normal;
                info[i].m_penetration = ci[i].m_penetration;
                info[i].m_intersectionParam = ci[i].m_intersectionParam;
                info[i].m_contactID = ci[i].m_contactID;
                info[i].m_hitBody = NGDBody.InstanceOf(ci[i].m_hitBody);
            }
            return hitCount;
        }

        /// <summary>
        /// Pair each call with UnlockCriticalSection.
        /// </summary>
        public void LockCriticalSection()
        {
            NewtonAPI.NewtonWorldCriticalSectionLock(Handle);
        }

        public void UnlockCriticalSection()
        {
            NewtonAPI.NewtonWorldCriticalSectionUnlock(Handle);
        }

        private NewtonAPI.NewtonBodyLeaveWorld m_BodyLeaveWorldHandler;
        /// <summary>
        /// Engine registration follows this list: set when it goes from empty to one handler,
        /// cleared when it goes back to empty.
        /// </summary>
        private event BodyLeaveWorldEvent m_OnBodyLeaveWorld;
        public delegate void BodyLeaveWorldEvent(NGDBody body, Int32 threadIndex);
        public event BodyLeaveWorldEvent OnBodyLeaveWorld
        {
            add
            {
                // Only the first subscriber registers the native callback.
                if (m_OnBodyLeaveWorld == null)
                    NewtonAPI.NewtonSetBodyLeaveWorldEvent(Handle, m_BodyLeaveWorldHandler);
                m_OnBodyLeaveWorld += value;
            }
            remove
            {
                m_OnBodyLeaveWorld -= value;
                // Removing the last subscriber unregisters the native callback.
                if (m_OnBodyLeaveWorld == null)
                    NewtonAPI.NewtonSetBodyLeaveWorldEvent(Handle, null);
            }
        }
        /// <summary>
        /// Bodies the cache does not know are not reported.
        /// </summary>
        void BodyLeaveWorldHandler(IntPtr handle, int threadIndex)
        {
            NGDBody body = NGDBody.InstanceOf(handle);
            if (body != null)
                m_OnBodyLeaveWorld.Invoke(body, threadIndex);
        }

        /// <summary>
        /// Uses only the island handle, not this world's handle; such handles come from
        /// OnIslandUpdate.
        /// </summary>
        public NGDBody IslandGetBody(IntPtr island, int bodyIndex)
        {
            IntPtr body = NewtonAPI.NewtonIslandGetBody(island, bodyIndex);
            return NGDBody.InstanceOf(body);
        }

        public void IslandGetBodyAABB(IntPtr island, int bodyIndex, ref Vector3 p0, ref Vector3 p1)
        {
            NewtonAPI.NewtonIslandGetBodyAABB(island, bodyIndex, ref p0, ref p1);
        }
        public Int32 Version
        {
            get
            {
                return NewtonAPI.NewtonWorldGetVersion(Handle);
            }
        }
        /// <summary>
        /// NewtonGetMemoryUsed takes no world handle.
        /// </summary>
        public Int32 MemoryUsed
        {
            get { return NewtonAPI.NewtonGetMemoryUsed(); }
        }

        /// <summary>
        /// Managed-only storage; separate from the native user data set in Initialize.
        /// </summary>
        public Object UserData
        {
            get
            {
                return m_userData;
            }
            set
            {
                m_userData = value;
            }
        }

        public Int32 ThreadsCount
        {
            get
            {
                return NewtonAPI.NewtonGetThreadsCount(Handle);
            }
            set
            {
                NewtonAPI.NewtonSetThreadsCount(Handle, value);
            }
        }

        public Int32 BodyCount
        {
            get
            {
                return NewtonAPI.NewtonGetBodyCount(Handle);
            }
        }

        public delegate UInt32 GetTickCountEvent();

        private NewtonAPI.NewtonGetTicksCountCallback m_GetTickCountHandler;
        private GetTickCountEvent m_OnGetTickCount;
        /// <summary>
        /// A user tick source for the engine's performance clock, registered and cleared on the
        /// same first/last rule as OnBodyLeaveWorld.
        /// </summary>
        public event GetTickCountEvent OnGetTickCount
        {
            add
            {
                if (m_OnGetTickCount == null)
                {
                    NewtonAPI.NewtonSetPerformanceClock(Handle, m_GetTickCountHandler);
                }
                m_OnGetTickCount += value;
            }
            remove
            {
                m_OnGetTickCount -= value;
                if (m_OnGetTickCount == null)
                {
                    NewtonAPI.NewtonSetPerformanceClock(Handle, null);
                }
            }
        }


        /// <summary>
        /// Returns 0 when there are no subscribers; with several, the last one's result is
        /// returned.
        /// </summary>
        UInt32 GetTicksCountHandler()
        {
            if (m_OnGetTickCount != null)
                return m_OnGetTickCount.Invoke();
            else
                return 0;
        }


        public delegate int IslandUpdateEvent(IntPtr islandHandle, int bodyCount);

        private NewtonAPI.NewtonIslandUpdate m_IslandUpdateHandler;
        private IslandUpdateEvent m_OnIslandUpdate;
        /// <summary>
        /// Registered and cleared with the engine on the same first/last rule.
        /// </summary>
        public event IslandUpdateEvent OnIslandUpdate
        {
            add
            {
                if (m_OnIslandUpdate == null)
                {
                    NewtonAPI.NewtonSetIslandUpdateEvent(Handle, m_IslandUpdateHandler);
                }
                m_OnIslandUpdate += value;
            }
            remove
            {
                m_OnIslandUpdate -= value;
                if (m_OnIslandUpdate == null)
                {
                    NewtonAPI.NewtonSetIslandUpdateEvent(Handle, null);
                }
            }
        }


        /// <summary>
        /// The result goes back to the engine; 0 when there are no subscribers.
        /// </summary>
        int IslandUpdateHandler(IntPtr islandHandle, int bodyCount)
        {
            if (m_OnIslandUpdate != null)
                return m_OnIslandUpdate.Invoke(islandHandle, bodyCount);
            else
                return 0;
        }
        /// <summary>
        /// The cache entry is removed before the native world is destroyed, so InstanceOf returns
        /// null for this handle from then on.
        /// </summary>
        protected override void ReleaseHandle(bool userInvoked)
        {
            Console.WriteLine("NGDWorld.ReleaseHandle()");
            cache.Remove(Handle);
            NewtonAPI.NewtonDestroy(Handle);
        }

        /// <summary>
        /// Values are cast to int and passed to NewtonSetFrictionModel.
        /// </summary>
        public enum FrictionModel : int
        {
            Exact = 0,
            Adaptive = 1,
        }

        /// <summary>
        /// Values are cast to int for NewtonSetPlatformArchitecture; the getter maps the engine's
        /// text back to these values.
        /// </summary>
        public enum PlatformArchitecture : int
        {
            LCD = 0,
            Enhanced = 1,
            Best = 2,
        }

        /// <summary>
        /// Only Exact and Adaptive are sent as their value; Linear is replaced by the limit given
        /// to SetSolverModel.
        /// </summary>
        public enum SolverModel : int
        {
            Exact = 0,
            Adaptive = 1,
            Linear = 2,
        }
    }
}
