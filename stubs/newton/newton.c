/*
 * Newton.dll stand-in, written for this project: NOT the physics engine.
 *
 * The native engine the library binds (Ngd4Xna/src/NewtonAPI.cs) cannot be had here. This
 * file exports the functions the library calls, with the C signatures the binding declares, and
 * computes every answer from what the caller gave it: bodies integrate forces, contacts come from
 * overlapping bounding boxes, joints report the bodies' relative motion but do not hold them, and
 * what needs a constraint solver (joint and contact forces) is reported as zero.
 * Matrices are 16 floats, rows front, up, right, position; a point p maps to p * M.
 */
#define _GNU_SOURCE
#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include "vecmath.h"

#define EXPORT __attribute__((visibility("default")))
#define SLEEP_STEPS 10
#define SLEEP_SPEED2 1.0e-4f
#define ROUND_SIDES 12
#define REST_SPEED 0.5f

typedef void *(*NewtonAllocMemory)(int size);
typedef void (*NewtonFreeMemory)(void *ptr, int size);
typedef void (*NewtonApplyForceAndTorque)(void *body, float timestep, int threadIndex);
typedef void (*NewtonSetTransform)(void *body, const float *matrix, int threadIndex);
typedef void (*NewtonBodyDestructor)(void *body);
typedef void (*NewtonBodyIterator)(void *body);
typedef void (*NewtonJointIterator)(void *joint);
typedef void (*NewtonBodyLeaveWorld)(void *body, int threadIndex);
typedef int (*NewtonIslandUpdate)(void *island, int bodyCount);
typedef unsigned (*NewtonGetTicksCountCallback)(void);
typedef float (*NewtonWorldRayFilterCallback)(void *body, const float *normal, int collisionID, void *userData, float param);
typedef unsigned (*NewtonWorldRayPrefilterCallback)(void *body, void *collision, void *userData);
typedef int (*NewtonOnAABBOverlap)(void *material, void *body0, void *body1, int threadIndex);
typedef void (*NewtonContactProcess)(void *contactJoint, float timestep, int threadIndex);
typedef void (*NewtonCollisionIterator)(void *userData, int vertexCount, const float *faceArray, int faceId);
typedef int (*NewtonGetBuoyancyPlane)(int collisionID, void *context, const float *matrix, float *plane);
typedef void (*NewtonBallCallback)(void *ball, float timestep);
typedef struct { float m_accel, m_minFriction, m_maxFriction, m_timestep; } NewtonHingeSliderUpdateDesc;
typedef unsigned (*NewtonHingeCallback)(void *joint, NewtonHingeSliderUpdateDesc *desc);
typedef void (*NewtonUserBilateralCallback)(void *joint, float timestep, int threadIndex);


/* ---------------------------------------------------------------- small vector math */
static vec3 vload(const float *p) { return v3(p[0], p[1], p[2]); }
static void vstore(float *p, vec3 v) { p[0] = v.x; p[1] = v.y; p[2] = v.z; }
static float vget(vec3 a, int i) { return i == 0 ? a.x : (i == 1 ? a.y : a.z); }
static void vset(vec3 *a, int i, float s) { if (i == 0) a->x = s; else if (i == 1) a->y = s; else a->z = s; }
static vec3 vperp(vec3 n)
{
	vec3 a = fabsf(n.x) < 0.9f ? v3(1, 0, 0) : v3(0, 1, 0);
	return vnorm(vcross(n, a));
}

static vec3 munrotate(const float *m, vec3 v) { return v3(vdot(v, mrow(m, 0)), vdot(v, mrow(m, 1)), vdot(v, mrow(m, 2))); }
static vec3 mtransform(const float *m, vec3 p) { return vadd(mrotate(m, p), mrow(m, 3)); }
static vec3 muntransform(const float *m, vec3 p) { return munrotate(m, vsub(p, mrow(m, 3))); }
static void midentity(float *m) { memset(m, 0, 16 * sizeof(float)); m[0] = m[5] = m[10] = m[15] = 1.0f; }
static void mmul(const float *a, const float *b, float *out)
{
	float r[16];
	for (int i = 0; i < 4; i++)
		for (int j = 0; j < 4; j++)
			r[i * 4 + j] = a[i * 4] * b[j] + a[i * 4 + 1] * b[4 + j] + a[i * 4 + 2] * b[8 + j] + a[i * 4 + 3] * b[12 + j];
	memcpy(out, r, sizeof(r));
}
/* rotates the three rows of m about axis by angle, then makes them orthonormal again */
static void mturn(float *m, vec3 axis, float angle)
{
	for (int r = 0; r < 3; r++)
		msetrow(m, r, vturn(mrow(m, r), axis, angle));
	vec3 f = vnorm(mrow(m, 0));
	vec3 u = vnorm(vsub(mrow(m, 1), vscale(f, vdot(f, mrow(m, 1)))));
	msetrow(m, 0, f);
	msetrow(m, 1, u);
	msetrow(m, 2, vcross(f, u));
}

/* ---------------------------------------------------------------- memory */
typedef struct World World;
static long g_memoryUsed = 0;

static void *nalloc(World *w, size_t size);
static void nfree(World *w, void *p);

/* ---------------------------------------------------------------- objects */
enum { SHAPE_BOX = 0, SHAPE_CONE = 1, SHAPE_CYLINDER = 4, SHAPE_CHAMFER = 8, SHAPE_NULL = 10 };
enum { JOINT_BALL, JOINT_HINGE, JOINT_CORKSCREW, JOINT_UPVECTOR, JOINT_USER };

typedef struct Collision {
	World *world;
	struct Collision *prev, *next;
	int type, refCount;
	unsigned userID;
	float p0, p1, p2;	/* box: dx dy dz; round shapes: radius, height */
	float offset[16];
} Collision;

typedef struct Body {
	World *world;
	struct Body *prev, *next;
	Collision *collision;
	float matrix[16], stepStart[16];
	vec3 veloc, omega, force, torque, com, angularDamping;
	float mass, Ixx, Iyy, Izz, linearDamping;
	int group, autoSleep, sleeping, frozen, stillSteps, outside, island;
	unsigned continuous, jointRecursive;
	void *userData;
	NewtonBodyDestructor destructor;
	NewtonApplyForceAndTorque forceCallback;
	NewtonSetTransform transformCallback;
} Body;

typedef struct Row {
	vec3 pivot0, pivot1, dir;
	float angle, accel, minFriction, maxFriction;
	int angular;
} Row;

typedef struct Joint {
	World *world;
	struct Joint *prev, *next;
	int kind;
	Body *child, *parent;
	vec3 pivot, pin;	/* in world space at creation */
	float childStart[16], parentStart[16];
	float coneLimit, twistLimit;
	vec3 conePin;
	NewtonBallCallback ballCallback;
	NewtonHingeCallback hingeCallback;	/* hinge and corkscrew */
	NewtonUserBilateralCallback submit;
	int maxDOF, rowCount;
	Row *rows;
	void *userData;
} Joint;

typedef struct MaterialPair {
	int id0, id1;
	float softness, elasticity, staticFriction, kineticFriction, thickness;
	int collidable, continuous;
	void *userData;
	NewtonOnAABBOverlap overlap;
	NewtonContactProcess process;
	struct MaterialPair *next;
} MaterialPair;

/* one contact of one contact joint; the material handle is the contact itself */
typedef struct Contact {
	Body *body0, *body1;
	void *pairUserData;
	vec3 position, normal, tangent0, tangent1;
	float penetration, normalSpeed, tangentSpeed[2];
	float softness, elasticity, staticFriction[2], kineticFriction[2];
	int frictionOn[2];
	float normalAccel, tangentAccel[2];
	struct Contact *next;
} Contact;

typedef struct Island { Body **bodies; int count; } Island;

struct World {
	NewtonAllocMemory alloc;
	NewtonFreeMemory free;
	Body *firstBody, *lastBody;
	Joint *firstJoint, *lastJoint;
	Collision *collisions;
	MaterialPair *pairs;
	Contact *contacts;
	int bodyCount, solverModel, frictionModel, platform, threads, multiThreadIsland;
	float minFrameRate;
	vec3 worldMin, worldMax;
	void *userData;
	NewtonBodyLeaveWorld leaveWorld;
	NewtonIslandUpdate islandUpdate;
	NewtonGetTicksCountCallback clock;
	unsigned ticks[7];
	pthread_mutex_t lock;
};

static void *nalloc(World *w, size_t size)
{
	size_t total = size + 16;
	char *p = (w && w->alloc) ? (char *)w->alloc((int)total) : (char *)malloc(total);
	memset(p, 0, total);
	*(size_t *)p = total;
	g_memoryUsed += (long)total;
	return p + 16;
}

static void nfree(World *w, void *ptr)
{
	if (!ptr)
		return;
	char *p = (char *)ptr - 16;
	size_t total = *(size_t *)p;
	g_memoryUsed -= (long)total;
	if (w && w->free)
		w->free(p, (int)total);
	else
		free(p);
}

#define LINK(first, last, item) do { (item)->prev = (last); if (last) (last)->next = (item); else (first) = (item); (last) = (item); } while (0)
#define UNLINK(first, last, item) do { if ((item)->prev) (item)->prev->next = (item)->next; else (first) = (item)->next; \
	if ((item)->next) (item)->next->prev = (item)->prev; else (last) = (item)->prev; } while (0)

