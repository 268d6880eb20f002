/*
 * Tests body dynamics through the wrapper. Each test builds a world with the Box helper, sets
 * mass, pose, callbacks or velocities, steps the world, and checks what the engine reports back.
 * Together they cover reading the mass back, forces and torques applied at points, impulses and
 * inverse dynamics, freezing and sleeping, adding and removing callbacks, and buoyancy.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;
using static Ngd4Xna.Tests.Physics;

namespace Ngd4Xna.Tests
{
    public class BodyTests
    {
        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Vectors are compared by distance, so a tolerance of 1e-4 absorbs float error in the
            // engine's arithmetic.
            Assert.True(Vector3.Distance(expected, actual) < 1.0e-4f, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void MassMatrixReadsBackAsSet()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody body = Box(world, 1, Vector3.Zero, 0);
                body.SetMassMatrix(2, new Vector3(3, 4, 5));
                float mass;
                Vector3 inertia;
                body.GetMassMatrix(out mass, out inertia);
                Assert.Equal(2, mass);
                Assert.Equal(new Vector3(3, 4, 5), inertia);
                // The inverses are 1/2 and 1/3 of the values set. The inertia is checked to five
                // decimals because 1/3 has no exact float.
                body.GetInvMass(ref mass, ref inertia);
                Assert.Equal(0.5f, mass);
                Assert.Equal(1.0f / 3, inertia.X, 5);
            }
        }

        [Fact]
        public void ForcesAtAPointAddTheirTorqueAboutTheCentreOfMass()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody body = Box(world, 1, new Vector3(5, 0, 0), 1);
                // The rotation comes first in the product, so the box turns half about y in place
                // and stays at (5, 0, 0).
                body.Matrix = Matrix.CreateRotationY(MathHelper.Pi) * body.Matrix;
                // The centre is given in body space; the half turn about y leaves (0, 1, 0)
                // unchanged, so in the world it sits at (5, 1, 0).
                body.CenterOfMass = new Vector3(0, 1, 0);
                body.OnForceAndTorque += (b, dt, thread) =>
                {
                    b.AddForceAtGlobalPoint(new Vector3(0, 0, 1), new Vector3(6, 1, 0));
                    // turned half about y, the local point (-1, 1, 0) and force (0, 0, -1) are the
                    // world ones above
                    b.AddForceAtLocalPoint(new Vector3(0, 0, -1), new Vector3(-1, 1, 0));
                };

                world.Update(Elapsed(Step));

                // Both forces are (0, 0, 1) in the world, so together they make (0, 0, 2).
                AssertNear(new Vector3(0, 0, 2), body.Force);
                // Each force acts at (6, 1, 0), one unit along x from the centre (5, 1, 0), so
                // each adds (1, 0, 0) × (0, 0, 1) = (0, -1, 0).
                AssertNear(new Vector3(0, -2, 0), body.Torque);
                AssertNear(new Vector3(0, 0, 2), body.ForceAcc);
            }
        }

        [Fact]
        public void ImpulseAndInverseDynamicsChangeVelocityForThePoint()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody body = Box(world, 1, Vector3.Zero, 2);
                // mass 2 and inertia 1 share the impulse 2/3 between the push and the spin
                body.AddImpulse(new Vector3(1, 0, 0), new Vector3(0, 1, 0));
                AssertNear(new Vector3(1.0f / 3, 0, 0), body.Velocity);
                AssertNear(new Vector3(0, 0, -2.0f / 3), body.Omega);
                // The velocity of the point (0, 1, 0) is v + ω × r = (1/3, 0, 0) + (2/3, 0, 0),
                // which is the requested (1, 0, 0).
                AssertNear(new Vector3(1, 0, 0), body.Velocity + Vector3.Cross(body.Omega, Vector3.Up));

                Vector3 force = Vector3.Zero;
                // Reaching (3, 0, 0) from the current 1/3 in 0.5 s takes mass 2 × (3 - 1/3) / 0.5,
                // about 10.67 along x.
                body.CalculateInverseDynamicsForce(0.5f, new Vector3(3, 0, 0), ref force);
                AssertNear(new Vector3(2 * (3 - 1.0f / 3) / 0.5f, 0, 0), force);
            }
        }

        [Fact]
        public void FrozenBodiesStayPutAndStillOnesFallAsleep()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody frozen = Box(world, 1, Vector3.Zero, 1);
                // The frozen box has gravity hooked up yet must not move. The other box has no
                // callback, so it rests and falls asleep within the twelve steps.
                frozen.OnForceAndTorque += Gravity;
                frozen.Frozen = true;
                NGDBody still = Box(world, 1, new Vector3(5, 0, 0), 1);

                Run(world, 12);
                Assert.Equal(Vector3.Zero, frozen.Matrix.Translation);
                Assert.True(still.Sleeping);

                // Setting a velocity wakes the body at once, before any step runs.
                still.Velocity = Vector3.Up;
                Assert.False(still.Sleeping);
                frozen.Frozen = false;
                Run(world, 1);
                // Once unfrozen, gravity moves the first box down in a single step, and the woken
                // box rises on its upward velocity.
                Assert.True(frozen.Matrix.Translation.Y < 0);
                Assert.True(still.Matrix.Translation.Y > 0);
            }
        }

        [Fact]
        public void ForceAndTransformCallbacksComeAndGoWithTheirSubscribers()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody body = Box(world, 1, Vector3.Zero, 1);
                // Keeping the body awake makes each Run reach its callbacks.
                body.AutoSleep = false;
                List<string> calls = new List<string>();
                NGDBody.ForceAndTorqueEvent first = (b, dt, t) => { calls.Add("first"); Gravity(b, dt, t); };
                NGDBody.ForceAndTorqueEvent second = (b, dt, t) => calls.Add("second");
                Matrix seen = Matrix.Identity;
                NGDBody.TransformEvent moved = (NGDBody b, ref Matrix m, int t) => seen = m;
                body.OnForceAndTorque += first;
                body.OnForceAndTorque += second;
                body.OnTransform += moved;

                Run(world, 1);
                // Handlers run in the order they were added, once each for the single step.
                Assert.Equal(new[] { "first", "second" }, calls);
                Assert.Equal(body.Matrix, seen);

                body.OnForceAndTorque -= first;
                body.OnForceAndTorque -= second;
                body.OnTransform -= moved;
                Vector3 velocity = body.Velocity;
                Run(world, 1);
                // After the handlers are removed nothing is recorded, and with no gravity added
                // the velocity stays the same. The body keeps moving, so the pose the handler last
                // saw falls behind.
                Assert.Equal(2, calls.Count);
                Assert.Equal(velocity, body.Velocity);
                Assert.NotEqual(body.Matrix, seen);
            }
        }

        [Fact]
        public void BuoyancyLiftsTheSubmergedShareOfATurnedBody()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody body = Box(world, 1, Vector3.Zero, 1);
                // A turn about y does not change how deep a unit box reaches, so the submerged
                // share depends only on the plane.
                body.Matrix = Matrix.CreateRotationY(MathHelper.PiOver4);
                Plane surface = new Plane(Vector3.Up, 0);
                bool inFluid = true;
                body.OnForceAndTorque += (b, dt, t) =>
                {
                    b.AddBuoyancyForce(2, 0, 0, new Vector3(0, -10, 0), (int id, IntPtr context, ref Matrix m, ref Plane plane) =>
                    {
                        // The callback is handed the body's current pose.
                        Assert.Equal(b.Matrix, m);
                        plane = surface;
                        return inFluid;
                    }, null);
                };

                Run(world, 1);
                // The surface y = 0 cuts the unit box through its middle, so half its volume is
                // under: 2 × 0.5 × 10 = 10 upward.
                Assert.Equal(10, body.Force.Y, 3);
                Assert.True(body.Velocity.Y > 0);

                // XNA's plane n·p + d = 0 with d = -1 is y = 1, above the whole box, so all of it
                // is under: 2 × 1 × 10 = 20.
                surface = new Plane(Vector3.Up, -1);
                Run(world, 1);
                Assert.Equal(20, body.Force.Y, 3);

                // When the callback reports no fluid, no buoyancy force is added at all.
                inFluid = false;
                Run(world, 1);
                Assert.Equal(Vector3.Zero, body.Force);
            }
        }
    }
}
