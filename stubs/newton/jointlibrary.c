/*
 * JointLibrary.dll stand-in, written for this project: NOT the engine's joint library.
 *
 * The native joint library behind Ngd4Xna/src/JointLibraryAPI.cs cannot be had here. This
 * file exports the functions the vehicle and player controller wrappers call, built, as the real
 * one is, on the engine's exported functions only (here the Newton.dll stand-in beside it), so the
 * bodies and joints it makes are the world's own. Each vehicle and each player controller is a
 * user joint whose callback does its work every step.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include "vecmath.h"

#define EXPORT __attribute__((visibility("default")))
#define MAX_TIRES 16

typedef void (*NewtonUserBilateralCallback)(void *joint, float timestep, int threadIndex);

/* the engine's exports this library is written on */
void *NewtonBodyGetWorld(void *body);
void *NewtonConstraintCreateUserJoint(void *world, int maxDOF, NewtonUserBilateralCallback submit, void *getInfo, void *child, void *parent);
void *NewtonCreateChamferCylinder(void *world, float radius, float height, const float *offset);
void *NewtonCreateBox(void *world, float x, float y, float z, const float *offset);
void *NewtonCreateBody(void *world, void *collision);
void NewtonReleaseCollision(void *world, void *collision);
void NewtonBodySetMassMatrix(void *body, float mass, float ixx, float iyy, float izz);
void NewtonBodyGetMatrix(void *body, float *matrix);
void NewtonBodySetMatrix(void *body, const float *matrix);
void NewtonBodyGetVelocity(void *body, float *v);
void NewtonBodySetVelocity(void *body, const float *v);
void NewtonBodyGetOmega(void *body, float *v);
void NewtonBodySetOmega(void *body, const float *v);
void NewtonBodyGetAABB(void *body, float *p0, float *p1);

static void frame(float *m, vec3 front, vec3 up, vec3 position)
{
	msetrow(m, 0, front);
	msetrow(m, 1, up);
	msetrow(m, 2, vcross(front, up));
	msetrow(m, 3, position);
	m[3] = m[7] = m[11] = 0;
	m[15] = 1;
}

/* ---------------------------------------------------------------- multi body vehicle */
typedef struct {
	void *body;
	vec3 mount;	/* in the car's space */
	float inertia, steer, torque, brake, drag, spinRate, spin;
} Tire;

typedef struct Vehicle {
	void *joint, *car;
	vec3 front, up;	/* in the car's space */
	int tireCount, diffCount;
	Tire tires[MAX_TIRES];
	int diffLeft[MAX_TIRES], diffRight[MAX_TIRES];
	float diffFriction[MAX_TIRES];
	struct Vehicle *next;
} Vehicle;

static Vehicle *vehicles;

/* newest first, so a joint handle the engine hands out again finds its new owner */
static Vehicle *vehicleOf(void *joint)
{
	for (Vehicle *v = vehicles; v; v = v->next)
		if (v->joint == joint) return v;
	return NULL;
}

static float clampf(float v, float lo, float hi) { return v < lo ? lo : (v > hi ? hi : v); }

static void vehicleSubmit(void *joint, float timestep, int threadIndex)
{
	Vehicle *v = vehicleOf(joint);
	float car[16], m[16];
	vec3 carVeloc, carOmega;
	(void)threadIndex;
	NewtonBodyGetMatrix(v->car, car);
	NewtonBodyGetVelocity(v->car, &carVeloc.x);
	NewtonBodyGetOmega(v->car, &carOmega.x);
	vec3 up = vnorm(mrotate(car, v->up)), front = vnorm(mrotate(car, v->front));
	vec3 axle = vcross(front, up);
	for (int i = 0; i < v->tireCount; i++) {
		Tire *t = &v->tires[i];
		/* spun by the torque, less the rolling drag; the brake takes speed out without reversing it */
		t->spinRate += (t->torque - t->drag * t->spinRate) / t->inertia * timestep;
		float braking = t->brake / t->inertia * timestep;
		t->spinRate = fabsf(t->spinRate) <= braking ? 0.0f : t->spinRate - copysignf(braking, t->spinRate);
	}
	for (int d = 0; d < v->diffCount; d++) {
		Tire *l = &v->tires[v->diffLeft[d]], *r = &v->tires[v->diffRight[d]];
		float slip = clampf(0.5f * (l->spinRate - r->spinRate), -v->diffFriction[d] * timestep, v->diffFriction[d] * timestep);
		l->spinRate -= slip;
		r->spinRate += slip;
	}
	for (int i = 0; i < v->tireCount; i++) {
		Tire *t = &v->tires[i];
		t->spin += t->spinRate * timestep;
		/* the tire's own X is its axle, turned by the steering about the car's up */
		vec3 tireAxle = vturn(axle, up, t->steer);
		vec3 tireUp = vturn(up, tireAxle, t->spin);
		vec3 position = vadd(mrotate(car, t->mount), mrow(car, 3));
		frame(m, tireAxle, tireUp, position);
		NewtonBodySetMatrix(t->body, m);
		vec3 veloc = vadd(carVeloc, vcross(carOmega, vsub(position, mrow(car, 3))));
		vec3 omega = vadd(carOmega, vscale(tireAxle, t->spinRate));
		NewtonBodySetVelocity(t->body, &veloc.x);
		NewtonBodySetOmega(t->body, &omega.x);
	}
}