/* ---------------------------------------------------------------- world */
EXPORT void *NewtonCreate(NewtonAllocMemory allocFn, NewtonFreeMemory freeFn)
{
	World tmp;
	memset(&tmp, 0, sizeof(tmp));
	tmp.alloc = allocFn;
	tmp.free = freeFn;
	World *w = (World *)nalloc(&tmp, sizeof(World));
	w->alloc = allocFn;
	w->free = freeFn;
	w->minFrameRate = 60.0f;
	w->worldMin = v3(-100, -100, -100);
	w->worldMax = v3(100, 100, 100);
	w->platform = 2;
	w->threads = 1;
	pthread_mutexattr_t attr;
	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&w->lock, &attr);
	pthread_mutexattr_destroy(&attr);
	return w;
}

static void clearContacts(World *w)
{
	while (w->contacts) {
		Contact *c = w->contacts;
		w->contacts = c->next;
		nfree(w, c);
	}
}

static void destroyJoint(Joint *j)
{
	World *w = j->world;
	UNLINK(w->firstJoint, w->lastJoint, j);
	nfree(w, j->rows);
	nfree(w, j);
}

EXPORT void NewtonReleaseCollision(void *world, void *collision)
{
	Collision *c = (Collision *)collision;
	(void)world;
	if (--c->refCount > 0)
		return;
	World *w = c->world;
	if (c->prev) c->prev->next = c->next; else w->collisions = c->next;
	if (c->next) c->next->prev = c->prev;
	nfree(w, c);
}

EXPORT void NewtonDestroyBody(void *world, void *body)
{
	Body *b = (Body *)body;
	World *w = b->world;
	(void)world;
	if (b->destructor)
		b->destructor(b);
	for (Joint *j = w->firstJoint, *n; j; j = n) {
		n = j->next;
		if (j->child == b || j->parent == b)
			destroyJoint(j);
	}
	for (Contact **pc = &w->contacts; *pc;) {
		Contact *c = *pc;
		if (c->body0 == b || c->body1 == b) { *pc = c->next; nfree(w, c); }
		else pc = &c->next;
	}
	UNLINK(w->firstBody, w->lastBody, b);
	w->bodyCount--;
	NewtonReleaseCollision(w, b->collision);
	nfree(w, b);
}

EXPORT void NewtonDestroyAllBodies(void *world)
{
	World *w = (World *)world;
	while (w->firstBody)
		NewtonDestroyBody(w, w->firstBody);
}

EXPORT void NewtonDestroy(void *world)
{
	World *w = (World *)world;
	NewtonDestroyAllBodies(w);
	while (w->firstJoint)
		destroyJoint(w->firstJoint);
	clearContacts(w);
	while (w->collisions) {
		Collision *c = w->collisions;
		w->collisions = c->next;
		nfree(w, c);
	}
	while (w->pairs) {
		MaterialPair *p = w->pairs;
		w->pairs = p->next;
		nfree(w, p);
	}
	pthread_mutex_destroy(&w->lock);
	World tmp = *w;
	nfree(&tmp, w);
}

EXPORT int NewtonGetMemoryUsed(void) { return (int)g_memoryUsed; }
EXPORT void NewtonInvalidateCache(void *world) { clearContacts((World *)world); }
EXPORT void NewtonSetSolverModel(void *world, int model) { ((World *)world)->solverModel = model; }
EXPORT void NewtonSetFrictionModel(void *world, int model) { ((World *)world)->frictionModel = model; }
EXPORT void NewtonSetPlatformArchitecture(void *world, int mode) { ((World *)world)->platform = mode; }
EXPORT void NewtonSetMultiThreadSolverOnSingleIsland(void *world, int mode) { ((World *)world)->multiThreadIsland = mode; }
EXPORT void NewtonSetPerformanceClock(void *world, NewtonGetTicksCountCallback cb) { ((World *)world)->clock = cb; }
EXPORT void NewtonWorldCriticalSectionLock(void *world) { pthread_mutex_lock(&((World *)world)->lock); }
EXPORT void NewtonWorldCriticalSectionUnlock(void *world) { pthread_mutex_unlock(&((World *)world)->lock); }
/* the stand-in runs on one thread whatever the count */
EXPORT void NewtonSetThreadsCount(void *world, int threads) { ((World *)world)->threads = threads; }
EXPORT int NewtonGetThreadsCount(void *world) { return ((World *)world)->threads; }
EXPORT void NewtonSetMinimumFrameRate(void *world, float rate) { ((World *)world)->minFrameRate = rate; }
EXPORT void NewtonSetBodyLeaveWorldEvent(void *world, NewtonBodyLeaveWorld cb) { ((World *)world)->leaveWorld = cb; }
EXPORT void NewtonSetIslandUpdateEvent(void *world, NewtonIslandUpdate cb) { ((World *)world)->islandUpdate = cb; }
EXPORT void NewtonWorldSetUserData(void *world, void *data) { ((World *)world)->userData = data; }
EXPORT int NewtonWorldGetVersion(void *world) { (void)world; return 200; }
EXPORT int NewtonGetBodyCount(void *world) { return ((World *)world)->bodyCount; }
EXPORT void *NewtonWorldGetFirstBody(void *world) { return ((World *)world)->firstBody; }
EXPORT void *NewtonWorldGetNextBody(void *world, void *body) { (void)world; return ((Body *)body)->next; }

EXPORT void NewtonSetWorldSize(void *world, const float *p0, const float *p1)
{
	((World *)world)->worldMin = vload(p0);
	((World *)world)->worldMax = vload(p1);
}

EXPORT int NewtonGetPlatformArchitecture(void *world, char *description)
{
	static const char *names[] = { "LCD", "Enhanced", "Best" };
	int mode = ((World *)world)->platform;
	if (description)
		strcpy(description, names[mode >= 0 && mode < 3 ? mode : 2]);
	return mode;
}

EXPORT unsigned NewtonReadPerformanceTicks(void *world, unsigned thread, unsigned entry)
{
	(void)thread;
	return entry < 7 ? ((World *)world)->ticks[entry] : 0;
}

EXPORT void NewtonWorldForEachJointDo(void *world, NewtonJointIterator cb)
{
	for (Joint *j = ((World *)world)->firstJoint, *n; j; j = n) {
		n = j->next;
		cb(j);
	}
}

/* ---------------------------------------------------------------- collisions */
static Collision *newCollision(World *w, int type, float a, float b, float c, const float *offset)
{
	Collision *col = (Collision *)nalloc(w, sizeof(Collision));
	col->world = w;
	col->type = type;
	col->refCount = 1;
	col->p0 = a;
	col->p1 = b;
	col->p2 = c;
	if (offset) memcpy(col->offset, offset, sizeof(col->offset)); else midentity(col->offset);
	col->next = w->collisions;
	if (w->collisions) w->collisions->prev = col;
	w->collisions = col;
	return col;
}

EXPORT void *NewtonCreateNull(void *world) { return newCollision((World *)world, SHAPE_NULL, 0, 0, 0, NULL); }
EXPORT void *NewtonCreateBox(void *world, float x, float y, float z, const float *offset) { return newCollision((World *)world, SHAPE_BOX, x, y, z, offset); }
EXPORT void *NewtonCreateCone(void *world, float r, float h, const float *offset) { return newCollision((World *)world, SHAPE_CONE, r, h, 0, offset); }
EXPORT void *NewtonCreateCylinder(void *world, float r, float h, const float *offset) { return newCollision((World *)world, SHAPE_CYLINDER, r, h, 0, offset); }
EXPORT void *NewtonCreateChamferCylinder(void *world, float r, float h, const float *offset) { return newCollision((World *)world, SHAPE_CHAMFER, r, h, 0, offset); }

/* half extents of the shape's own box; round shapes lie along their local X */
static vec3 halfExtents(const Collision *c)
{
	switch (c->type) {
	case SHAPE_BOX: return v3(c->p0 * 0.5f, c->p1 * 0.5f, c->p2 * 0.5f);
	case SHAPE_NULL: return v3(0, 0, 0);
	default: return v3(c->p1 * 0.5f, c->p0, c->p0);
	}
}

/* the shape's frame in world space: offset * matrix */
static void shapeMatrix(const Collision *c, const float *matrix, float *out) { mmul(c->offset, matrix, out); }

static void shapeAABB(const Collision *c, const float *matrix, vec3 *p0, vec3 *p1)
{
	float m[16];
	shapeMatrix(c, matrix, m);
	vec3 h = halfExtents(c), centre = mrow(m, 3), e;
	for (int j = 0; j < 3; j++)
		vset(&e, j, fabsf(m[j]) * h.x + fabsf(m[4 + j]) * h.y + fabsf(m[8 + j]) * h.z);
	*p0 = vsub(centre, e);
	*p1 = vadd(centre, e);
}

EXPORT void NewtonCollisionGetInfo(void *collision, void *info)
{
	Collision *c = (Collision *)collision;
	char *rec = (char *)info;
	float *params = (float *)(rec + 0x48);
	memcpy(rec, c->offset, 64);
	*(int *)(rec + 0x40) = c->type;
	*(int *)(rec + 0x44) = c->refCount;
	switch (c->type) {
	case SHAPE_BOX: params[0] = c->p0; params[1] = c->p1; params[2] = c->p2; break;
	case SHAPE_CYLINDER: params[0] = c->p0; params[1] = c->p0; params[2] = c->p1; break;
	case SHAPE_CONE: case SHAPE_CHAMFER: params[0] = c->p0; params[1] = c->p1; break;
	}
}

/* the shape's faces in local space, handed one by one to emit */
typedef void (*FaceSink)(void *ctx, int count, const vec3 *verts);

