/*
 * Vector and matrix helpers shared by the two stand-ins in this folder (written for this project).
 * Matrices are 16 floats, rows front, up, right, position; a point p maps to p * M.
 */
#ifndef VECMATH_H
#define VECMATH_H
#include <math.h>

typedef struct { float x, y, z; } vec3;

static inline vec3 v3(float x, float y, float z) { vec3 r = { x, y, z }; return r; }
static inline vec3 vadd(vec3 a, vec3 b) { return v3(a.x + b.x, a.y + b.y, a.z + b.z); }
static inline vec3 vsub(vec3 a, vec3 b) { return v3(a.x - b.x, a.y - b.y, a.z - b.z); }
static inline vec3 vscale(vec3 a, float s) { return v3(a.x * s, a.y * s, a.z * s); }
static inline float vdot(vec3 a, vec3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static inline vec3 vcross(vec3 a, vec3 b) { return v3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
static inline float vlen(vec3 a) { return sqrtf(vdot(a, a)); }
static inline vec3 vnorm(vec3 a) { float l = vlen(a); return l > 1.0e-12f ? vscale(a, 1.0f / l) : a; }
static inline vec3 mrow(const float *m, int r) { return v3(m[r * 4], m[r * 4 + 1], m[r * 4 + 2]); }
static inline void msetrow(float *m, int r, vec3 v) { m[r * 4] = v.x; m[r * 4 + 1] = v.y; m[r * 4 + 2] = v.z; }
static inline vec3 mrotate(const float *m, vec3 v) { return vadd(vadd(vscale(mrow(m, 0), v.x), vscale(mrow(m, 1), v.y)), vscale(mrow(m, 2), v.z)); }

/* v turned by angle about the unit axis (Rodrigues) */
static inline vec3 vturn(vec3 v, vec3 axis, float angle)
{
	float c = cosf(angle), s = sinf(angle);
	return vadd(vadd(vscale(v, c), vscale(vcross(axis, v), s)), vscale(axis, vdot(axis, v) * (1 - c)));
}

#endif