EXPORT void *CreateCustomMultiBodyVehicle(const float *frontDir, const float *upDir, void *carBody)
{
	Vehicle *v = (Vehicle *)calloc(1, sizeof(Vehicle));
	v->car = carBody;
	v->front = vnorm(v3(frontDir[0], frontDir[1], frontDir[2]));
	v->up = vnorm(v3(upDir[0], upDir[1], upDir[2]));
	v->joint = NewtonConstraintCreateUserJoint(NewtonBodyGetWorld(carBody), 6, vehicleSubmit, NULL, carBody, NULL);
	v->next = vehicles;
	vehicles = v;
	return v->joint;
}

EXPORT int CustomMultiBodyVehicleAddTire(void *car, void *userData, const float *localPosition, float mass, float radius,
	float width, float suspensionLength, float springConst, float springDamper)
{
	Vehicle *v = vehicleOf(car);
	float m[16];
	(void)userData; (void)suspensionLength; (void)springConst; (void)springDamper;
	if (v->tireCount == MAX_TIRES)
		return -1;
	void *world = NewtonBodyGetWorld(v->car);
	void *shape = NewtonCreateChamferCylinder(world, radius, width, NULL);
	Tire *t = &v->tires[v->tireCount];
	memset(t, 0, sizeof(*t));
	t->body = NewtonCreateBody(world, shape);
	NewtonReleaseCollision(world, shape);
	t->mount = v3(localPosition[0], localPosition[1], localPosition[2]);
	t->inertia = 0.5f * mass * radius * radius;
	float side = mass * (3 * radius * radius + width * width) / 12;
	NewtonBodySetMassMatrix(t->body, mass, t->inertia, side, side);
	float car0[16];
	NewtonBodyGetMatrix(v->car, car0);
	vec3 up = vnorm(mrotate(car0, v->up)), front = vnorm(mrotate(car0, v->front));
	frame(m, vcross(front, up), up, vadd(mrotate(car0, t->mount), mrow(car0, 3)));
	NewtonBodySetMatrix(t->body, m);
	return v->tireCount++;
}

EXPORT int CustomMultiBodyVehicleAddSlipDifferencial(void *car, int left, int right, float maxFriction)
{
	Vehicle *v = vehicleOf(car);
	if (left < 0 || right < 0 || left >= v->tireCount || right >= v->tireCount || left == right || v->diffCount == MAX_TIRES)
		return 0;
	v->diffLeft[v->diffCount] = left;
	v->diffRight[v->diffCount] = right;
	v->diffFriction[v->diffCount++] = maxFriction;
	return 1;
}

EXPORT int CustomMultiBodyVehicleGetTiresCount(void *car) { return vehicleOf(car)->tireCount; }

EXPORT void *CustomMultiBodyVehicleGetTireBody(void *car, int index)
{
	Vehicle *v = vehicleOf(car);
	return index >= 0 && index < v->tireCount ? v->tires[index].body : NULL;
}

EXPORT float CustomMultiBodyVehicleGetSpeed(void *car)
{
	Vehicle *v = vehicleOf(car);
	float m[16];
	vec3 veloc;
	NewtonBodyGetMatrix(v->car, m);
	NewtonBodyGetVelocity(v->car, &veloc.x);
	return vdot(veloc, vnorm(mrotate(m, v->front)));
}

static Tire *tireOf(void *car, int index)
{
	Vehicle *v = vehicleOf(car);
	static Tire none;
	return index >= 0 && index < v->tireCount ? &v->tires[index] : &none;
}