static void shapeFaces(const Collision *c, FaceSink emit, void *ctx)
{
	vec3 f[ROUND_SIDES], g[ROUND_SIDES];
	vec3 h = halfExtents(c);
	if (c->type == SHAPE_NULL)
		return;
	if (c->type == SHAPE_BOX) {
		for (int axis = 0; axis < 3; axis++)
			for (int s = -1; s <= 1; s += 2) {
				int a1 = (axis + 1) % 3, a2 = (axis + 2) % 3;
				static const int us[4] = { -1, 1, 1, -1 }, ws[4] = { -1, -1, 1, 1 };
				for (int k = 0; k < 4; k++) {
					vec3 p = v3(0, 0, 0);
					vset(&p, axis, s * vget(h, axis));
					vset(&p, a1, us[k] * vget(h, a1) * s);
					vset(&p, a2, ws[k] * vget(h, a2));
					f[k] = p;
				}
				emit(ctx, 4, f);
			}
		return;
	}
	for (int i = 0; i < ROUND_SIDES; i++) {
		float a = 6.2831853f * i / ROUND_SIDES;
		f[i] = v3(h.x, h.y * cosf(a), h.y * sinf(a));
		g[ROUND_SIDES - 1 - i] = v3(-h.x, h.y * cosf(a), h.y * sinf(a));
	}
	emit(ctx, ROUND_SIDES, g);
	for (int i = 0; i < ROUND_SIDES; i++) {
		int k = (i + 1) % ROUND_SIDES;
		vec3 q[4] = { g[ROUND_SIDES - 1 - i], g[ROUND_SIDES - 1 - k], f[k], f[i] };
		if (c->type == SHAPE_CONE) {
			vec3 t[3] = { q[0], q[1], v3(h.x, 0, 0) };
			emit(ctx, 3, t);
		} else
			emit(ctx, 4, q);
	}
	if (c->type != SHAPE_CONE)
		emit(ctx, ROUND_SIDES, f);
}

typedef struct { float m[16]; NewtonCollisionIterator cb; void *userData; int faceId; } PolygonCtx;

static void polygonSink(void *ctx, int count, const vec3 *verts)
{
	PolygonCtx *p = (PolygonCtx *)ctx;
	float out[3 * ROUND_SIDES];
	for (int i = 0; i < count; i++)
		vstore(out + 3 * i, mtransform(p->m, verts[i]));
	p->cb(p->userData, count, out, p->faceId++);
}

EXPORT void NewtonCollisionForEachPolygonDo(void *collision, const float *matrix, NewtonCollisionIterator cb, void *userData)
{
	PolygonCtx ctx;
	shapeMatrix((Collision *)collision, matrix, ctx.m);
	ctx.cb = cb;
	ctx.userData = userData;
	ctx.faceId = 0;
	shapeFaces((Collision *)collision, polygonSink, &ctx);
}

/* ---------------------------------------------------------------- bodies */
static void wake(Body *b) { b->sleeping = 0; b->stillSteps = 0; }

EXPORT void *NewtonCreateBody(void *world, void *collision)
{
	World *w = (World *)world;
	Body *b = (Body *)nalloc(w, sizeof(Body));
	b->world = w;
	b->collision = (Collision *)collision;
	b->collision->refCount++;
	midentity(b->matrix);
	b->autoSleep = 1;
	b->linearDamping = 0.1f;
	b->angularDamping = v3(0.1f, 0.1f, 0.1f);
	LINK(w->firstBody, w->lastBody, b);
	w->bodyCount++;
	return b;
}

#define B ((Body *)body)
EXPORT void NewtonBodyAddForce(void *body, const float *f) { B->force = vadd(B->force, vload(f)); }
EXPORT void NewtonBodyAddTorque(void *body, const float *t) { B->torque = vadd(B->torque, vload(t)); }
EXPORT void NewtonBodySetForce(void *body, const float *f) { B->force = vload(f); }
EXPORT void NewtonBodySetTorque(void *body, const float *t) { B->torque = vload(t); }
EXPORT void NewtonBodyGetForce(void *body, float *f) { vstore(f, B->force); }
EXPORT void NewtonBodyGetTorque(void *body, float *t) { vstore(t, B->torque); }
EXPORT void NewtonBodySetMatrix(void *body, const float *m) { memcpy(B->matrix, m, 64); wake(B); }
EXPORT void NewtonBodyGetMatrix(void *body, float *m) { memcpy(m, B->matrix, 64); }
EXPORT void NewtonBodySetVelocity(void *body, const float *v) { B->veloc = vload(v); wake(B); }
EXPORT void NewtonBodyGetVelocity(void *body, float *v) { vstore(v, B->veloc); }
EXPORT void NewtonBodySetOmega(void *body, const float *v) { B->omega = vload(v); wake(B); }
EXPORT void NewtonBodyGetOmega(void *body, float *v) { vstore(v, B->omega); }
EXPORT void NewtonBodySetCentreOfMass(void *body, const float *c) { B->com = vload(c); }
EXPORT void NewtonBodyGetCentreOfMass(void *body, float *c) { vstore(c, B->com); }
EXPORT void NewtonBodySetLinearDamping(void *body, float d) { B->linearDamping = d; }
EXPORT float NewtonBodyGetLinearDamping(void *body) { return B->linearDamping; }
EXPORT void NewtonBodySetAngularDamping(void *body, const float *d) { B->angularDamping = vload(d); }
EXPORT void NewtonBodyGetAngularDamping(void *body, float *d) { vstore(d, B->angularDamping); }
EXPORT void NewtonBodySetMaterialGroupID(void *body, int id) { B->group = id; }
EXPORT int NewtonBodyGetMaterialGroupID(void *body) { return B->group; }
EXPORT void NewtonBodySetContinuousCollisionMode(void *body, unsigned s) { B->continuous = s; }
EXPORT int NewtonBodyGetContinuousCollisionMode(void *body) { return (int)B->continuous; }
EXPORT void NewtonBodySetJointRecursiveCollision(void *body, unsigned s) { B->jointRecursive = s; }
EXPORT int NewtonBodyGetJointRecursiveCollision(void *body) { return (int)B->jointRecursive; }
EXPORT void NewtonBodySetUserData(void *body, void *d) { B->userData = d; }
EXPORT int NewtonBodyGetSleepState(void *body) { return B->sleeping; }
EXPORT int NewtonBodyGetAutoSleep(void *body) { return B->autoSleep; }
EXPORT void NewtonBodySetAutoSleep(void *body, int s) { B->autoSleep = s; if (!s) wake(B); }
EXPORT int NewtonBodyGetFreezeState(void *body) { return B->frozen; }
EXPORT void NewtonBodySetFreezeState(void *body, int s) { B->frozen = s; if (!s) wake(B); }
EXPORT void NewtonBodySetTransformCallback(void *body, NewtonSetTransform cb) { B->transformCallback = cb; }
EXPORT void NewtonBodySetDestructorCallback(void *body, NewtonBodyDestructor cb) { B->destructor = cb; }
EXPORT void NewtonBodySetForceAndTorqueCallback(void *body, NewtonApplyForceAndTorque cb) { B->forceCallback = cb; }
EXPORT void *NewtonBodyGetWorld(void *body) { return B->world; }
EXPORT void *NewtonBodyGetCollision(void *body) { return B->collision; }

EXPORT void NewtonBodySetCollision(void *body, void *collision)
{
	((Collision *)collision)->refCount++;
	NewtonReleaseCollision(B->world, B->collision);
	B->collision = (Collision *)collision;
}

EXPORT void NewtonBodySetMassMatrix(void *body, float mass, float ixx, float iyy, float izz)
{
	B->mass = mass;
	B->Ixx = ixx;
	B->Iyy = iyy;
	B->Izz = izz;
	wake(B);
}

EXPORT void NewtonBodyGetMassMatrix(void *body, float *mass, float *ixx, float *iyy, float *izz)
{
	*mass = B->mass; *ixx = B->Ixx; *iyy = B->Iyy; *izz = B->Izz;
}

static float inv(float v) { return v > 0 ? 1.0f / v : 0.0f; }

EXPORT void NewtonBodyGetInvMass(void *body, float *mass, float *ixx, float *iyy, float *izz)
{
	*mass = inv(B->mass); *ixx = inv(B->Ixx); *iyy = inv(B->Iyy); *izz = inv(B->Izz);
}

/* world torque to world angular acceleration through the body-space diagonal inertia */
static vec3 angularAccel(const Body *b, vec3 torque)
{
	vec3 local = munrotate(b->matrix, torque);
	return mrotate(b->matrix, v3(local.x * inv(b->Ixx), local.y * inv(b->Iyy), local.z * inv(b->Izz)));
}

EXPORT void NewtonBodyGetForceAcc(void *body, float *a) { vstore(a, vscale(B->force, inv(B->mass))); }
EXPORT void NewtonBodyGetTorqueAcc(void *body, float *a) { vstore(a, angularAccel(B, B->torque)); }

EXPORT void NewtonBodyGetRotation(void *body, float *q)
{
	const float *m = B->matrix;
	float t = m[0] + m[5] + m[10], s;
	if (t > 0) {
		s = sqrtf(t + 1.0f);
		q[3] = 0.5f * s; s = 0.5f / s;
		q[0] = (m[6] - m[9]) * s; q[1] = (m[8] - m[2]) * s; q[2] = (m[1] - m[4]) * s;
	} else if (m[0] >= m[5] && m[0] >= m[10]) {
		s = sqrtf(1.0f + m[0] - m[5] - m[10]);
		q[0] = 0.5f * s; s = 0.5f / s;
		q[1] = (m[1] + m[4]) * s; q[2] = (m[2] + m[8]) * s; q[3] = (m[6] - m[9]) * s;
	} else if (m[5] > m[10]) {
		s = sqrtf(1.0f + m[5] - m[0] - m[10]);
		q[1] = 0.5f * s; s = 0.5f / s;
		q[0] = (m[4] + m[1]) * s; q[2] = (m[9] + m[6]) * s; q[3] = (m[8] - m[2]) * s;
	} else {
		s = sqrtf(1.0f + m[10] - m[0] - m[5]);
		q[2] = 0.5f * s; s = 0.5f / s;
		q[0] = (m[8] + m[2]) * s; q[1] = (m[9] + m[6]) * s; q[3] = (m[1] - m[4]) * s;
	}
}

