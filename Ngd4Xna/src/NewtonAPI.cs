/*
 * Exposes the native Newton physics library to XNA code as one class of P/Invoke entry points,
 * shape-type and profiler constants, callback delegate types and interop structs. Callers create a
 * world with NewtonCreate, build collision shapes, wrap them in bodies or scene proxies, connect
 * bodies with joints, and advance the world with NewtonUpdate. Every later call takes back one of
 * the IntPtr handles returned earlier: a world, body, collision, joint, material, contact or mesh.
 * XNA Vector3, Vector4, Matrix, Quaternion and Plane values cross the boundary by ref as plain
 * floats, so their layouts are what native code reads. Native code calls back into managed code
 * only through the Cdecl delegates declared near the end.
 */
namespace Ngd4Xna
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Every member is a constant, a static extern or a nested type, so the class keeps no state of
    /// its own. All native objects live behind the IntPtr handles the caller holds and passes back
    /// in, and only those handles tie one call to the next.
    /// </summary>
    public class NewtonAPI
    {
        /// <summary>
        /// Major and minor numbers of the native API these signatures were written against.
        /// NewtonWorldGetVersion reads the version from the library actually loaded, so the two can
        /// be checked against each other at start-up.
        /// </summary>
        public const int NEWTON_MAJOR_VERSION = 2;
        public const int NEWTON_MINOR_VERSION = 0;
        /// <summary>
        /// Profiler entry ids for the performanceEntry argument of NewtonReadPerformanceTicks.
        /// Going by their names, 0 covers the whole world update, 1 to 3 split collision into broad
        /// and narrow phase, and 4 to 6 split dynamics into graph build and graph solve. They are
        /// int, so a caller casts them, for example (uint)NEWTON_PROFILER_DYNAMICS_UPDATE passes 4.
        /// </summary>
        public const int NEWTON_PROFILER_WORLD_UPDATE = 0;
        public const int NEWTON_PROFILER_COLLISION_UPDATE = 1;
        public const int NEWTON_PROFILER_COLLISION_UPDATE_BROAD_PHASE = 2;
        public const int NEWTON_PROFILER_COLLISION_UPDATE_NARROW_PHASE = 3;
        public const int NEWTON_PROFILER_DYNAMICS_UPDATE = 4;
        public const int NEWTON_PROFILER_DYNAMICS_CONSTRAINT_GRAPH = 5;
        public const int NEWTON_PROFILER_DYNAMICS_SOLVE_CONSTRAINT_GRAPH = 6;
        /// <summary>
        /// Shape-type codes numbered 0 to 12 with no gaps: one per primitive, then compound, convex
        /// hull, modifier, chamfer cylinder, tree, null, height field and scene. A switch over a
        /// shape's type code can use these names in place of raw numbers.
        /// </summary>
        public const int SERIALIZE_ID_BOX = 0;
        public const int SERIALIZE_ID_CONE = 1;
        public const int SERIALIZE_ID_SPHERE = 2;
        public const int SERIALIZE_ID_CAPSULE = 3;
        public const int SERIALIZE_ID_CYLINDER = 4;
        public const int SERIALIZE_ID_COMPOUND = 5;
        public const int SERIALIZE_ID_CONVEXHULL = 6;
        public const int SERIALIZE_ID_CONVEXMODIFIER = 7;
        public const int SERIALIZE_ID_CHAMFERCYLINDER = 8;
        public const int SERIALIZE_ID_TREE = 9;
        public const int SERIALIZE_ID_NULL = 10;
        public const int SERIALIZE_ID_HEIGHFIELD = 11;
        public const int SERIALIZE_ID_SCENE = 12;

        // World Creation and Destruction
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonCreate(NewtonAllocMemory malloc, NewtonFreeMemory mFree);

        /// <summary>
        /// The world handle must come from NewtonCreate. The alloc and free delegates given to
        /// NewtonCreate must stay referenced from managed code at least until this call returns,
        /// because native code still holds their function pointers until the world is gone.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonDestroy(IntPtr newtonWorld);

        /// <summary>
        /// Takes only the world handle, so any managed object that still holds a body pointer from
        /// this world must drop it after the call.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonDestroyAllBodies(IntPtr newtonWorld);

        /// <summary>
        /// Takes no world argument, so the figure it returns cannot be split between several worlds
        /// in one process.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonGetMemoryUsed();

        // World Simulation 
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonUpdate(IntPtr newtonWorld, float timestep);

        /// <summary>
        /// Takes only the world handle; like the other world calls here, it acts on the world
        /// object that handle names.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonInvalidateCache(IntPtr newtonWorld);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetSolverModel(IntPtr newtonWorld, int model);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetPlatformArchitecture(IntPtr newtonWorld, int mode);

        /// <summary>
        /// The StringBuilder is marshaled as an ANSI byte buffer whose size comes from its
        /// Capacity, and the text is copied back into the builder on return. The caller must
        /// therefore set a capacity large enough for the description before the call.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonGetPlatformArchitecture(IntPtr newtonWorld, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder description);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetMultiThreadSolverOnSingleIsland(IntPtr newtonWorld, int mode);

        /// <summary>
        /// Native code keeps this tick delegate and calls it later, during updates, not during this
        /// call. The delegate instance has to live in a field; a temporary one can be collected and
        /// leave the world calling a freed thunk.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetPerformanceClock(IntPtr newtonWorld, NewtonGetTicksCountCallback callback);

        /// <summary>
        /// thread selects which worker's counters to read, and performanceEntry is one of the
        /// NEWTON_PROFILER_* ids above. The ticks are those produced by the
        /// NewtonGetTicksCountCallback set with NewtonSetPerformanceClock.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint NewtonReadPerformanceTicks(IntPtr newtonWorld, uint thread, uint performanceEntry);

        /// <summary>
        /// Pair every lock with NewtonWorldCriticalSectionUnlock on the same world. Wrapping the
        /// guarded code in try/finally keeps an exception from leaving the section held, which
        /// would block the next thread that tries to enter it.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonWorldCriticalSectionLock(IntPtr newtonWorld);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonWorldCriticalSectionUnlock(IntPtr newtonWorld);

        /// <summary>
        /// The thread count set here is what the threadIndex arguments of the callbacks below range
        /// over. Callbacks that receive a threadIndex can therefore run on more than one thread at
        /// once once the count is above one.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetThreadsCount(IntPtr newtonWorld, int threads);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonGetThreadsCount(IntPtr newtonWorld);

        /// <summary>
        /// model is passed as a plain int, so any name for its values has to come from the caller;
        /// nothing in this class defines them.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetFrictionModel(IntPtr newtonWorld, int model);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetMinimumFrameRate(IntPtr newtonWorld, float frameRate);

        /// <summary>
        /// Native code keeps this delegate and fires it during updates for bodies that move outside
        /// the box given to NewtonSetWorldSize, passing the body and the worker threadIndex. It
        /// must stay referenced for the life of the world.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetBodyLeaveWorldEvent(IntPtr newtonWorld, NewtonBodyLeaveWorld callback);

        /// <summary>
        /// Both corners are inputs. ref is used only so the marshaler passes a pointer to the
        /// twelve bytes of each XNA Vector3, which holds exactly three floats, X, Y and Z.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetWorldSize(IntPtr newtonWorld, ref Vector3 minPoint, ref Vector3 maxPoint);

        /// <summary>
        /// The islandHandle and bodyCount this callback receives are the inputs for
        /// NewtonIslandGetBody and NewtonIslandGetBodyAABB, with bodyIndex from 0 to bodyCount - 1.
        /// Those handles are only meaningful while the callback runs.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonSetIslandUpdateEvent(IntPtr newtonWorld, NewtonIslandUpdate islandUpdate);

        /// <summary>
        /// Both iterator delegates are called during this call only, once per joint or per body
        /// inside the box p0..p1. Unlike the stored callbacks, a delegate created just for the call
        /// is enough here, provided it is kept in a local until the call returns.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonWorldForEachJointDo(IntPtr newtonWorld, NewtonJointIterator callback);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonWorldForEachBodyInAABBDo(IntPtr newtonWorld, ref Vector3 p0, ref Vector3 p1, NewtonBodyIterator callback);

        /// <summary>
        /// The value is an opaque pointer-sized slot. A managed object cannot be stored in it
        /// directly; it has to go through something like GCHandle.ToIntPtr and be recovered with
        /// GCHandle.FromIntPtr.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonWorldSetUserData(IntPtr newtonWorld, IntPtr userData);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonWorldGetUserData(IntPtr newtonWorld);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonWorldGetVersion(IntPtr newtonWorld);

        /// <summary>
        /// Casts the segment p0 to p1 against the world. The prefilter gets each candidate body and
        /// shape first, and the filter gets each hit with its normal, collision id and
        /// intersectParam, the hit's position along the segment. userData is passed unchanged to
        /// both. Both delegates are used only while the call runs.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonWorldRayCast(IntPtr newtonWorld, ref Vector3 p0, ref Vector3 p1, NewtonWorldRayFilterCallback worldRayFilterCallback, IntPtr userData, NewtonWorldRayPrefilterCallback worldRayPrefilterCallback);

        /// <summary>
        /// Sweeps shape from the pose in matrix toward target and reports the reached fraction
        /// through hitParam. info is an array of a blittable struct, so it is pinned and written in
        /// place. Native code only learns maxContactsCount as its bound, so info.Length must be at
        /// least that; for example, a capacity of 8 needs new NewtonWorldConvexCastReturnInfo[8].
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonWorldConvexCast(IntPtr newtonWorld, ref Matrix matrix, ref Vector3 target, IntPtr shape, ref float hitParam, IntPtr userData, NewtonWorldRayPrefilterCallback prefilter, [Out] NewtonWorldConvexCastReturnInfo[] info, int maxContactsCount);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonGetBodyCount(IntPtr newtonWorld);

        /// <summary>
        /// Only valid with the islandHandle and an index below the bodyCount that
        /// NewtonIslandUpdate supplied.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonIslandGetBody(IntPtr island, int bodyIndex);

        /// <summary>
        /// Writes the two corners of the body's box into p0 and p1. They are passed by ref, so the
        /// caller's variables must be assigned first, and any values they held are replaced.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonIslandGetBodyAABB(IntPtr island, int bodyIndex, ref Vector3 p0, ref Vector3 p1);

        /// <summary>
        /// Each call returns a new int group id. Material settings below are addressed by a pair of
        /// such ids (id0, id1), and NewtonBodySetMaterialGroupID places a body in one group.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern int NewtonMaterialCreateGroupID(IntPtr newtonWorld);

        [DllImport("Newton.dll")]
        public static extern int NewtonMaterialGetDefaultGroupID(IntPtr newtonWorld);

        /// <summary>
        /// Group ids obtained earlier should not be used in material calls after this, since the
        /// groups they named are gone.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialDestroyAllGroupID(IntPtr newtonWorld);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonMaterialGetUserData(IntPtr newtonWorld, int id0, int id1);

        /// <summary>
        /// The id0/id1 pair selects the material pair whose default is changed. The setters that
        /// follow use the same addressing and differ only in which value they store.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetSurfaceThickness(IntPtr newtonWorld, int id0, int id1, float thickness);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContinuousCollisionMode(IntPtr newtonWorld, int id0, int id1, int state);

        /// <summary>
        /// aabbOverlap is called when two bodies' boxes first overlap and returns an int that
        /// decides whether the pair goes on to contact processing. process then receives the
        /// contact joint. Both carry a threadIndex, so managed state they share needs
        /// NewtonWorldCriticalSectionLock or other synchronisation. Both delegates are stored, so
        /// they must stay referenced.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetCollisionCallback(IntPtr newtonWorld, int id0, int id1, IntPtr userData, NewtonOnAABBOverlap aabbOverlap, NewtonContactProcess process);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetDefaultSoftness(IntPtr newtonWorld, int id0, int id1, float value);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetDefaultElasticity(IntPtr newtonWorld, int id0, int id1, float elasticCoef);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetDefaultCollidable(IntPtr newtonWorld, int id0, int id1, int state);

        /// <summary>
        /// Takes two coefficients per pair, a static one for surfaces at rest and a kinetic one for
        /// sliding.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetDefaultFriction(IntPtr newtonWorld, int id0, int id1, float staticFriction, float kineticFriction);

        /// <summary>
        /// To walk materials, start from NewtonWorldGetFirstMaterial and pass each result back into
        /// NewtonWorldGetNextMaterial.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonWorldGetFirstMaterial(IntPtr world);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonWorldGetNextMaterial(IntPtr world, IntPtr material);

        /// <summary>
        /// Bodies are walked the same way: NewtonWorldGetFirstBody, then NewtonWorldGetNextBody
        /// with the body just visited.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonWorldGetFirstBody(IntPtr world);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonWorldGetNextBody(IntPtr world, IntPtr curBody);

        /// <summary>
        /// The material handle for these per-contact calls comes from NewtonContactGetMaterial,
        /// reached through NewtonBodyGetFirstContactJoint and NewtonContactJointGetFirstContact.
        /// Its setters change only the contact that handle belongs to.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonMaterialGetMaterialPairUserData(IntPtr material);

        [DllImport("Newton.dll")]
        public static extern uint NewtonMaterialGetContactFaceAttribute(IntPtr material);

        /// <summary>
        /// Returns the same uint type that NewtonConvexCollisionSetUserID stores on a shape. That
        /// lets a contact be traced back to the sub-shape of the body that produced it.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern uint NewtonMaterialGetBodyCollisionID(IntPtr material, IntPtr body);

        [DllImport("Newton.dll")]
        public static extern float NewtonMaterialGetContactNormalSpeed(IntPtr material);

        /// <summary>
        /// Writes a single force vector into the caller's Vector3.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialGetContactForce(IntPtr material, ref Vector3 force);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialGetContactPositionAndNormal(IntPtr material, ref Vector3 position, ref Vector3 normal);

        /// <summary>
        /// Writes two tangent directions. The index argument of the tangent speed, friction and
        /// acceleration calls below selects one of them: 0 for direction0, 1 for direction1.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialGetContactTangentDirections(IntPtr material, ref Vector3 direction0, ref Vector3 direction1);

        [DllImport("Newton.dll")]
        public static extern float NewtonMaterialGetContactTangentSpeed(IntPtr material, int index);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContactSoftness(IntPtr material, float softness);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContactElasticity(IntPtr material, float restitution);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContactFrictionState(IntPtr material, int state, int index);

        /// <summary>
        /// Static and kinetic coefficients for a single tangent direction, chosen by index 0 or 1,
        /// rather than for the whole pair as in NewtonMaterialSetDefaultFriction.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContactFrictionCoef(IntPtr material, float staticFrictionCoef, float kineticFrictionCoef, int index);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContactNormalAcceleration(IntPtr material, float accel);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContactNormalDirection(IntPtr material, ref Vector3 directionVector);

        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialSetContactTangentAcceleration(IntPtr material, float accel, int index);

        /// <summary>
        /// Passes directionVector by ref; like the other contact setters, it changes only the
        /// contact this material handle belongs to.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMaterialContactRotateTangentDirections(IntPtr material, ref Vector3 directionVector);

        /// <summary>
        /// Creates a shape that has no geometry of its own.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateNull(IntPtr newtonWorld);

        /// <summary>
        /// The offset matrix is a float[16], matching the sixteen floats of a 4x4 matrix. It
        /// marshals as a pointer to its first element, and a null array reaches native code as a
        /// null pointer.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateSphere(IntPtr newtonWorld, float radiusX, float radiusY, float radiusZ, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] offsetMatrix);

        /// <summary>
        /// Binds the same native export a second time through EntryPoint, taking an XNA Matrix by
        /// ref. Matrix stores M11 to M44 in row order, the same as a float[16] filled row by row,
        /// so either overload can supply the offset. The other ...2 overloads below follow the same
        /// pattern.
        /// </summary>
        [DllImport("Newton.dll", EntryPoint = "NewtonCreateSphere")]
        public static extern IntPtr NewtonCreateSphere2(IntPtr newtonWorld, float radiusX, float radiusY, float radiusZ, ref Matrix offsetMatrix);

        /// <summary>
        /// The three sizes are the box's extents along X, Y and Z, before the offset matrix is
        /// applied.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateBox(IntPtr newtonWorld, float sizeX, float sizeY, float sizeZ, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] offsetMatrix);

        [DllImport("Newton.dll", EntryPoint = "NewtonCreateBox")]
        public static extern IntPtr NewtonCreateBox2(IntPtr newtonWorld, float sizeX, float sizeY, float sizeZ, ref Matrix offsetMatrix);

        /// <summary>
        /// Cone, capsule, cylinder and chamfer cylinder each take one radius and one height, plus
        /// the same float[16] or Matrix offset as the sphere.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateCone(IntPtr newtonWorld, float radius, float height, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] offsetMatrix);

        [DllImport("Newton.dll", EntryPoint = "NewtonCreateCone")]
        public static extern IntPtr NewtonCreateCone2(IntPtr newtonWorld, float radius, float height, ref Matrix offsetMatrix);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateCapsule(IntPtr newtonWorld, float radius, float height, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] offsetMatrix);

        [DllImport("Newton.dll", EntryPoint = "NewtonCreateCapsule")]
        public static extern IntPtr NewtonCreateCapsule2(IntPtr newtonWorld, float radius, float height, ref Matrix offsetMatrix);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateCylinder(IntPtr newtonWorld, float radius, float height, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] offsetMatrix);

        [DllImport("Newton.dll", EntryPoint = "NewtonCreateCylinder")]
        public static extern IntPtr NewtonCreateCylinder2(IntPtr newtonWorld, float radius, float height, ref Matrix offsetMatrix);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateChamferCylinder(IntPtr newtonWorld, float radius, float height, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] offsetMatrix);

        [DllImport("Newton.dll", EntryPoint = "NewtonCreateChamferCylinder")]
        public static extern IntPtr NewtonCreateChamferCylinder2(IntPtr newtonWorld, float radius, float height, ref Matrix offsetMatrix);

        /// <summary>
        /// vertexCloud is a blittable Vector3 array, so it is pinned and read in place.
        /// strideInBytes is the distance between points, which is 12 for packed Vector3. For the
        /// eight corners of a cube, pass count 8 and stride 12. tolerance is passed unchanged to
        /// native code.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateConvexHull(IntPtr newtonWorld, int count, Vector3[] vertexCloud, int strideInBytes, float tolerance, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] float[] offsetMatrix);

        [DllImport("Newton.dll", EntryPoint = "NewtonCreateConvexHull")]
        public static extern IntPtr NewtonCreateConvexHull2(IntPtr newtonWorld, int count, Vector3[] vertexCloud, int strideInBytes, float tolerance, ref Matrix offsetMatrix);

        /// <summary>
        /// Builds a hull from a NewtonMesh handle made by the mesh functions further down.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateConvexHullFromMesh(IntPtr newtonWorld, IntPtr mesh, float tolerance);

        /// <summary>
        /// Wraps an existing convex hull shape. The wrapper's extra transform is read and written
        /// with the two matrix calls that follow.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateConvexHullModifier(IntPtr newtonWorld, IntPtr convexHullCollision);

        [DllImport("Newton.dll")]
        public static extern void NewtonConvexHullModifierGetMatrix(IntPtr convexHullCollision, ref Matrix matrix);

        [DllImport("Newton.dll")]
        public static extern void NewtonConvexHullModifierSetMatrix(IntPtr convexHullCollision, ref Matrix matrix);

        /// <summary>
        /// The trigger flag is an int used as a boolean: 0 or non-zero both in and out.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern int NewtonCollisionIsTriggerVolume(IntPtr convexCollision);

        [DllImport("Newton.dll")]
        public static extern void NewtonCollisionSetAsTriggerVolume(IntPtr convexCollision, int trigger);

        /// <summary>
        /// Stores a uint id on the shape. The same value comes back through
        /// NewtonConvexCollisionGetUserID and, during contacts, through
        /// NewtonMaterialGetBodyCollisionID.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonConvexCollisionSetUserID(IntPtr convexCollision, uint id);

        [DllImport("Newton.dll")]
        public static extern uint NewtonConvexCollisionGetUserID(IntPtr convexCollision);

        [DllImport("Newton.dll")]
        public static extern float NewtonConvexCollisionCalculateVolume(IntPtr convexCollision);

        /// <summary>
        /// Both results are out parameters. The caller gets an inertia vector with one entry per
        /// principal axis and a centre point, without initialising either first.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonConvexCollisionCalculateInertialMatrix(IntPtr convexCollision, out Vector3 inertia, out Vector3 origin);

        [DllImport("Newton.dll")]
        public static extern void NewtonCollisionMakeUnique(IntPtr newtonWorld, IntPtr collision);

        /// <summary>
        /// Shapes are reference counted. Each NewtonAddCollisionReference must be balanced by a
        /// NewtonReleaseCollision, and NewtonCollisionGetInfo reports the current count in
        /// m_referenceCount.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonReleaseCollision(IntPtr newtonWorld, IntPtr collision);

        [DllImport("Newton.dll")]
        public static extern int NewtonAddCollisionReference(IntPtr collision);

        /// <summary>
        /// collisionPrimitiveArray is an IntPtr array of shape handles, pinned for the call, and
        /// count gives how many to read. For example, a body made of two boxes passes count 2 and
        /// an array holding both box handles.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateCompoundCollision(IntPtr newtonWorld, int count, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] collisionPrimitiveArray);

        /// <summary>
        /// concavity and maxShapeCount are passed to native code unchanged.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateCompoundCollisionFromMesh(IntPtr newtonWorld, IntPtr mesh, float concavity, int maxShapeCount);

        /// <summary>
        /// minBox and maxBox bound the user mesh. Five delegates carry its behaviour: collide, ray
        /// hit, destroy, info, and faces in a box. Native code keeps all five and calls them for as
        /// long as the shape exists, so each delegate must stay referenced until the destroy
        /// callback has run. That callback receives the same userData passed here.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateUserMeshCollision(IntPtr newtonWorld, ref Vector3 minBox, ref Vector3 maxBox, IntPtr userData, NewtonUserMeshCollisionCollideCallback collideCallback, NewtonUserMeshCollisionRayHitCallback rayHitCallback, NewtonUserMeshCollisionDestroyCallback destroyCallback, NewtonUserMeshCollisionGetCollisionInfo getInfoCallback, NewtonUserMeshCollisionGetFacesInAABB facesInAABBCallback);

        /// <summary>
        /// A scene collision holds many child shapes as proxies. Each one is added with
        /// NewtonSceneCollisionCreateProxy, positioned with NewtonSceneProxySetMatrix, and removed
        /// by passing both the scene and the proxy to NewtonSceneCollisionDestroyProxy.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateSceneCollision(IntPtr newtonWorld, float size);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonSceneCollisionCreateProxy(IntPtr scene, IntPtr collision);

        [DllImport("Newton.dll")]
        public static extern void NewtonSceneCollisionDestroyProxy(IntPtr scene, IntPtr proxy);

        [DllImport("Newton.dll")]
        public static extern void NewtonSceneProxySetMatrix(IntPtr proxy, ref Matrix matrix);

        [DllImport("Newton.dll")]
        public static extern void NewtonSceneProxyGetMatrix(IntPtr proxy, ref Matrix matrix);

        /// <summary>
        /// The deserialize delegate is called during this call to fill buffers, and serializeHandle
        /// is passed unchanged to every call, for example a GCHandle to a Stream.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateCollisionFromSerialization(IntPtr newtonWorld, NewtonDeserialize deserializeFunction, IntPtr serializeHandle);

        /// <summary>
        /// The write counterpart: the serialize delegate receives the shape's bytes in one or more
        /// chunks, each with the same serializeHandle, during this call only.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonCollisionSerialize(IntPtr collision, NewtonSerialize serializeFunction, IntPtr serializeHandle);

        /// <summary>
        /// Fills the explicit-layout record declared below. The type code is at 0x40, and the shape
        /// parameters start at 0x48.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonCollisionGetInfo(IntPtr collision, ref NewtonCollisionInfoRecord collisionInfo);

        /// <summary>
        /// ref short hands native code the address of one short, so a whole elevation map is passed
        /// as ref map[0] of a short array, which keeps the array pinned for the call. attributeMap
        /// is copied to a null-terminated ANSI byte string before the call.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateHeightFieldCollision(IntPtr newtonWorld, int width, int height, int gridsDiagonals, ref short elevationMap, [MarshalAs(UnmanagedType.LPStr)] string attributeMap, float horizontalScale, float verticalScale);

        /// <summary>
        /// Tree shapes are built between NewtonTreeCollisionBeginBuild and
        /// NewtonTreeCollisionEndBuild, with NewtonTreeCollisionAddFace called once per face in
        /// between.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonCreateTreeCollision(IntPtr newtonWorld);

        [DllImport("Newton.dll")]
        public static extern void NewtonTreeCollisionSetUserRayCastCallback(IntPtr treeCollision, NewtonCollisionTreeRayCastCallback rayHitCallback);

        [DllImport("Newton.dll")]
        public static extern void NewtonTreeCollisionBeginBuild(IntPtr treeCollision);

        /// <summary>
        /// SizeConst 9 matches one triangle: three vertices of three floats. For a triangle, pass
        /// vertexCount 3 and strideInBytes 12. faceAttribute is an int stored with the face and
        /// read back with NewtonTreeCollisionGetFaceAtribute.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonTreeCollisionAddFace(IntPtr treeCollision, int vertexCount, [MarshalAs(UnmanagedType.LPArray, SizeConst = 9)] float[] vertexPtr, int strideInBytes, int faceAttribute);

        /// <summary>
        /// optimize is an int flag; it is the last call of a build begun with
        /// NewtonTreeCollisionBeginBuild.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonTreeCollisionEndBuild(IntPtr treeCollision, int optimize);

        [DllImport("Newton.dll")]
        public static extern int NewtonTreeCollisionGetFaceAtribute(IntPtr treeCollision, IntPtr faceIndexArray);

        [DllImport("Newton.dll")]
        public static extern void NewtonTreeCollisionSetFaceAtribute(IntPtr treeCollision, IntPtr faceIndexArray, int attribute);

        /// <summary>
        /// vertexArray receives a pointer owned by native code, together with its count and stride
        /// in bytes. indexList and faceAttribute point to caller buffers; maxIndexCount tells
        /// native code how many ints indexList can hold. Those buffers must be fixed or
        /// stack-allocated for the call.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern unsafe int NewtonTreeCollisionGetVertexListIndexListInAABB(IntPtr treeCollision, ref Vector3 p0, ref Vector3 p1, out float* vertexArray, out int vertexCount, out int vertexStrideInBytes, int* indexList, int maxIndexCount, int* faceAttribute);

        /// <summary>
        /// Native code keeps this delegate and calls it later, so it must stay referenced while the
        /// static shape can still report faces.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonStaticCollisionSetDebugCallback(IntPtr staticCollision, NewtonTreeCollisionCallback userCallback);

        /// <summary>
        /// The point and the shape's matrix are inputs; contact and normal receive the result.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern int NewtonCollisionPointDistance(IntPtr newtonWorld, ref Vector3 point, IntPtr collision, ref Matrix matrix, ref Vector3 contact, ref Vector3 normal);

        [DllImport("Newton.dll")]
        public static extern int NewtonCollisionClosestPoint(IntPtr newtonWorld, IntPtr collisionA, ref Matrix matrixA, IntPtr pCollisionB, ref Matrix matrixB, ref Vector3 contactA, ref Vector3 contactB, ref Vector3 normalAB);

        /// <summary>
        /// The three [Out] arrays use SizeParamIndex 1, which is pMaxSize, so each must hold at
        /// least pMaxSize elements. For example, pMaxSize 4 needs four contacts, four normals and
        /// four penetration depths.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern int NewtonCollisionCollide(IntPtr newtonWorld, int pMaxSize, IntPtr pCollisionA, ref Matrix matrixA, IntPtr pCollisionB, ref Matrix matrixB, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] [Out] Vector3[] contacts, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] [Out] Vector3[] normals, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] [Out] float[] penetration);

        /// <summary>
        /// Same array rule as NewtonCollisionCollide, with maxSize at index 1. Each shape also gets
        /// a linear velocity and an angular velocity, and pTimeOfImpact is written back through
        /// ref.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern int NewtonCollisionCollideContinue(IntPtr newtonWorld, int maxSize, float timestamp, IntPtr collisionA, ref Matrix matrixA, ref Vector3 velocA, ref Vector3 omegaA, IntPtr collisionB, ref Matrix matrixB, ref Vector3 velocB, ref Vector3 omegaB, ref float pTimeOfImpact, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] [Out] Vector3[] contacts, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] [Out] Vector3[] normals, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] [Out] float[] penetration);

        [DllImport("Newton.dll")]
        public static extern void NewtonCollisionSupportVertex(IntPtr collision, ref Vector3 dir, ref Vector3 vertex);

        /// <summary>
        /// Returns a float for the hit, and writes the surface normal and the face attribute into
        /// the two ref arguments.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern float NewtonCollisionRayCast(IntPtr collision, ref Vector3 p0, ref Vector3 p1, ref Vector3 normals, ref int attribute);

        /// <summary>
        /// p0 and p1 are out parameters, so the caller need not assign them first. They receive the
        /// box of the shape as placed by matrix.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonCollisionCalculateAABB(IntPtr collision, ref Matrix matrix, out Vector3 p0, out Vector3 p1);

        /// <summary>
        /// The polygon iterator is called during this call only, once per face, with userData
        /// passed unchanged.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonCollisionForEachPolygonDo(IntPtr collision, ref Matrix matrix, NewtonCollisionIterator callback, IntPtr userData);

        /// <summary>
        /// Converts between a matrix and three Euler angles. The two calls take their arguments in
        /// opposite order: matrix first when reading angles, angles first when writing a matrix.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonGetEulerAngle(ref Matrix matrix, ref Vector3 eulerAngles);

        [DllImport("Newton.dll")]
        public static extern void NewtonSetEulerAngle(ref Vector3 eulerAngles, ref Matrix matrix);

        /// <summary>
        /// Pure function of its five floats, with no handle argument, so it can be called from
        /// anywhere.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern float NewtonCalculateSpringDamperAcceleration(float dt, float ks, float x, float kd, float s);

        // Body Manipulation 
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonCreateBody(IntPtr newtonWorld, IntPtr collision);

        /// <summary>
        /// Takes both the world and the body handle. Stored user data or callbacks tied to the body
        /// are the caller's to release.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonDestroyBody(IntPtr newtonWorld, IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyAddForce(IntPtr newtonBody, ref Vector3 force);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyAddTorque(IntPtr newtonBody, ref Vector3 torque);

        /// <summary>
        /// Given the time step and a desired velocity, writes the force needed to reach it into
        /// forceOut.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyCalculateInverseDynamicsForce(IntPtr body, float timestep, ref Vector3 desiredVeloc, ref Vector3 forceOut);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetMatrix(IntPtr newtonBody, ref Matrix matrix);

        /// <summary>
        /// Same matrix argument as NewtonBodySetMatrix; as its name says, the recursive variant
        /// reaches beyond the single body.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetMatrixRecursive(IntPtr newtonBody, ref Matrix matrix);

        /// <summary>
        /// Mass plus three principal inertia values. NewtonConvexCollisionCalculateInertialMatrix
        /// can supply the three inertia values from the body's shape.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetMassMatrix(IntPtr body, float mass, float Ixx, float Iyy, float Izz);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetMaterialGroupID(IntPtr newtonBody, int id);

        /// <summary>
        /// The setter takes a uint state while NewtonBodyGetContinuousCollisionMode returns an int,
        /// so round-tripping a value needs a cast.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetContinuousCollisionMode(IntPtr newtonBody, uint state);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetJointRecursiveCollision(IntPtr newtonBody, uint state);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetOmega(IntPtr newtonBody, ref Vector3 omega);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetVelocity(IntPtr newtonBody, ref Vector3 velocity);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetForce(IntPtr newtonBody, ref Vector3 force);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetTorque(IntPtr newtonBody, ref Vector3 torque);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetCentreOfMass(IntPtr pNewtonBody, ref Vector3 com);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetLinearDamping(IntPtr pNewtonBody, float linearDamp);

        /// <summary>
        /// Angular damping is a Vector3, one value per axis, while linear damping in
        /// NewtonBodySetLinearDamping is a single float.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetAngularDamping(IntPtr newtonBody, ref Vector3 angularDamp);

        /// <summary>
        /// Same opaque slot rules as the world user data: a managed object needs a GCHandle to be
        /// stored here and recovered with NewtonBodyGetUserData.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetUserData(IntPtr newtonBody, IntPtr userData);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetCollision(IntPtr newtonBody, IntPtr collision);

        /// <summary>
        /// Sleep and freeze state are ints used as flags, read and written in separate get and set
        /// calls.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonBodyGetSleepState(IntPtr body);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonBodyGetAutoSleep(IntPtr body);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetAutoSleep(IntPtr body, int state);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonBodyGetFreezeState(IntPtr body);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetFreezeState(IntPtr body, int state);

        /// <summary>
        /// The transform, destructor and force-and-torque delegates are stored on the body and
        /// called during later updates, not during these calls. Each must be held in a field for as
        /// long as the body exists.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetTransformCallback(IntPtr newtonBody, NewtonSetTransform callback);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetDestructorCallback(IntPtr newtonBody, NewtonBodyDestructor callback);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodySetForceAndTorqueCallback(IntPtr newtonBody, NewtonApplyForceAndTorque callback);

        /// <summary>
        /// The native function pointer is wrapped by the marshaler into a NewtonApplyForceAndTorque
        /// delegate.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern NewtonApplyForceAndTorque NewtonBodyGetForceAndTorqueCallback(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonBodyGetUserData(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonBodyGetWorld(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonBodyGetCollision(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonBodyGetMaterialGroupID(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonBodyGetContinuousCollisionMode(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonBodyGetJointRecursiveCollision(IntPtr newtonBody);

        /// <summary>
        /// Matrix and Quaternion are written through ref, so the caller passes its own variables to
        /// receive the body's current pose.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetMatrix(IntPtr newtonBody, ref Matrix matrix);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetRotation(IntPtr newtonBody, ref Quaternion rotation);

        /// <summary>
        /// Four out floats: the mass and the three principal inertia values set with
        /// NewtonBodySetMassMatrix. NewtonBodyGetInvMass returns their inverses in the same order.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetMassMatrix(IntPtr newtonBody, out float mass, out float Ixx, out float Iyy, out float Izz);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetInvMass(IntPtr newtonBody, out float invMass, out float invIxx, out float invIyy, out float invIzz);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetOmega(IntPtr newtonBody, ref Vector3 vector);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetVelocity(IntPtr newtonBody, ref Vector3 vector);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetForce(IntPtr newtonBody, ref Vector3 vector);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetTorque(IntPtr newtonBody, ref Vector3 vector);

        /// <summary>
        /// Reads the force and torque accumulated so far, as opposed to NewtonBodyGetForce and
        /// NewtonBodyGetTorque.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetForceAcc(IntPtr newtonBody, ref Vector3 vector);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetTorqueAcc(IntPtr newtonBody, ref Vector3 vector);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetCentreOfMass(IntPtr newtonBody, ref Vector3 com);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern float NewtonBodyGetLinearDamping(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetAngularDamping(IntPtr newtonBody, ref Vector3 vector);

        /// <summary>
        /// Both corners are out parameters, so uninitialised Vector3 locals are enough.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyGetAABB(IntPtr newtonBody, out Vector3 p0, out Vector3 p1);

        /// <summary>
        /// Joints of a body are walked by passing each returned joint back into
        /// NewtonBodyGetNextJoint.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonBodyGetFirstJoint(IntPtr newtonBody);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonBodyGetNextJoint(IntPtr newtonBody, IntPtr joint);

        /// <summary>
        /// Contact traversal goes body → contact joint → contact → material. Contact joints come
        /// from the First/Next pair here, contacts from NewtonContactJointGetFirstContact and
        /// NewtonContactJointGetNextContact, and the per-contact material from
        /// NewtonContactGetMaterial.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonBodyGetFirstContactJoint(IntPtr body);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonBodyGetNextContactJoint(IntPtr body, IntPtr contactJoint);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonContactJointGetFirstContact(IntPtr contactJoint);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonContactJointGetNextContact(IntPtr contactJoint, IntPtr contact);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NewtonContactJointGetContactCount(IntPtr contactJoint);

        /// <summary>
        /// When removing contacts while walking them, read the next handle with
        /// NewtonContactJointGetNextContact before removing the current one. The removed handle
        /// should not be passed on afterwards.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonContactJointRemoveContact(IntPtr contactJoint, IntPtr contact);

        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr NewtonContactGetMaterial(IntPtr contact);

        /// <summary>
        /// The buoyancy-plane delegate is given each collisionID, pContext unchanged, and the
        /// body's global matrix. It writes the fluid surface into globalSpacePlane, an XNA Plane of
        /// normal plus distance, and returns an int.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyAddBuoyancyForce(IntPtr newtonBody, float fluidDensity, float fluidLinearViscosity, float fluidAngularViscosity, ref Vector3 gravityVector, NewtonGetBuoyancyPlane buoyancyPlane, IntPtr pContext);

        /// <summary>
        /// Both vectors are ref inputs: a change of velocity and the world point where it applies.
        /// </summary>
        [DllImport("Newton.dll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void NewtonBodyAddImpulse(IntPtr newtonBody, ref Vector3 pointDeltaVelocity, ref Vector3 pointPosition);

        // Joints 

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonJointGetUserData(IntPtr joint);

        /// <summary>
        /// Same opaque slot rules as body user data, but on a joint handle.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonJointSetUserData(IntPtr joint, IntPtr userData);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonJointGetBody0(IntPtr joint);

        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonJointGetBody1(IntPtr joint);

        /// <summary>
        /// Fills NewtonJointRecord. That struct contains by-value arrays, so the marshaler copies
        /// the whole record out and back rather than pinning it.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonJointGetInfo(IntPtr joint, ref NewtonJointRecord info);

        /// <summary>
        /// The collision state is an int flag, read and written with the pair of calls here.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern int NewtonJointGetCollisionState(IntPtr joint);

        [DllImport("Newton.dll")]
        public static extern void NewtonJointSetCollisionState(IntPtr joint, int state);

        [DllImport("Newton.dll")]
        public static extern float NewtonJointGetStiffness(IntPtr joint);

        [DllImport("Newton.dll")]
        public static extern void NewtonJointSetStiffness(IntPtr joint, float stiffness);

        [DllImport("Newton.dll")]
        public static extern void NewtonDestroyJoint(IntPtr newtonWorld, IntPtr joint);

        /// <summary>
        /// Native code keeps the destructor delegate and calls it when the joint is destroyed, so
        /// it must stay referenced until then.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonJointSetDestructor(IntPtr joint, NewtonConstraintDestructor destructor);

        /// <summary>
        /// Each built-in joint takes a child body and a parent body plus pivot data in world
        /// coordinates. The create call returns the joint handle used by its Get and Set functions.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonConstraintCreateBall(IntPtr newtonWorld, ref Vector3 pivotPoint, IntPtr childBody, IntPtr parentBody);

        /// <summary>
        /// Native code keeps this callback and calls it with the time step during updates, so it
        /// must stay referenced while the joint exists.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonBallSetUserCallback(IntPtr newtonBall, NewtonBallCallback callback);

        [DllImport("Newton.dll")]
        public static extern void NewtonBallGetJointAngle(IntPtr newtonBall, ref Vector3 angle);

        [DllImport("Newton.dll")]
        public static extern void NewtonBallGetJointOmega(IntPtr newtonBall, ref Vector3 omega);

        [DllImport("Newton.dll")]
        public static extern void NewtonBallGetJointForce(IntPtr newtonBall, ref Vector3 force);

        /// <summary>
        /// pin sets the cone's axis; maxConeAngle and maxTwistAngle limit swing around that axis
        /// and twist about it.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonBallSetConeLimits(IntPtr newtonBall, ref Vector3 pin, float maxConeAngle, float maxTwistAngle);

        /// <summary>
        /// The hinge callback receives a NewtonHingeSliderUpdateDesc by ref and returns a uint.
        /// NewtonHingeCalculateStopAlpha needs that same desc plus a target angle, so it can only
        /// be used inside the callback.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonConstraintCreateHinge(IntPtr newtonWorld, ref Vector3 pivotPoint, ref Vector3 pinDir, IntPtr childBody, IntPtr parentBody);

        [DllImport("Newton.dll")]
        public static extern void NewtonHingeSetUserCallback(IntPtr hinge, NewtonHingeCallback callback);

        [DllImport("Newton.dll")]
        public static extern float NewtonHingeGetJointAngle(IntPtr hinge);

        [DllImport("Newton.dll")]
        public static extern float NewtonHingeGetJointOmega(IntPtr hinge);

        [DllImport("Newton.dll")]
        public static extern void NewtonHingeGetJointForce(IntPtr hinge, ref Vector3 force);

        [DllImport("Newton.dll")]
        public static extern float NewtonHingeCalculateStopAlpha(IntPtr hinge, ref NewtonHingeSliderUpdateDesc desc, float angle);

        /// <summary>
        /// The slider follows the hinge pattern, with a position in place of an angle:
        /// NewtonSliderCalculateStopAccel takes the callback's desc and a target position.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonConstraintCreateSlider(IntPtr newtonWorld, ref Vector3 pivotPoint, ref Vector3 pinDir, IntPtr childBody, IntPtr parentBody);

        [DllImport("Newton.dll")]
        public static extern void NewtonSliderSetUserCallback(IntPtr slider, NewtonSliderCallback callback);

        [DllImport("Newton.dll")]
        public static extern float NewtonSliderGetJointPosit(IntPtr slider);

        [DllImport("Newton.dll")]
        public static extern float NewtonSliderGetJointVeloc(IntPtr slider);

        [DllImport("Newton.dll")]
        public static extern void NewtonSliderGetJointForce(IntPtr slider, ref Vector3 force);

        [DllImport("Newton.dll")]
        public static extern float NewtonSliderCalculateStopAccel(IntPtr slider, ref NewtonHingeSliderUpdateDesc desc, float position);

        /// <summary>
        /// The corkscrew combines both: it reports position and angle with their rates, and has one
        /// stop helper for the angle and one for the position, each taking the callback's desc.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonConstraintCreateCorkscrew(IntPtr newtonWorld, ref Vector3 pivotPoint, ref Vector3 pinDir, IntPtr childBody, IntPtr parentBody);

        [DllImport("Newton.dll")]
        public static extern void NewtonCorkscrewSetUserCallback(IntPtr corkscrew, NewtonCorkscrewCallback callback);

        [DllImport("Newton.dll")]
        public static extern float NewtonCorkscrewGetJointPosit(IntPtr corkscrew);

        [DllImport("Newton.dll")]
        public static extern float NewtonCorkscrewGetJointAngle(IntPtr corkscrew);

        [DllImport("Newton.dll")]
        public static extern float NewtonCorkscrewGetJointVeloc(IntPtr corkscrew);

        [DllImport("Newton.dll")]
        public static extern float NewtonCorkscrewGetJointOmega(IntPtr corkscrew);

        [DllImport("Newton.dll")]
        public static extern void NewtonCorkscrewGetJointForce(IntPtr corkscrew, ref Vector3 force);

        [DllImport("Newton.dll")]
        public static extern float NewtonCorkscrewCalculateStopAlpha(IntPtr corkscrew, ref NewtonHingeSliderUpdateDesc desc, float angle);

        [DllImport("Newton.dll")]
        public static extern float NewtonCorkscrewCalculateStopAccel(IntPtr corkscrew, ref NewtonHingeSliderUpdateDesc desc, float position);

        /// <summary>
        /// The universal joint has two pins; the 0 and 1 suffixes on its angle, omega and stop
        /// functions match pinDir0 and pinDir1.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonConstraintCreateUniversal(IntPtr newtonWorld, ref Vector3 pivotPoint, ref Vector3 pinDir0, ref Vector3 pinDir1, IntPtr childBody, IntPtr parentBody);

        [DllImport("Newton.dll")]
        public static extern void NewtonUniversalSetUserCallback(IntPtr universal, NewtonUniversalCallback callback);

        [DllImport("Newton.dll")]
        public static extern float NewtonUniversalGetJointAngle0(IntPtr universal);

        [DllImport("Newton.dll")]
        public static extern float NewtonUniversalGetJointAngle1(IntPtr universal);

        [DllImport("Newton.dll")]
        public static extern float NewtonUniversalGetJointOmega0(IntPtr universal);

        [DllImport("Newton.dll")]
        public static extern float NewtonUniversalGetJointOmega1(IntPtr universal);

        [DllImport("Newton.dll")]
        public static extern void NewtonUniversalGetJointForce(IntPtr universal, ref Vector3 force);

        [DllImport("Newton.dll")]
        public static extern float NewtonUniversalCalculateStopAlpha0(IntPtr universal, ref NewtonHingeSliderUpdateDesc desc, float angle);

        [DllImport("Newton.dll")]
        public static extern float NewtonUniversalCalculateStopAlpha1(IntPtr universal, ref NewtonHingeSliderUpdateDesc desc, float angle);

        /// <summary>
        /// Takes a single body and no parent. The pin can be read and changed later with
        /// NewtonUpVectorGetPin and NewtonUpVectorSetPin.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonConstraintCreateUpVector(IntPtr newtonWorld, ref Vector3 pinDir, IntPtr newtonBody);

        [DllImport("Newton.dll")]
        public static extern void NewtonUpVectorGetPin(IntPtr upVector, ref Vector3 pin);

        [DllImport("Newton.dll")]
        public static extern void NewtonUpVectorSetPin(IntPtr upVector, ref Vector3 pin);

        /// <summary>
        /// maxDOF bounds how many rows the joint may add. Native code keeps callback and getInfo
        /// and calls them during updates; callback adds rows through NewtonUserJointAdd...Row. Both
        /// delegates, and any feedback collector, must stay referenced while the joint exists.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonConstraintCreateUserJoint(IntPtr newtonWorld, int maxDOF, NewtonUserBilateralCallback callback, NewtonUserBilateralGetInfoCallBack getInfo, IntPtr childBody, IntPtr parentBody);

        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointSetFeedbackCollectorCallback(IntPtr joint, NewtonUserBilateralCallback getFeedback);

        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointAddLinearRow(IntPtr joint, ref Vector3 pivot0, ref Vector3 pivot1, ref Vector3 dir);

        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointAddAngularRow(IntPtr joint, float relativeAngle, ref Vector3 dir);

        /// <summary>
        /// Each jacobian is six floats per body, as the SizeConst on both arrays states.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointAddGeneralRow(IntPtr joint, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] float[] jacobian0, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] float[] jacobian1);

        /// <summary>
        /// The row setters take no row index, so they act on the row added most recently. Call them
        /// right after the matching Add...Row.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointSetRowMinimumFriction(IntPtr joint, float friction);

        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointSetRowMaximumFriction(IntPtr joint, float friction);

        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointSetRowAcceleration(IntPtr joint, float pAcceleration);

        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointSetRowSpringDamperAcceleration(IntPtr joint, float springK, float springD);

        [DllImport("Newton.dll")]
        public static extern void NewtonUserJointSetRowStiffness(IntPtr joint, float stiffness);

        /// <summary>
        /// row indexes rows in the order the callback added them, starting at 0.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern float NewtonUserJointGetRowForce(IntPtr joint, int row);

        // Mesh 
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonMeshCreate();

        /// <summary>
        /// Creates a mesh from an existing shape. Free it with NewtonMeshDestroy once no longer
        /// needed.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern IntPtr NewtonMeshCreateFromCollision(IntPtr collision);

        [DllImport("Newton.dll")]
        public static extern void NewtonMeshDestroy(IntPtr mesh);

        /// <summary>
        /// The angle is in radians, as the parameter name says.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMeshCalculateVertexNormals(IntPtr mesh, float angleInRadians);

        [DllImport("Newton.dll")]
        public static extern void NewtonMeshApplySphericalMapping(IntPtr mesh, int material);

        [DllImport("Newton.dll")]
        public static extern void NewtonMeshApplyBoxMapping(IntPtr mesh, int front, int side, int top);

        [DllImport("Newton.dll")]
        public static extern void NewtonMeshApplyCylindricalMapping(IntPtr mesh, int cylinderMaterial, int capMaterial);

        /// <summary>
        /// meshOut points to a caller buffer of at least maxMeshCount IntPtr slots, for example an
        /// IntPtr* from stackalloc IntPtr[2] with maxMeshCount 2.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern unsafe int NewtonMeshPlaneClip(IntPtr mesh, ref Plane plane, ref Matrix textureProjectionMatrix, IntPtr* meshOut, int maxMeshCount, int capMaterial);

        /// <summary>
        /// Faces are added between NewtonMeshBeginFace and NewtonMeshEndFace. Each
        /// NewtonMeshAddFace takes a Vector3 array pinned for the call and a stride of 12 when the
        /// vertices are packed.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern void NewtonMeshBeginFace(IntPtr mesh);

        [DllImport("Newton.dll")]
        public static extern void NewtonMeshAddFace(IntPtr mesh, int vertexCount, Vector3[] vertex, int strideInBytes, int materialIndex);

        [DllImport("Newton.dll")]
        public static extern void NewtonMeshEndFace(IntPtr mesh);

        [DllImport("Newton.dll")]
        public static extern int NewtonMeshGetVertexCount(IntPtr mesh);

        /// <summary>
        /// All three pointers must point to caller buffers fixed for the call. Strides are in
        /// bytes: 12 for packed Vector3 and 8 for packed Vector2.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern unsafe void NewtonMeshGetVertexStreams(IntPtr mesh, int vertexStrideInByte, Vector3* vertex, int normalStrideInByte, Vector3* normal, int uvStrideInByte, Vector2* uv);

        /// <summary>
        /// The indirect variant also fills index buffers and reports each stream's count through
        /// the out ints.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern unsafe void NewtonMeshGetIndirectVertexStreams(IntPtr mesh, int vertexStrideInByte, Vector3* vertex, int* vertexIndices, out int vertexCount, int normalStrideInByte, Vector3* normal, int* normalIndices, out int normalCount, int uvStrideInByte, Vector2* uv, int* uvIndices, out int uvCount);

        /// <summary>
        /// Materials are walked from NewtonMeshFirstMaterial through NewtonMeshNextMaterial. For
        /// each handle, NewtonMeshMaterialGetIndexCount gives the size of the buffer to pass to one
        /// of the two index-stream calls.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern int NewtonMeshFirstMaterial(IntPtr mesh);

        [DllImport("Newton.dll")]
        public static extern int NewtonMeshNextMaterial(IntPtr mesh, int materialHandle);

        [DllImport("Newton.dll")]
        public static extern int NewtonMeshMaterialGetMaterial(IntPtr mesh, int materialHandle);

        [DllImport("Newton.dll")]
        public static extern int NewtonMeshMaterialGetIndexCount(IntPtr mesh, int materialHandle);

        [DllImport("Newton.dll")]
        public static extern unsafe void NewtonMeshMaterialGetIndexStream(IntPtr mesh, int materialHandle, int* index);

        /// <summary>
        /// Same as NewtonMeshMaterialGetIndexStream but fills 16-bit indices, so the buffer holds
        /// shorts instead of ints.
        /// </summary>
        [DllImport("Newton.dll")]
        public static extern unsafe void NewtonMeshMaterialGetIndexStreamShort(IntPtr mesh, int materialHandle, short* index);

        // Structures

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr NewtonAllocMemory(int sizeInBytes);

        /// <summary>
        /// Every delegate here is declared Cdecl. When a managed method is handed to native code,
        /// the marshaler creates a function pointer with that convention, and the pointer is only
        /// valid while the delegate instance is still referenced.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public delegate void NewtonApplyForceAndTorque(IntPtr body, float timestep, int threadIndex);

        /// <summary>
        /// Called with the ball joint handle and the time step once set through
        /// NewtonBallSetUserCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonBallCallback(IntPtr ball, float timestep);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonBodyDestructor(IntPtr body);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonBodyIterator(IntPtr newtonBody);

        /// <summary>
        /// Receives the body and the worker threadIndex; it is the type stored by
        /// NewtonSetBodyLeaveWorldEvent.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonBodyLeaveWorld(IntPtr newtonBody, int threadIndex);

        /// <summary>
        /// Three sequential floats, the box extents. This struct is one of the views placed at
        /// offset 0x48 inside NewtonCollisionInfoRecord.
        /// </summary>
        public struct NewtonBoxParam
        {
            public float m_x;
            public float m_y;
            public float m_z;
        }

        /// <summary>
        /// The capsule view of the shape parameter block: two radii and a height.
        /// </summary>
        public struct NewtonCapsuleParam
        {
            public float m_r0;
            public float m_r1;
            public float m_height;
        }

        /// <summary>
        /// The chamfer cylinder view: one radius and a height.
        /// </summary>
        public struct NewtonChamferCylinderParam
        {
            public float m_r;
            public float m_height;
        }

        /// <summary>
        /// The explicit offsets set the whole layout. The 64-byte Matrix fills bytes 0 to 0x3F, the
        /// type code sits at 0x40 (64), and the reference count at 0x44 (68). Every shape-parameter
        /// field starts at 0x48 (72), so they overlay one another; only the one matching the type
        /// code is meaningful, and writing one overwrites the rest.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct NewtonCollisionInfoRecord
        {
            [FieldOffset(0)]
            public Matrix m_offsetMatrix;
            [FieldOffset(0x40)]
            public int m_collisionType;
            [FieldOffset(0x44)]
            public int m_referenceCount;
            [FieldOffset(0x48)]
            public NewtonBoxParam m_box;
            [FieldOffset(0x48)]
            public NewtonConeParam m_cone;
            [FieldOffset(0x48)]
            public NewtonSphereParam m_sphere;
            [FieldOffset(0x48)]
            public NewtonCapsuleParam m_capsule;
            [FieldOffset(0x48)]
            public NewtonCylinderParam m_cylinder;
            [FieldOffset(0x48)]
            public NewtonChamferCylinderParam m_chamferCylinder;
            [FieldOffset(0x48)]
            public NewtonCompoundCollisionParam m_compoundCollision;
            [FieldOffset(0x48)]
            public NewtonConvexHullModifierParam m_convexHullModifier;
            [FieldOffset(0x48)]
            public NewtonHeightFieldCollisionParam m_heightField;
            /// <summary>
            /// Raw float view of the same block. This Vector4 covers bytes 72 to 87, the next 88 to
            /// 103 and the next 104 to 119; single floats follow at 120 and at 0x88 = 136.
            /// </summary>
            [FieldOffset(0x48)]
            public Vector4 m_ParamArray72;
            [FieldOffset(0x58)]
            public Vector4 m_ParamArray88;
            [FieldOffset(0x68)]
            public Vector4 m_ParamArray104;
            [FieldOffset(120)]
            public float m_ParamArray120;
            [FieldOffset(0x88)]
            public float m_ParamArray136;
        }

        /// <summary>
        /// SizeParamIndex 1 points at vertexCount, so on each call the marshaler builds a managed
        /// Vector3 array of exactly that many elements. For a triangle that is a three-element
        /// array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonCollisionIterator(IntPtr userData, int vertexCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Vector3[] faceArray, int faceId);

        /// <summary>
        /// Receives one ray hit with its position along the ray, the normal by ref, the face id and
        /// userData.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonCollisionTreeRayCastCallback(float intersection, ref Vector3 normal, int faceId, IntPtr userData);

        /// <summary>
        /// Compound parameters: the child count and a pointer to the children. The field names are
        /// kept exactly as declared.
        /// </summary>
        public struct NewtonCompoundCollisionParam
        {
            public int m_chidrenCount;
            public IntPtr m_chidren;
        }

        /// <summary>
        /// Cone parameters: one radius and a height.
        /// </summary>
        public struct NewtonConeParam
        {
            public float m_r;
            public float m_height;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonConstraintDestructor(IntPtr joint);

        /// <summary>
        /// Receives the contact joint handle. From it, contacts and their materials are reached
        /// through NewtonContactJointGetFirstContact and NewtonContactGetMaterial.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonContactProcess(IntPtr contactJoint, float timestep, int threadIndex);

        /// <summary>
        /// Modifier parameters: a single pointer to the wrapped shape.
        /// </summary>
        public struct NewtonConvexHullModifierParam
        {
            public IntPtr m_chidren;
        }

        /// <summary>
        /// Receives the corkscrew handle and the desc by ref, and returns a uint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint NewtonCorkscrewCallback(IntPtr corkscrew, ref NewtonHingeSliderUpdateDesc desc);

        /// <summary>
        /// Cylinder parameters: two radii and a height.
        /// </summary>
        public struct NewtonCylinderParam
        {
            public float m_r0;
            public float m_r1;
            public float m_height;
        }

        /// <summary>
        /// buffer is a raw pointer to size bytes that the callback must fill from its source, for
        /// example by copying that many bytes read from a stream.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void NewtonDeserialize(IntPtr serializeHandle, byte* buffer, int size);

        /// <summary>
        /// Receives the pointer and byte size of a block handed out by NewtonAllocMemory.
        /// Marshal.AllocHGlobal in the alloc callback pairs with Marshal.FreeHGlobal here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonFreeMemory(IntPtr ptr, int sizeInBytes);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int NewtonGetBuoyancyPlane(int collisionID, IntPtr pContext, ref Matrix globalSpaceMatrix, ref Plane globalSpacePlane);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint NewtonGetTicksCountCallback();

        /// <summary>
        /// Height-field parameters: grid size, diagonal mode, scales, and pointers to the elevation
        /// and attribute data. The field names are kept as declared.
        /// </summary>
        public struct NewtonHeightFieldCollisionParam
        {
            public int m_width;
            public int m_height;
            public int m_gridsDiagonals;
            public float m_horizonalScale;
            public float m_verticalScale;
            public IntPtr m_elevation;
            public IntPtr m_atributes;
        }

        /// <summary>
        /// Receives the hinge handle and the desc by ref, and returns a uint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint NewtonHingeCallback(IntPtr hinge, ref NewtonHingeSliderUpdateDesc desc);

        /// <summary>
        /// Four sequential floats passed by ref to every hinge, slider, corkscrew and universal
        /// callback, and to their CalculateStop helpers. Because it travels by ref, changes a
        /// callback makes to it are seen by native code.
        /// </summary>
        public struct NewtonHingeSliderUpdateDesc
        {
            public float m_accel;
            public float m_minFriction;
            public float m_maxFriction;
            public float m_timestep;
        }

        /// <summary>
        /// Returns an int; the islandHandle and bodyCount it receives drive NewtonIslandGetBody.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int NewtonIslandUpdate(IntPtr islandHandle, int bodyCount);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonJointIterator(IntPtr newtonJoint);

        /// <summary>
        /// Sequential layout that mirrors the native record field by field. The two by-value arrays
        /// make it non-blittable, so every ref use copies the full record across.
        /// </summary>
        public struct NewtonJointRecord
        {
            /// <summary>
            /// The two attachment matrices, one for each body, in the native field sequence.
            /// </summary>
            public Matrix m_attachmenMatrix_0;
            public Matrix m_attachmenMatrix_1;
            public Vector3 m_minLinearDof;
            public Vector3 m_maxLinearDof;
            public Vector3 m_minAngularDof;
            public Vector3 m_maxAngularDof;
            public IntPtr m_attachBody_0;
            public IntPtr m_attachBody_1;
            /// <summary>
            /// 0x10 = 16 floats stored inline, which is 64 bytes, not a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
            public float[] m_extraParameters;
            public int m_bodiesCollisionOn;
            /// <summary>
            /// 0x20 = 32 elements. Under the struct's default ANSI character set, each char
            /// marshals as one byte, so the field takes 32 bytes inline.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x20)]
            public char[] m_discriptionType;
        }

        /// <summary>
        /// Receives the material, both bodies and the threadIndex; its int result is what
        /// NewtonMaterialSetCollisionCallback uses as the overlap decision.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int NewtonOnAABBOverlap(IntPtr material, IntPtr body0, IntPtr body1, int threadIndex);

        /// <summary>
        /// SizeParamIndex 2 points at size, so each call gets a new byte[] holding exactly size
        /// bytes copied from native memory, ready to write to the stream behind serializeHandle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonSerialize(IntPtr serializeHandle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int size);

        /// <summary>
        /// Receives the body's new matrix by ref along with the worker threadIndex. It is the type
        /// stored by NewtonBodySetTransformCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public delegate void NewtonSetTransform(IntPtr body, ref Matrix matrix, int threadIndex);

        /// <summary>
        /// Receives the slider handle and the desc by ref, and returns a uint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint NewtonSliderCallback(IntPtr slider, ref NewtonHingeSliderUpdateDesc desc);

        /// <summary>
        /// Sphere parameters: three radii, one per axis, matching the radiusX, radiusY and radiusZ
        /// of NewtonCreateSphere.
        /// </summary>
        public struct NewtonSphereParam
        {
            public float m_r0;
            public float m_r1;
            public float m_r2;
        }

        /// <summary>
        /// SizeParamIndex 3 points at vertexCount, so vertex arrives as a managed array of that
        /// many Vector3 values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonTreeCollisionCallback(IntPtr bodyWithTreeCollision, IntPtr body, int faceID, int vertexCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Vector3[] vertex, int vertexStrideInBytes);

        /// <summary>
        /// Receives the universal joint handle and the desc by ref, and returns a uint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint NewtonUniversalCallback(IntPtr universal, ref NewtonHingeSliderUpdateDesc desc);

        /// <summary>
        /// Receives the joint, time step and threadIndex. The row setters called from it act on the
        /// row added most recently.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonUserBilateralCallback(IntPtr userJoint, float timestep, int threadIndex);

        /// <summary>
        /// Receives a NewtonJointRecord by ref to fill in, with the same by-value array sizes, 16
        /// and 32, as the record declares.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonUserBilateralGetInfoCallBack(IntPtr userJoint, ref NewtonJointRecord info);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonUserMeshCollisionCollideCallback(ref NewtonUserMeshCollisionCollideDesc collideDescData);

        /// <summary>
        /// Passed by ref, so the callback can read the query box and write face data back. The
        /// pointer fields are raw addresses the garbage collector does not track, so any managed
        /// array they point to must stay pinned until native code has read it.
        /// </summary>
        public struct NewtonUserMeshCollisionCollideDesc
        {
            public Vector4 m_boxP0;
            public Vector4 m_boxP1;
            public int m_threadNumber;
            public int m_faceCount;
            public int m_vertexStrideInBytes;
            public IntPtr m_userData;
            /// <summary>
            /// m_vertex is read with m_vertexStrideInBytes between vertices; packed Vector3 data
            /// gives a stride of 12.
            /// </summary>
            public unsafe Vector3* m_vertex;
            public unsafe int* m_userAttribute;
            public unsafe int* m_faceIndexCount;
            public unsafe int* m_faceVertexIndex;
            public IntPtr m_objBody;
            public IntPtr m_polySoupBody;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonUserMeshCollisionDestroyCallback(IntPtr userData);

        /// <summary>
        /// Fills the same explicit-layout record that NewtonCollisionGetInfo returns, for a user
        /// mesh shape.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonUserMeshCollisionGetCollisionInfo(IntPtr userData, ref NewtonCollisionInfoRecord infoRecord);

        /// <summary>
        /// Receives both corners of the query box and userData; the remaining arguments are ref so
        /// the callback can return vertices, counts and indices.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NewtonUserMeshCollisionGetFacesInAABB(IntPtr userData, ref Vector3 p0, ref Vector3 p1, ref Vector3[] vertexArray, ref int vertexCount, ref int vertexStrideInBytes, ref int[] indexList, int maxIndexCount, ref int[] userDataList);

        /// <summary>
        /// Receives the ray description by ref and returns a float.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate float NewtonUserMeshCollisionRayHitCallback(ref NewtonUserMeshCollisionRayHitDesc lineDescData);

        /// <summary>
        /// Uses Vector4 corners, 16 bytes each, unlike the Vector3 used elsewhere. Because the
        /// struct is passed by ref, the normal and user id the callback writes reach native code.
        /// </summary>
        public struct NewtonUserMeshCollisionRayHitDesc
        {
            public Vector4 m_p0;
            public Vector4 m_p1;
            public Vector4 m_normalOut;
            public int m_userIdOut;
            public IntPtr m_userData;
        }

        /// <summary>
        /// Sequential and blittable: two Vector3 values, two floats, an int and an IntPtr. Arrays
        /// of it can be pinned, which is what lets NewtonWorldConvexCast write its results straight
        /// into the caller's array.
        /// </summary>
        public struct NewtonWorldConvexCastReturnInfo
        {
            public Vector3 m_point;
            public Vector3 m_normal;
            public float m_penetration;
            public float m_intersectionParam;
            public int m_contactID;
            public IntPtr m_hitBody;
        }

        /// <summary>
        /// Receives each ray hit with its body, normal, collision id, userData and intersectParam,
        /// and returns a float.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate float NewtonWorldRayFilterCallback(IntPtr newtonBody, ref Vector3 hitNormal, int collisionID, IntPtr userData, float intersectParam);

        /// <summary>
        /// Called before a body's shapes are tested, with the same userData as the ray cast; its
        /// uint result is the pre-filter decision.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint NewtonWorldRayPrefilterCallback(IntPtr newtonBody, IntPtr newtonCollision, IntPtr userData);
    }
}