EXPORT float CustomMultiBodyVehicleGetTireSteerAngle(void *car, int index) { return tireOf(car, index)->steer; }
EXPORT void CustomMultiBodyVehicleApplySteering(void *car, int index, float angle) { tireOf(car, index)->steer = angle; }
EXPORT void CustomMultiBodyVehicleApplyTorque(void *car, int index, float torque) { tireOf(car, index)->torque = torque; }
EXPORT void CustomMultiBodyVehicleApplyBrake(void *car, int index, float brake) { tireOf(car, index)->brake = brake; }
EXPORT void CustomMultiBodyVehicleApplyTireRollingDrag(void *car, int index, float coef) { tireOf(car, index)->drag = coef; }

/* ---------------------------------------------------------------- player controller */
typedef struct Player {
	void *joint, *body;
	vec3 pin, front;	/* front: the heading 0 direction, across the pin */
	float forward, side, heading, maxSlope, maxStairStep;
	void *verticalSensor, *horizontalSensor, *dynamicsSensor;
	struct Player *next;
} Player;

static Player *players;

static Player *playerOf(void *joint)
{
	for (Player *p = players; p; p = p->next)
		if (p->joint == joint) return p;
	return NULL;
}

static void playerSubmit(void *joint, float timestep, int threadIndex)
{
	Player *p = playerOf(joint);
	float m[16];
	vec3 veloc, still = v3(0, 0, 0);
	(void)timestep; (void)threadIndex;
	NewtonBodyGetMatrix(p->body, m);
	NewtonBodyGetVelocity(p->body, &veloc.x);
	/* upright, facing the heading; across the pin it moves at the speeds asked, along it as it fell */
	vec3 front = vturn(p->front, p->pin, p->heading);
	vec3 side = vcross(front, p->pin);
	vec3 wanted = vadd(vadd(vscale(front, p->forward), vscale(side, p->side)), vscale(p->pin, vdot(veloc, p->pin)));
	frame(m, front, p->pin, mrow(m, 3));
	NewtonBodySetMatrix(p->body, m);
	NewtonBodySetVelocity(p->body, &wanted.x);
	NewtonBodySetOmega(p->body, &still.x);
}

EXPORT void *CreateCustomPlayerController(vec3 pin, void *player, float maxStairStepFactor)
{
	Player *p = (Player *)calloc(1, sizeof(Player));
	float m[16];
	vec3 p0, p1;
	p->body = player;
	p->pin = vnorm(pin);
	NewtonBodyGetMatrix(player, m);
	vec3 front = mrow(m, 0);
	front = vsub(front, vscale(p->pin, vdot(front, p->pin)));
	if (vdot(front, front) < 1.0e-6f)
		front = vcross(p->pin, fabsf(p->pin.x) < 0.9f ? v3(1, 0, 0) : v3(0, 0, 1));
	p->front = vnorm(front);
	p->maxSlope = 0.7853982f;
	p->maxStairStep = maxStairStepFactor;
	/* the sensors are boxes the size of the player: a slice as high as a stair, and the whole body */
	void *world = NewtonBodyGetWorld(player);
	NewtonBodyGetAABB(player, &p0.x, &p1.x);
	vec3 size = vsub(p1, p0);
	p->verticalSensor = NewtonCreateBox(world, size.x, size.y * maxStairStepFactor, size.z, NULL);
	p->horizontalSensor = NewtonCreateBox(world, size.x, size.y * (1 - maxStairStepFactor), size.z, NULL);
	p->dynamicsSensor = NewtonCreateBox(world, size.x, size.y, size.z, NULL);
	p->joint = NewtonConstraintCreateUserJoint(world, 6, playerSubmit, NULL, player, NULL);
	p->next = players;
	players = p;
	return p->joint;
}

EXPORT void CustomPlayerControllerSetVelocity(void *joint, float forwardSpeed, float sideSpeed, float heading)
{
	Player *p = playerOf(joint);
	p->forward = forwardSpeed;
	p->side = sideSpeed;
	p->heading = heading;
}

EXPORT void CustomPlayerControllerSetMaxSlope(void *joint, float angle) { playerOf(joint)->maxSlope = angle; }
EXPORT float CustomPlayerControllerGetMaxSlope(void *joint) { return playerOf(joint)->maxSlope; }
EXPORT void *CustomPlayerControllerGetVerticalSensorShape(void *joint) { return playerOf(joint)->verticalSensor; }
EXPORT void *CustomPlayerControllerGetHorizontalSensorShape(void *joint) { return playerOf(joint)->horizontalSensor; }
EXPORT void *CustomPlayerControllerGetDynamicsSensorShape(void *joint) { return playerOf(joint)->dynamicsSensor; }