static void bodyAABB(const Body *b, vec3 *p0, vec3 *p1) { shapeAABB(b->collision, b->matrix, p0, p1); }

EXPORT void NewtonBodyGetAABB(void *body, float *p0, float *p1)
{
	vec3 a, b;
	bodyAABB(B, &a, &b);
	vstore(p0, a);
	vstore(p1, b);
}

EXPORT void NewtonBodyCalculateInverseDynamicsForce(void *body, float timestep, const float *desired, float *forceOut)
{
	vstore(forceOut, vscale(vsub(vload(desired), B->veloc), B->mass / timestep));
}

EXPORT void NewtonBodyAddImpulse(void *body, const float *deltaVeloc, const float *point)
{
	if (B->mass <= 0)
		return;
	vec3 dv = vload(deltaVeloc), k[3];
	vec3 r = vsub(vload(point), mtransform(B->matrix, B->com));
	/* the point's velocity change per unit impulse along each axis; the impulse solves k * j = dv */
	for (int i = 0; i < 3; i++) {
		vec3 e = v3(0, 0, 0);
		vset(&e, i, 1);
		k[i] = vadd(vscale(e, inv(B->mass)), vcross(angularAccel(B, vcross(r, e)), r));
	}
	float det = vdot(k[0], vcross(k[1], k[2]));
	vec3 j = vscale(v3(vdot(dv, vcross(k[1], k[2])), vdot(k[0], vcross(dv, k[2])), vdot(k[0], vcross(k[1], dv))), 1.0f / det);
	B->veloc = vadd(B->veloc, vscale(j, inv(B->mass)));
	B->omega = vadd(B->omega, angularAccel(B, vcross(r, j)));
	wake(B);
}

EXPORT void NewtonBodyAddBuoyancyForce(void *body, float density, float linearViscosity, float angularViscosity,
	const float *gravity, NewtonGetBuoyancyPlane planeCallback, void *context)
{
	float plane[4], m[16];
	if (!planeCallback || !planeCallback((int)B->collision->userID, context, B->matrix, plane))
		return;
	shapeMatrix(B->collision, B->matrix, m);
	vec3 h = halfExtents(B->collision);
	/* the managed Plane this crosses as lays out D before its normal */
	vec3 n = v3(plane[1], plane[2], plane[3]);
	float lo = 1.0e30f, hi = -1.0e30f;
	for (int i = 0; i < 8; i++) {
		vec3 c = mtransform(m, v3(i & 1 ? h.x : -h.x, i & 2 ? h.y : -h.y, i & 4 ? h.z : -h.z));
		float d = vdot(n, c) + plane[0];
		if (d < lo) lo = d;
		if (d > hi) hi = d;
	}
	float share = hi > lo ? -lo / (hi - lo) : (lo < 0 ? 1.0f : 0.0f);
	share = share < 0 ? 0 : (share > 1 ? 1 : share);
	if (share <= 0)
		return;
	/* the shape's own volume: round shapes fill pi/4 of their box, a cone a third of that */
	float round = B->collision->type == SHAPE_BOX ? 1.0f : (B->collision->type == SHAPE_CONE ? 0.2617994f : 0.7853982f);
	float volume = 8 * h.x * h.y * h.z * round * share;
	B->force = vadd(B->force, vscale(vload(gravity), -density * volume));
	B->force = vsub(B->force, vscale(B->veloc, linearViscosity * share * B->mass));
	B->torque = vsub(B->torque, vscale(B->omega, angularViscosity * share * B->mass));
}

EXPORT void *NewtonBodyGetFirstJoint(void *body)
{
	for (Joint *j = B->world->firstJoint; j; j = j->next)
		if (j->child == B || j->parent == B) return j;
	return NULL;
}

EXPORT void *NewtonBodyGetNextJoint(void *body, void *joint)
{
	for (Joint *j = ((Joint *)joint)->next; j; j = j->next)
		if (j->child == B || j->parent == B) return j;
	return NULL;
}

EXPORT void *NewtonBodyGetFirstContactJoint(void *body)
{
	for (Contact *c = B->world->contacts; c; c = c->next)
		if (c->body0 == B || c->body1 == B) return c;
	return NULL;
}

EXPORT void *NewtonBodyGetNextContactJoint(void *body, void *contactJoint)
{
	for (Contact *c = ((Contact *)contactJoint)->next; c; c = c->next)
		if (c->body0 == B || c->body1 == B) return c;
	return NULL;
}
#undef B

/* a contact joint holds the one contact the stand-in makes for a pair */
EXPORT void *NewtonContactJointGetFirstContact(void *contactJoint) { return contactJoint; }
EXPORT void *NewtonContactJointGetNextContact(void *contactJoint, void *contact) { (void)contactJoint; (void)contact; return NULL; }
EXPORT void *NewtonContactGetMaterial(void *contact) { return contact; }

/* ---------------------------------------------------------------- world queries */
EXPORT void NewtonWorldForEachBodyInAABBDo(void *world, const float *q0, const float *q1, NewtonBodyIterator cb)
{
	vec3 a = vload(q0), b = vload(q1), p0, p1;
	for (Body *body = ((World *)world)->firstBody, *n; body; body = n) {
		n = body->next;
		bodyAABB(body, &p0, &p1);
		if (p0.x <= b.x && p1.x >= a.x && p0.y <= b.y && p1.y >= a.y && p0.z <= b.z && p1.z >= a.z)
			cb(body);
	}
}

/* segment from o along d (param 0..1) against the box [-h, h]; returns the entry param or -1 */
static float slab(vec3 o, vec3 d, vec3 h, vec3 *normal)
{
	float tmin = 0.0f, tmax = 1.0f;
	int axis = -1;
	float sign = 0;
	for (int i = 0; i < 3; i++) {
		float oi = vget(o, i), di = vget(d, i), hi = vget(h, i);
		if (fabsf(di) < 1.0e-12f) {
			if (oi < -hi || oi > hi) return -1;
			continue;
		}
		float t0 = (-hi - oi) / di, t1 = (hi - oi) / di, s = -1;
		if (t0 > t1) { float t = t0; t0 = t1; t1 = t; s = 1; }
		if (t0 > tmin) { tmin = t0; axis = i; sign = s; }
		if (t1 < tmax) tmax = t1;
		if (tmin > tmax) return -1;
	}
	*normal = v3(0, 0, 0);
	if (axis >= 0)
		vset(normal, axis, sign);
	else
		*normal = vscale(vnorm(d), -1);
	return tmin;
}

EXPORT void NewtonWorldRayCast(void *world, const float *q0, const float *q1, NewtonWorldRayFilterCallback filter,
	void *userData, NewtonWorldRayPrefilterCallback prefilter)
{
	vec3 p0 = vload(q0), p1 = vload(q1);
	float limit = 1.0f;
	for (Body *b = ((World *)world)->firstBody; b && limit > 0; b = b->next) {
		float m[16];
		vec3 n;
		if (b->collision->type == SHAPE_NULL)
			continue;
		if (prefilter && !prefilter(b, b->collision, userData))
			continue;
		shapeMatrix(b->collision, b->matrix, m);
		float t = slab(muntransform(m, p0), munrotate(m, vsub(p1, p0)), halfExtents(b->collision), &n);
		if (t < 0 || t >= limit || !filter)
			continue;
		float worldNormal[3];
		vstore(worldNormal, mrotate(m, n));
		limit = filter(b, worldNormal, (int)b->collision->userID, userData, t);
	}
}

typedef struct {
	float point[3], normal[3], penetration, param;
	int contactID;
	void *hitBody;
} ConvexCastInfo;

EXPORT int NewtonWorldConvexCast(void *world, const float *matrix, const float *target, void *shape, float *hitParam,
	void *userData, NewtonWorldRayPrefilterCallback prefilter, ConvexCastInfo *info, int maxCount)
{
	vec3 c0, c1, q0, q1;
	shapeAABB((Collision *)shape, matrix, &c0, &c1);
	vec3 half = vscale(vsub(c1, c0), 0.5f), start = vscale(vadd(c0, c1), 0.5f);
	vec3 d = vsub(vload(target), mrow(matrix, 3));
	int count = 0;
	for (Body *b = ((World *)world)->firstBody; b; b = b->next) {
		vec3 n;
		if (b->collision->type == SHAPE_NULL)
			continue;
		if (prefilter && !prefilter(b, b->collision, userData))
			continue;
		bodyAABB(b, &q0, &q1);
		vec3 centre = vscale(vadd(q0, q1), 0.5f);
		vec3 grown = vadd(vscale(vsub(q1, q0), 0.5f), half);
		float t = slab(vsub(start, centre), d, grown, &n);
		if (t < 0)
			continue;
		ConvexCastInfo hit;
		memset(&hit, 0, sizeof(hit));
		vec3 at = vadd(start, vscale(d, t));
		vec3 closest = v3(fmaxf(q0.x, fminf(at.x, q1.x)), fmaxf(q0.y, fminf(at.y, q1.y)), fmaxf(q0.z, fminf(at.z, q1.z)));
		vstore(hit.point, closest);
		vstore(hit.normal, n);
		if (t == 0) {
			vec3 o = vsub(grown, v3(fabsf(start.x - centre.x), fabsf(start.y - centre.y), fabsf(start.z - centre.z)));
			hit.penetration = fminf(o.x, fminf(o.y, o.z));
		}
		hit.param = t;
		hit.contactID = (int)b->collision->userID;
		hit.hitBody = b;
		/* insertion in order of param, keeping the nearest maxCount */
		int i = count < maxCount ? count++ : maxCount;
		while (i > 0 && info[i - 1].param > t) {
			if (i < maxCount) info[i] = info[i - 1];
			i--;
		}
		if (i < maxCount) info[i] = hit;
	}
	*hitParam = count > 0 ? info[0].param : 1.0f;
	return count;
}

EXPORT void *NewtonIslandGetBody(void *island, int index) { return ((Island *)island)->bodies[index]; }

EXPORT void NewtonIslandGetBodyAABB(void *island, int index, float *p0, float *p1)
{
	NewtonBodyGetAABB(((Island *)island)->bodies[index], p0, p1);
}

/* ---------------------------------------------------------------- materials */
/* the engine's defaults for a pair nobody has set */
static void pairDefaults(MaterialPair *p)
{
	memset(p, 0, sizeof(*p));
	p->softness = 0.1f;
	p->elasticity = 0.4f;
	p->staticFriction = 0.9f;
	p->kineticFriction = 0.5f;
	p->collidable = 1;
}

static MaterialPair *findPair(World *w, int id0, int id1, int create)
{
	int a = id0 < id1 ? id0 : id1, b = id0 < id1 ? id1 : id0;
	for (MaterialPair *p = w->pairs; p; p = p->next)
		if (p->id0 == a && p->id1 == b) return p;
	if (!create)
		return NULL;
	MaterialPair *p = (MaterialPair *)nalloc(w, sizeof(MaterialPair));
	pairDefaults(p);
	p->id0 = a;
	p->id1 = b;
	p->next = w->pairs;
	w->pairs = p;
	return p;
}

#define PAIR findPair((World *)world, id0, id1, 1)
EXPORT void NewtonMaterialSetSurfaceThickness(void *world, int id0, int id1, float v) { PAIR->thickness = v; }
EXPORT void NewtonMaterialSetContinuousCollisionMode(void *world, int id0, int id1, int s) { PAIR->continuous = s; }
EXPORT void NewtonMaterialSetDefaultSoftness(void *world, int id0, int id1, float v) { PAIR->softness = v; }
EXPORT void NewtonMaterialSetDefaultElasticity(void *world, int id0, int id1, float v) { PAIR->elasticity = v; }
EXPORT void NewtonMaterialSetDefaultCollidable(void *world, int id0, int id1, int s) { PAIR->collidable = s; }
EXPORT void NewtonMaterialSetDefaultFriction(void *world, int id0, int id1, float s, float k)
{
	MaterialPair *p = PAIR;
	p->staticFriction = s;
	p->kineticFriction = k;
}
EXPORT void NewtonMaterialSetCollisionCallback(void *world, int id0, int id1, void *userData, NewtonOnAABBOverlap overlap, NewtonContactProcess process)
{
	MaterialPair *p = PAIR;
	p->userData = userData;
	p->overlap = overlap;
	p->process = process;
}
#undef PAIR

#define C ((Contact *)material)
EXPORT void *NewtonMaterialGetMaterialPairUserData(void *material) { return C->pairUserData; }
/* the stand-in's shapes have a single face attribute, 0 */
EXPORT unsigned NewtonMaterialGetContactFaceAttribute(void *material) { (void)material; return 0; }
EXPORT unsigned NewtonMaterialGetBodyCollisionID(void *material, void *body) { (void)material; return ((Body *)body)->collision->userID; }
EXPORT float NewtonMaterialGetContactNormalSpeed(void *material) { return C->normalSpeed; }
/* a contact force needs a constraint solver, which the stand-in does not have: it is zero */
EXPORT void NewtonMaterialGetContactForce(void *material, float *force) { (void)material; vstore(force, v3(0, 0, 0)); }
EXPORT void NewtonMaterialGetContactPositionAndNormal(void *material, float *p, float *n) { vstore(p, C->position); vstore(n, C->normal); }
EXPORT void NewtonMaterialGetContactTangentDirections(void *material, float *t0, float *t1) { vstore(t0, C->tangent0); vstore(t1, C->tangent1); }
EXPORT float NewtonMaterialGetContactTangentSpeed(void *material, int index) { return C->tangentSpeed[index ? 1 : 0]; }
EXPORT void NewtonMaterialSetContactSoftness(void *material, float v) { C->softness = v; }
EXPORT void NewtonMaterialSetContactElasticity(void *material, float v) { C->elasticity = v; }
EXPORT void NewtonMaterialSetContactFrictionState(void *material, int state, int index) { C->frictionOn[index ? 1 : 0] = state; }
EXPORT void NewtonMaterialSetContactFrictionCoef(void *material, float s, float k, int index)
{
	C->staticFriction[index ? 1 : 0] = s;
	C->kineticFriction[index ? 1 : 0] = k;
}
EXPORT void NewtonMaterialSetContactNormalAcceleration(void *material, float a) { C->normalAccel = a; }
EXPORT void NewtonMaterialSetContactTangentAcceleration(void *material, float a, int index) { C->tangentAccel[index ? 1 : 0] = a; }
EXPORT void NewtonMaterialSetContactNormalDirection(void *material, const float *d)
{
	C->normal = vnorm(vload(d));
	C->tangent0 = vperp(C->normal);
	C->tangent1 = vcross(C->normal, C->tangent0);
}
EXPORT void NewtonMaterialContactRotateTangentDirections(void *material, const float *d)
{
	vec3 t = vload(d);
	t = vnorm(vsub(t, vscale(C->normal, vdot(t, C->normal))));
	if (vlen(t) > 0.5f) {
		C->tangent0 = t;
		C->tangent1 = vcross(C->normal, t);
	}
}
#undef C

/* ---------------------------------------------------------------- joints */
static Joint *newJoint(World *w, int kind, const float *pivot, const float *pin, void *child, void *parent)
{
	Joint *j = (Joint *)nalloc(w, sizeof(Joint));
	j->world = w;
	j->kind = kind;
	j->child = (Body *)child;
	j->parent = (Body *)parent;
	j->pivot = pivot ? vload(pivot) : (child ? mrow(j->child->matrix, 3) : v3(0, 0, 0));
	j->pin = pin ? vnorm(vload(pin)) : v3(1, 0, 0);
	if (j->child) memcpy(j->childStart, j->child->matrix, 64); else midentity(j->childStart);
	if (j->parent) memcpy(j->parentStart, j->parent->matrix, 64); else midentity(j->parentStart);
	LINK(w->firstJoint, w->lastJoint, j);
	return j;
}

/* a world vector fixed at creation, as carried by a body since then (the world for no body) */
static vec3 carried(const float *start, const Body *b, vec3 v) { return b ? mrotate(b->matrix, munrotate(start, v)) : v; }
static vec3 carriedPoint(const float *start, const Body *b, vec3 p) { return b ? mtransform(b->matrix, muntransform(start, p)) : p; }
static vec3 bodyVeloc(const Body *b) { return b ? b->veloc : v3(0, 0, 0); }
static vec3 bodyOmega(const Body *b) { return b ? b->omega : v3(0, 0, 0); }

#define J ((Joint *)joint)
static vec3 jointPin(const Joint *j) { return carried(j->parentStart, j->parent, j->pin); }

/* the child's turn about the pin relative to the parent since creation */
static float turnAbout(const Joint *j, vec3 pin)
{
	vec3 u = vperp(j->pin);
	vec3 uc = carried(j->childStart, j->child, u), up = carried(j->parentStart, j->parent, u);
	return atan2f(vdot(vcross(up, uc), pin), vdot(up, uc));
}

static float slide(const Joint *j)
{
	vec3 c = carriedPoint(j->childStart, j->child, j->pivot), p = carriedPoint(j->parentStart, j->parent, j->pivot);
	return vdot(vsub(c, p), jointPin(j));
}

static float relativeOmega(const Joint *j) { return vdot(vsub(bodyOmega(j->child), bodyOmega(j->parent)), jointPin(j)); }
static float relativeVeloc(const Joint *j) { return vdot(vsub(bodyVeloc(j->child), bodyVeloc(j->parent)), jointPin(j)); }

EXPORT void *NewtonConstraintCreateBall(void *world, const float *pivot, void *child, void *parent) { return newJoint((World *)world, JOINT_BALL, pivot, NULL, child, parent); }
EXPORT void NewtonBallSetUserCallback(void *joint, NewtonBallCallback cb) { J->ballCallback = cb; }
EXPORT void NewtonBallSetConeLimits(void *joint, const float *pin, float cone, float twist)
{
	J->conePin = vload(pin);
	J->coneLimit = cone;
	J->twistLimit = twist;
}
/* joint forces need a constraint solver, which the stand-in does not have: they are zero */
EXPORT void NewtonBallGetJointForce(void *joint, float *f) { (void)joint; vstore(f, v3(0, 0, 0)); }
EXPORT void NewtonBallGetJointOmega(void *joint, float *o) { vstore(o, vsub(bodyOmega(J->child), bodyOmega(J->parent))); }
EXPORT void NewtonBallGetJointAngle(void *joint, float *angle)
{
	/* the child's turn about each world axis of the creation frame, relative to the parent */
	vec3 a = v3(0, 0, 0);
	for (int i = 0; i < 3; i++) {
		vec3 axis = v3(i == 0, i == 1, i == 2);
		Joint tmp = *J;
		tmp.pin = axis;
		vset(&a, i, turnAbout(&tmp, carried(J->parentStart, J->parent, axis)));
	}
	vstore(angle, a);
}

EXPORT void *NewtonConstraintCreateHinge(void *world, const float *pivot, const float *pin, void *child, void *parent) { return newJoint((World *)world, JOINT_HINGE, pivot, pin, child, parent); }
EXPORT void NewtonHingeSetUserCallback(void *joint, NewtonHingeCallback cb) { J->hingeCallback = cb; }
EXPORT float NewtonHingeGetJointAngle(void *joint) { return turnAbout(J, jointPin(J)); }
EXPORT float NewtonHingeGetJointOmega(void *joint) { return relativeOmega(J); }
EXPORT void NewtonHingeGetJointForce(void *joint, float *f) { (void)joint; vstore(f, v3(0, 0, 0)); }

EXPORT void *NewtonConstraintCreateCorkscrew(void *world, const float *pivot, const float *pin, void *child, void *parent) { return newJoint((World *)world, JOINT_CORKSCREW, pivot, pin, child, parent); }
EXPORT void NewtonCorkscrewSetUserCallback(void *joint, NewtonHingeCallback cb) { J->hingeCallback = cb; }
EXPORT float NewtonCorkscrewGetJointPosit(void *joint) { return slide(J); }
EXPORT float NewtonCorkscrewGetJointOmega(void *joint) { return relativeOmega(J); }
EXPORT void NewtonCorkscrewGetJointForce(void *joint, float *f) { (void)joint; vstore(f, v3(0, 0, 0)); }
/* the acceleration that brings the joint to position (angle) in one timestep */
EXPORT float NewtonCorkscrewCalculateStopAccel(void *joint, const NewtonHingeSliderUpdateDesc *desc, float position)
{
	float dt = desc->m_timestep;
	return ((position - slide(J)) / dt - relativeVeloc(J)) / dt;
}
EXPORT float NewtonCorkscrewCalculateStopAlpha(void *joint, const NewtonHingeSliderUpdateDesc *desc, float angle)
{
	float dt = desc->m_timestep;
	return ((angle - turnAbout(J, jointPin(J))) / dt - relativeOmega(J)) / dt;
}

EXPORT void *NewtonConstraintCreateUpVector(void *world, const float *pin, void *body) { return newJoint((World *)world, JOINT_UPVECTOR, NULL, pin, body, NULL); }
EXPORT void NewtonUpVectorGetPin(void *joint, float *pin) { vstore(pin, J->pin); }
EXPORT void NewtonUpVectorSetPin(void *joint, const float *pin) { J->pin = vnorm(vload(pin)); }

EXPORT void *NewtonConstraintCreateUserJoint(void *world, int maxDOF, NewtonUserBilateralCallback submit, void *getInfo, void *child, void *parent)
{
	Joint *j = newJoint((World *)world, JOINT_USER, NULL, NULL, child, parent);
	(void)getInfo;
	j->submit = submit;
	j->maxDOF = maxDOF;
	j->rows = (Row *)nalloc((World *)world, sizeof(Row) * (maxDOF > 0 ? maxDOF : 1));
	return j;
}

/* rows past maxDOF are dropped; later row setters then act on the last kept row */
static Row *addRow(Joint *j)
{
	if (j->rowCount >= j->maxDOF)
		return NULL;
	Row *r = &j->rows[j->rowCount++];
	memset(r, 0, sizeof(*r));
	r->minFriction = -1.0e30f;
	r->maxFriction = 1.0e30f;
	return r;
}
static Row *lastRow(Joint *j) { return j->rowCount > 0 ? &j->rows[j->rowCount - 1] : NULL; }

EXPORT void NewtonUserJointAddLinearRow(void *joint, const float *p0, const float *p1, const float *dir)
{
	Row *r = addRow(J);
	if (!r) return;
	r->pivot0 = vload(p0);
	r->pivot1 = vload(p1);
	r->dir = vload(dir);
}
EXPORT void NewtonUserJointAddAngularRow(void *joint, float angle, const float *dir)
{
	Row *r = addRow(J);
	if (!r) return;
	r->angular = 1;
	r->angle = angle;
	r->dir = vload(dir);
}
EXPORT void NewtonUserJointSetRowAcceleration(void *joint, float a) { Row *r = lastRow(J); if (r) r->accel = a; }
EXPORT void NewtonUserJointSetRowMinimumFriction(void *joint, float f) { Row *r = lastRow(J); if (r) r->minFriction = f; }
EXPORT void NewtonUserJointSetRowMaximumFriction(void *joint, float f) { Row *r = lastRow(J); if (r) r->maxFriction = f; }
#undef J

/* ---------------------------------------------------------------- update */
static unsigned clockNow(World *w) { return w->clock ? w->clock() : 0; }

static int islandRoot(int *parent, int i)
{
	while (parent[i] != i) i = parent[i] = parent[parent[i]];
	return i;
}

static int isDynamic(const Body *b) { return b && b->mass > 0; }
static int isActive(const Body *b) { return isDynamic(b) && !b->sleeping && !b->frozen; }

static void makeContacts(World *w, float dt)
{
	clearContacts(w);
	Contact **tail = &w->contacts;
	for (Body *a = w->firstBody; a; a = a->next)
		for (Body *b = a->next; b; b = b->next) {
			if (!isActive(a) && !isActive(b))
				continue;
			MaterialPair *pair = findPair(w, a->group, b->group, 0);
			MaterialPair defaults;
			if (!pair) {
				pairDefaults(&defaults);
				pair = &defaults;
			}
			if (!pair->collidable || a->collision->type == SHAPE_NULL || b->collision->type == SHAPE_NULL)
				continue;
			vec3 a0, a1, b0, b1, o = v3(0, 0, 0);
			bodyAABB(a, &a0, &a1);
			bodyAABB(b, &b0, &b1);
			float th = pair->thickness;
			int k = 0;
			for (int i = 0; i < 3; i++) {
				float lo = fmaxf(vget(a0, i), vget(b0, i)), hi = fminf(vget(a1, i), vget(b1, i));
				vset(&o, i, hi - lo + th);
				if (vget(o, i) < 0) { k = -1; break; }
				if (vget(o, i) < vget(o, k)) k = i;
			}
			if (k < 0)
				continue;
			Contact *c = (Contact *)nalloc(w, sizeof(Contact));
			c->body0 = a;
			c->body1 = b;
			c->pairUserData = pair->userData;
			if (pair->overlap && !pair->overlap(c, a, b, 0)) {
				nfree(w, c);
				continue;
			}
			for (int i = 0; i < 3; i++)
				vset(&c->position, i, 0.5f * (fmaxf(vget(a0, i), vget(b0, i)) + fminf(vget(a1, i), vget(b1, i))));
			vset(&c->normal, k, vget(b0, k) + vget(b1, k) >= vget(a0, k) + vget(a1, k) ? 1.0f : -1.0f);
			c->tangent0 = vperp(c->normal);
			c->tangent1 = vcross(c->normal, c->tangent0);
			c->penetration = vget(o, k);
			vec3 rel = vsub(vadd(a->veloc, vcross(a->omega, vsub(c->position, mrow(a->matrix, 3)))),
				vadd(b->veloc, vcross(b->omega, vsub(c->position, mrow(b->matrix, 3)))));
			c->normalSpeed = vdot(rel, c->normal);
			c->tangentSpeed[0] = vdot(rel, c->tangent0);
			c->tangentSpeed[1] = vdot(rel, c->tangent1);
			c->softness = pair->softness;
			c->elasticity = pair->elasticity;
			c->staticFriction[0] = c->staticFriction[1] = pair->staticFriction;
			c->kineticFriction[0] = c->kineticFriction[1] = pair->kineticFriction;
			c->frictionOn[0] = c->frictionOn[1] = 1;
			*tail = c;
			tail = &c->next;
			if (pair->process)
				pair->process(c, dt, 0);

			/* separate and take out the approaching speed */
			float w0 = isDynamic(a) && !a->frozen ? 1.0f / a->mass : 0, w1 = isDynamic(b) && !b->frozen ? 1.0f / b->mass : 0;
			if (w0 + w1 <= 0)
				continue;
			vec3 n = c->normal;
			vec3 push = vscale(n, c->penetration * c->softness / (w0 + w1));
			for (int r = 0; r < 3; r++) {
				a->matrix[12 + r] -= vget(push, r) * w0;
				b->matrix[12 + r] += vget(push, r) * w1;
			}
			float vn = vdot(vsub(b->veloc, a->veloc), n);
			/* a resting contact (approaching slower than REST_SPEED) does not bounce */
			float bounce = vn < -REST_SPEED ? c->elasticity : 0.0f;
			float jn = vn < 0 ? -(1.0f + bounce) * vn / (w0 + w1) : 0;
			vec3 impulse = vscale(n, jn + c->normalAccel * dt / (w0 + w1));
			vec3 tangents[2] = { c->tangent0, c->tangent1 };
			for (int t = 0; t < 2; t++) {
				float jt = c->tangentAccel[t] * dt / (w0 + w1);
				if (c->frictionOn[t]) {
					float vt = vdot(vsub(b->veloc, a->veloc), tangents[t]);
					float limit = c->kineticFriction[t] * jn;
					float f = -vt / (w0 + w1);
					jt += f > limit ? limit : (f < -limit ? -limit : f);
				}
				impulse = vadd(impulse, vscale(tangents[t], jt));
			}
			a->veloc = vsub(a->veloc, vscale(impulse, w0));
			b->veloc = vadd(b->veloc, vscale(impulse, w1));
			/* a hard hit wakes a sleeping body */
			if (vn < -REST_SPEED) {
				if (a->sleeping) wake(a);
				if (b->sleeping) wake(b);
			}
		}
}

static void integrate(Body *b, float dt)
{
	vec3 comWorld = mtransform(b->matrix, b->com);
	vec3 v = b->veloc, w = b->omega;
	float angle = vlen(w) * dt;
	if (angle > 0)
		mturn(b->matrix, vnorm(w), angle);
	comWorld = vadd(comWorld, vscale(v, dt));
	msetrow(b->matrix, 3, vsub(comWorld, mrotate(b->matrix, b->com)));
	if (b->autoSleep && vdot(v, v) < SLEEP_SPEED2 && vdot(w, w) < SLEEP_SPEED2) {
		if (++b->stillSteps >= SLEEP_STEPS) {
			b->sleeping = 1;
			b->veloc = b->omega = v3(0, 0, 0);
		}
	} else
		b->stillSteps = 0;
}

static void substep(World *w, float dt)
{
	unsigned t0 = clockNow(w);
	for (Body *b = w->firstBody; b; b = b->next)
		memcpy(b->stepStart, b->matrix, sizeof(b->matrix));
	for (Body *b = w->firstBody; b; b = b->next)
		if (isActive(b)) {
			b->force = b->torque = v3(0, 0, 0);
			if (b->forceCallback)
				b->forceCallback(b, dt, 0);
		}
	for (Joint *j = w->firstJoint; j; j = j->next) {
		NewtonHingeSliderUpdateDesc desc = { 0.0f, -1.0e30f, 1.0e30f, dt };
		if (j->ballCallback) j->ballCallback(j, dt);
		if (j->hingeCallback) j->hingeCallback(j, &desc);
		if (j->submit) { j->rowCount = 0; j->submit(j, dt, 0); }
	}
	for (Body *b = w->firstBody; b; b = b->next)
		if (isActive(b)) {
			b->veloc = vadd(b->veloc, vscale(b->force, dt / b->mass));
			b->omega = vadd(b->omega, vscale(angularAccel(b, b->torque), dt));
			b->veloc = vscale(b->veloc, fmaxf(0.0f, 1.0f - b->linearDamping * dt));
			vec3 local = munrotate(b->matrix, b->omega), d = b->angularDamping;
			local = v3(local.x * fmaxf(0, 1 - d.x * dt), local.y * fmaxf(0, 1 - d.y * dt), local.z * fmaxf(0, 1 - d.z * dt));
			b->omega = mrotate(b->matrix, local);
		}
	unsigned t1 = clockNow(w);
	makeContacts(w, dt);
	unsigned t2 = clockNow(w);

	/* islands: dynamic bodies joined by joints or contacts */
	int n = w->bodyCount, i = 0;
	Body **all = (Body **)nalloc(w, sizeof(Body *) * (n + 1));
	int *parent = (int *)nalloc(w, sizeof(int) * (n + 1));
	for (Body *b = w->firstBody; b; b = b->next, i++) {
		all[i] = b;
		b->island = i;
		parent[i] = i;
	}
	for (Joint *j = w->firstJoint; j; j = j->next)
		if (isDynamic(j->child) && isDynamic(j->parent))
			parent[islandRoot(parent, j->child->island)] = islandRoot(parent, j->parent->island);
	for (Contact *c = w->contacts; c; c = c->next)
		if (isDynamic(c->body0) && isDynamic(c->body1))
			parent[islandRoot(parent, c->body0->island)] = islandRoot(parent, c->body1->island);
	int *frozenIsland = (int *)nalloc(w, sizeof(int) * (n + 1));
	if (w->islandUpdate) {
		Body **members = (Body **)nalloc(w, sizeof(Body *) * (n + 1));
		for (int r = 0; r < n; r++) {
			if (islandRoot(parent, r) != r)
				continue;
			Island island = { members, 0 };
			for (int k = 0; k < n; k++)
				if (isActive(all[k]) && islandRoot(parent, k) == r)
					members[island.count++] = all[k];
			if (island.count > 0 && !w->islandUpdate(&island, island.count))
				frozenIsland[r] = 1;
		}
		nfree(w, members);
	}
	for (int k = 0; k < n; k++)
		if (isActive(all[k]) && !frozenIsland[islandRoot(parent, k)])
			integrate(all[k], dt);
	for (int k = 0; k < n; k++) {
		Body *b = all[k];
		vec3 p0, p1;
		/* moved by its speed, a contact or a joint this step */
		if (b->transformCallback && memcmp(b->stepStart, b->matrix, sizeof(b->matrix)) != 0)
			b->transformCallback(b, b->matrix, 0);
		bodyAABB(b, &p0, &p1);
		int outside = p1.x < w->worldMin.x || p0.x > w->worldMax.x || p1.y < w->worldMin.y || p0.y > w->worldMax.y ||
			p1.z < w->worldMin.z || p0.z > w->worldMax.z;
		if (outside && !b->outside && w->leaveWorld)
			w->leaveWorld(b, 0);
		b->outside = outside;
	}
	nfree(w, frozenIsland);
	nfree(w, parent);
	nfree(w, all);
	unsigned t3 = clockNow(w);
	w->ticks[0] += t3 - t0;
	w->ticks[1] += t2 - t1;
	w->ticks[4] += (t1 - t0) + (t3 - t2);
}

EXPORT void NewtonUpdate(void *world, float timestep)
{
	World *w = (World *)world;
	int steps = (int)ceilf(timestep * w->minFrameRate - 1.0e-4f);
	if (steps < 1)
		steps = 1;
	memset(w->ticks, 0, sizeof(w->ticks));
	for (int s = 0; s < steps; s++)
		substep(w, timestep / steps);
}

/* ---------------------------------------------------------------- meshes: a polygon list */
typedef struct { vec3 p, n; float u, v; } Corner;

typedef struct Mesh {
	int faceCount, faceCap, cornerCount, cornerCap;
	int *faceStart, *faceSize, *faceMaterial;
	Corner *corners;
} Mesh;

static void *resize(void *old, int count, int cap, size_t elem)
{
	void *p = nalloc(NULL, elem * cap);
	if (old) memcpy(p, old, elem * count);
	nfree(NULL, old);
	return p;
}

static void meshAddFace(Mesh *m, int count, const vec3 *verts, int material)
{
	if (m->faceCount == m->faceCap) {
		m->faceCap = m->faceCap ? 2 * m->faceCap : 8;
		m->faceStart = (int *)resize(m->faceStart, m->faceCount, m->faceCap, sizeof(int));
		m->faceSize = (int *)resize(m->faceSize, m->faceCount, m->faceCap, sizeof(int));
		m->faceMaterial = (int *)resize(m->faceMaterial, m->faceCount, m->faceCap, sizeof(int));
	}
	if (m->cornerCount + count > m->cornerCap) {
		int cap = m->cornerCap ? m->cornerCap : 8;
		while (cap < m->cornerCount + count) cap *= 2;
		m->corners = (Corner *)resize(m->corners, m->cornerCount, cap, sizeof(Corner));
		m->cornerCap = cap;
	}
	m->faceStart[m->faceCount] = m->cornerCount;
	m->faceSize[m->faceCount] = count;
	m->faceMaterial[m->faceCount++] = material;
	for (int i = 0; i < count; i++) {
		Corner c;
		memset(&c, 0, sizeof(c));
		c.p = verts[i];
		m->corners[m->cornerCount++] = c;
	}
}

static vec3 faceNormal(const Mesh *m, int f)
{
	vec3 n = v3(0, 0, 0);
	const Corner *c = m->corners + m->faceStart[f];
	for (int i = 0, k = m->faceSize[f]; i < k; i++) {
		vec3 a = c[i].p, b = c[(i + 1) % k].p;
		n = vadd(n, v3((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y)));
	}
	return vnorm(n);
}

static void flatNormals(Mesh *m)
{
	for (int f = 0; f < m->faceCount; f++) {
		vec3 n = faceNormal(m, f);
		for (int i = 0; i < m->faceSize[f]; i++)
			m->corners[m->faceStart[f] + i].n = n;
	}
}

static void bounds(const Mesh *m, vec3 *lo, vec3 *hi)
{
	*lo = v3(1.0e30f, 1.0e30f, 1.0e30f);
	*hi = vscale(*lo, -1);
	for (int i = 0; i < m->cornerCount; i++) {
		vec3 p = m->corners[i].p;
		*lo = v3(fminf(lo->x, p.x), fminf(lo->y, p.y), fminf(lo->z, p.z));
		*hi = v3(fmaxf(hi->x, p.x), fmaxf(hi->y, p.y), fmaxf(hi->z, p.z));
	}
}

static float ratio(float a, float lo, float hi) { return hi > lo ? (a - lo) / (hi - lo) : 0.0f; }

static int sameCorner(const Corner *a, const Corner *b) { return memcmp(a, b, sizeof(Corner)) == 0; }

/* the distinct corners; index[i] is corner i's vertex */
static int meshVertices(const Mesh *m, Corner *out, int *index)
{
	int count = 0;
	for (int i = 0; i < m->cornerCount; i++) {
		int k = 0;
		while (k < count && !sameCorner(&out[k], &m->corners[i])) k++;
		if (k == count) out[count++] = m->corners[i];
		if (index) index[i] = k;
	}
	return count;
}

static int meshMaterials(const Mesh *m, int *materials)
{
	int count = 0;
	for (int f = 0; f < m->faceCount; f++) {
		int k = 0;
		while (k < count && materials[k] != m->faceMaterial[f]) k++;
		if (k == count) materials[count++] = m->faceMaterial[f];
	}
	return count;
}

static void meshSink(void *ctx, int count, const vec3 *verts) { meshAddFace((Mesh *)ctx, count, verts, 0); }

EXPORT void *NewtonMeshCreate(void) { return nalloc(NULL, sizeof(Mesh)); }

EXPORT void *NewtonMeshCreateFromCollision(void *collision)
{
	Mesh *m = (Mesh *)NewtonMeshCreate();
	Collision *c = (Collision *)collision;
	/* the faces are taken in the shape's own space, its offset applied */
	shapeFaces(c, meshSink, m);
	for (int i = 0; i < m->cornerCount; i++)
		m->corners[i].p = mtransform(c->offset, m->corners[i].p);
	flatNormals(m);
	return m;
}

EXPORT void NewtonMeshDestroy(void *mesh)
{
	Mesh *m = (Mesh *)mesh;
	nfree(NULL, m->faceStart);
	nfree(NULL, m->faceSize);
	nfree(NULL, m->faceMaterial);
	nfree(NULL, m->corners);
	nfree(NULL, m);
}

EXPORT void NewtonMeshBeginFace(void *mesh) { ((Mesh *)mesh)->faceCount = ((Mesh *)mesh)->cornerCount = 0; }
EXPORT void NewtonMeshEndFace(void *mesh) { flatNormals((Mesh *)mesh); }

EXPORT void NewtonMeshAddFace(void *mesh, int count, const float *vertex, int stride, int material)
{
	vec3 *verts = (vec3 *)nalloc(NULL, sizeof(vec3) * (count > 0 ? count : 1));
	for (int i = 0; i < count; i++)
		verts[i] = vload((const float *)((const char *)vertex + (size_t)i * stride));
	meshAddFace((Mesh *)mesh, count, verts, material);
	nfree(NULL, verts);
}

EXPORT void NewtonMeshCalculateVertexNormals(void *mesh, float angle)
{
	Mesh *m = (Mesh *)mesh;
	float limit = cosf(angle);
	vec3 *normals = (vec3 *)nalloc(NULL, sizeof(vec3) * (m->faceCount + 1));
	for (int f = 0; f < m->faceCount; f++)
		normals[f] = faceNormal(m, f);
	for (int f = 0; f < m->faceCount; f++)
		for (int i = 0; i < m->faceSize[f]; i++) {
			Corner *c = &m->corners[m->faceStart[f] + i];
			vec3 sum = v3(0, 0, 0);
			for (int g = 0; g < m->faceCount; g++) {
				if (vdot(normals[f], normals[g]) < limit - 1.0e-6f)
					continue;
				for (int k = 0; k < m->faceSize[g]; k++)
					if (vlen(vsub(m->corners[m->faceStart[g] + k].p, c->p)) < 1.0e-5f) {
						sum = vadd(sum, normals[g]);
						break;
					}
			}
			c->n = vnorm(sum);
		}
	nfree(NULL, normals);
}

EXPORT void NewtonMeshApplySphericalMapping(void *mesh, int material)
{
	Mesh *m = (Mesh *)mesh;
	vec3 lo, hi;
	bounds(m, &lo, &hi);
	vec3 centre = vscale(vadd(lo, hi), 0.5f);
	for (int i = 0; i < m->cornerCount; i++) {
		vec3 d = vnorm(vsub(m->corners[i].p, centre));
		m->corners[i].u = atan2f(d.z, d.x) / 6.2831853f + 0.5f;
		m->corners[i].v = acosf(fmaxf(-1.0f, fminf(1.0f, d.y))) / 3.1415927f;
	}
	for (int f = 0; f < m->faceCount; f++)
		m->faceMaterial[f] = material;
}

EXPORT void NewtonMeshApplyBoxMapping(void *mesh, int front, int side, int top)
{
	Mesh *m = (Mesh *)mesh;
	vec3 lo, hi;
	bounds(m, &lo, &hi);
	for (int f = 0; f < m->faceCount; f++) {
		vec3 n = faceNormal(m, f);
		int axis = fabsf(n.x) >= fabsf(n.y) && fabsf(n.x) >= fabsf(n.z) ? 0 : (fabsf(n.y) >= fabsf(n.z) ? 1 : 2);
		int a = axis == 0 ? 2 : 0, b = axis == 1 ? 2 : 1;
		m->faceMaterial[f] = axis == 0 ? side : (axis == 1 ? top : front);
		for (int i = 0; i < m->faceSize[f]; i++) {
			Corner *c = &m->corners[m->faceStart[f] + i];
			c->u = ratio(vget(c->p, a), vget(lo, a), vget(hi, a));
			c->v = ratio(vget(c->p, b), vget(lo, b), vget(hi, b));
		}
	}
}

/* the cylinder's axis is X, as the round shapes and their images lie */
EXPORT void NewtonMeshApplyCylindricalMapping(void *mesh, int cylinderMaterial, int capMaterial)
{
	Mesh *m = (Mesh *)mesh;
	vec3 lo, hi;
	bounds(m, &lo, &hi);
	vec3 centre = vscale(vadd(lo, hi), 0.5f);
	for (int f = 0; f < m->faceCount; f++) {
		int cap = fabsf(faceNormal(m, f).x) > 0.7f;
		m->faceMaterial[f] = cap ? capMaterial : cylinderMaterial;
		for (int i = 0; i < m->faceSize[f]; i++) {
			Corner *c = &m->corners[m->faceStart[f] + i];
			if (cap) {
				c->u = ratio(c->p.y, lo.y, hi.y);
				c->v = ratio(c->p.z, lo.z, hi.z);
			} else {
				c->u = atan2f(c->p.z - centre.z, c->p.y - centre.y) / 6.2831853f + 0.5f;
				c->v = ratio(c->p.x, lo.x, hi.x);
			}
		}
	}
}

EXPORT int NewtonMeshGetVertexCount(void *mesh)
{
	Mesh *m = (Mesh *)mesh;
	Corner *out = (Corner *)nalloc(NULL, sizeof(Corner) * (m->cornerCount + 1));
	int count = meshVertices(m, out, NULL);
	nfree(NULL, out);
	return count;
}

EXPORT void NewtonMeshGetVertexStreams(void *mesh, int vStride, float *vertex, int nStride, float *normal, int uvStride, float *uv)
{
	Mesh *m = (Mesh *)mesh;
	Corner *out = (Corner *)nalloc(NULL, sizeof(Corner) * (m->cornerCount + 1));
	int count = meshVertices(m, out, NULL);
	for (int i = 0; i < count; i++) {
		vstore((float *)((char *)vertex + (size_t)i * vStride), out[i].p);
		vstore((float *)((char *)normal + (size_t)i * nStride), out[i].n);
		float *t = (float *)((char *)uv + (size_t)i * uvStride);
		t[0] = out[i].u;
		t[1] = out[i].v;
	}
	nfree(NULL, out);
}

/* material handles are positions in the order of first use; -1 past the end */
EXPORT int NewtonMeshFirstMaterial(void *mesh) { return ((Mesh *)mesh)->faceCount > 0 ? 0 : -1; }

EXPORT int NewtonMeshNextMaterial(void *mesh, int handle)
{
	Mesh *m = (Mesh *)mesh;
	int *materials = (int *)nalloc(NULL, sizeof(int) * (m->faceCount + 1));
	int count = meshMaterials(m, materials);
	nfree(NULL, materials);
	return handle + 1 < count ? handle + 1 : -1;
}

EXPORT int NewtonMeshMaterialGetMaterial(void *mesh, int handle)
{
	Mesh *m = (Mesh *)mesh;
	int *materials = (int *)nalloc(NULL, sizeof(int) * (m->faceCount + 1));
	meshMaterials(m, materials);
	int material = materials[handle];
	nfree(NULL, materials);
	return material;
}

EXPORT int NewtonMeshMaterialGetIndexCount(void *mesh, int handle)
{
	Mesh *m = (Mesh *)mesh;
	int material = NewtonMeshMaterialGetMaterial(mesh, handle), count = 0;
	for (int f = 0; f < m->faceCount; f++)
		if (m->faceMaterial[f] == material)
			count += 3 * (m->faceSize[f] - 2);
	return count;
}

/* each face of the material as a fan of triangles over the distinct vertices */
static void indexStream(Mesh *m, int handle, int *ints, short *shorts)
{
	int material = NewtonMeshMaterialGetMaterial(m, handle), k = 0;
	Corner *out = (Corner *)nalloc(NULL, sizeof(Corner) * (m->cornerCount + 1));
	int *index = (int *)nalloc(NULL, sizeof(int) * (m->cornerCount + 1));
	meshVertices(m, out, index);
	for (int f = 0; f < m->faceCount; f++) {
		if (m->faceMaterial[f] != material)
			continue;
		int *c = index + m->faceStart[f];
		for (int i = 1; i + 1 < m->faceSize[f]; i++) {
			int tri[3] = { c[0], c[i], c[i + 1] };
			for (int t = 0; t < 3; t++, k++)
				if (ints) ints[k] = tri[t]; else shorts[k] = (short)tri[t];
		}
	}
	nfree(NULL, index);
	nfree(NULL, out);
}

EXPORT void NewtonMeshMaterialGetIndexStream(void *mesh, int handle, int *index) { indexStream((Mesh *)mesh, handle, index, NULL); }
EXPORT void NewtonMeshMaterialGetIndexStreamShort(void *mesh, int handle, short *index) { indexStream((Mesh *)mesh, handle, NULL, index); }
