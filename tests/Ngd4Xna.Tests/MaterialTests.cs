/*
 * Drives a small physics scene, a static 20 x 1 x 20 floor with unit cubes dropped onto it,
 * through 1/60 s steps and checks how the material pair (0, 0) decides landing. Scene builds the
 * bodies and hooks the shared Gravity callback to the cubes; Run or HighestRise then advances the
 * world. The event tests register an overlap callback, whose return value accepts or refuses the
 * collision, and a contact callback that reads or changes a contact through its
 * NGDMaterialPairEvent. One test leaves the world's allocator and contact delegates reachable only
 * from the world, forces a garbage collection, and checks that they still fire.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Xunit;
using static Ngd4Xna.Tests.Physics;

namespace Ngd4Xna.Tests
{
    public class MaterialTests
    {
        /// <summary>
        /// A static floor whose top is at y = 0.5 and falling cubes above it.
        /// </summary>
        static NGDBody[] Scene(NGDWorld world, params Vector3[] starts)
        {
            // No mass is set on the floor, so it stays static; only the cubes are returned,
            // because the tests never need the floor again.
            new NGDBody(new NGDBox(world, 20, 1, 20));
            NGDBody[] boxes = new NGDBody[starts.Length];
            for (int i = 0; i < starts.Length; i++)
            {
                // A unit cube of mass 1 rests with its centre at y = 1: the floor top at 0.5 plus
                // half the cube's size.
                boxes[i] = Box(world, 1, starts[i], 1);
                // Gravity adds -10 times the body's mass each step, so these cubes fall at 10
                // m/s².
                boxes[i].OnForceAndTorque += Gravity;
            }
            return boxes;
        }

        /// <summary>
        /// Steps one frame at a time and keeps the largest upward Y velocity seen. Because rise
        /// starts at 0, a box that never moves up reports 0 rather than its falling speed.
        /// </summary>
        static float HighestRise(NGDWorld world, NGDBody box, int steps)
        {
            float rise = 0;
            for (int i = 0; i < steps; i++)
            {
                Run(world, 1);
                rise = Math.Max(rise, box.Velocity.Y);
            }
            return rise;
        }

        [Fact]
        public void PairDefaultsDecideWhetherAndHowABoxLands()
        {
            using (NGDWorld world = new NGDWorld())
            {
                // Starting at y = 3 puts the cube 2 m above its resting height of 1.
                NGDBody box = Scene(world, new Vector3(0, 3, 0))[0];
                Run(world, 120);
                Assert.Equal(1, box.Matrix.Translation.Y, 1);
                Assert.Equal(0, box.Velocity.Y, 2);
            }
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody box = Scene(world, new Vector3(0, 3, 0))[0];
                // With collisions off for the pair, the cube falls freely for 2 s: 3 - 0.5 * 10 *
                // 2² = -17, well below -5.
                new NGDMaterialPair(world, 0, 0).SetDefaultCollidable(false);
                Run(world, 120);
                Assert.True(box.Matrix.Translation.Y < -5);
            }
            using (NGDWorld world = new NGDWorld())
            {
                // The two cubes stand 10 apart so they never touch. The first measures the default
                // bounce, and the second is reused after the pair changes.
                NGDBody[] boxes = Scene(world, new Vector3(-5, 3, 0), new Vector3(5, 3, 0));
                // dropped 2 m, a box lands at about 6.3 m/s and the default elasticity 0.4 sends it back up at 2.5
                Assert.InRange(HighestRise(world, boxes[0], 120), 2, 3);
                new NGDMaterialPair(world, 0, 0).SetDefaultElasticity(1);
                // The second cube has already landed during the first 120 steps, so it is put back
                // at its drop height and at rest before the elastic drop.
                boxes[1].Matrix = Matrix.CreateTranslation(5, 3, 0);
                boxes[1].Velocity = Vector3.Zero;
                // With elasticity 1 the rebound keeps the whole landing speed of about 6.3 m/s.
                Assert.True(HighestRise(world, boxes[1], 120) > 6);
            }
        }

        [Fact]
        public void CollisionEventsAcceptOrRefuseAndHandOverTheContact()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody box = Scene(world, new Vector3(0, 3, 0))[0];
                // Sleep is turned off so the resting box keeps being simulated while its contacts
                // are checked.
                box.AutoSleep = false;
                NGDMaterialPair pair = new NGDMaterialPair(world, 0, 0);
                // While accept is false, the overlap callback refuses the collision, so the box
                // falls through the floor and the contact callback never runs.
                bool accept = false;
                List<NGDMaterialPairEvent> overlaps = new List<NGDMaterialPairEvent>();
                List<string> contacts = new List<string>();
                Vector3 position = Vector3.Zero, normal = Vector3.Zero;
                float speed = 0;
                // The last argument comes back as UserData on the events. The overlap lambda
                // asserts that the box is body1, so the floor arrives as body0.
                pair.SetCollisionEvents(
                    (e, body0, body1, thread) => { overlaps.Add(e); Assert.Same(box, body1); return accept; },
                    (joint, timestep, thread) =>
                    {
                        // A single contact is expected per joint, so the next contact after the
                        // first must be null.
                        NGDContact contact = joint.GetFirstContact();
                        Assert.Null(joint.GetNextContact(contact));
                        NGDMaterialPairEvent e = contact.GetMaterialPairEvent();
                        contacts.Add((string)e.UserData);
                        e.GetPositionAndNormal(ref position, ref normal);
                        // Keeps the peak normal speed; a 2 m fall at 10 m/s² lands at about 6.3
                        // m/s, which passes the check against 5.
                        speed = Math.Max(speed, e.GetNormalSpeed());
                        Assert.Equal(0u, e.GetFaceAttribute());
                        Assert.Equal(Vector3.Zero, e.GetForce());
                    },
                    "pair data");

                Run(world, 60);
                Assert.NotEmpty(overlaps);
                Assert.Equal("pair data", overlaps[0].UserData);
                Assert.Empty(contacts);
                Assert.True(box.Matrix.Translation.Y < 0);

                // The box is reset to its drop height and the callback is switched to accept, so
                // the second run lands it on the floor.
                box.Matrix = Matrix.CreateTranslation(0, 3, 0);
                box.Velocity = Vector3.Zero;
                accept = true;
                Run(world, 120);
                Assert.Equal("pair data", contacts[0]);
                // The contact normal points up out of the floor, and the contact lies on the
                // floor's top face at y = 0.5.
                Assert.Equal(Vector3.Up, normal);
                Assert.Equal(0.5f, position.Y, 1);
                Assert.True(speed > 5);
                Assert.Equal(1, box.Matrix.Translation.Y, 1);

                // Once the box rests, it holds one contact joint; the joint after it has a zero
                // handle, which ends the walk.
                NGDContactJoint first = box.GetFirstContactJoint();
                Assert.NotEqual(IntPtr.Zero, first.Handle);
                Assert.Equal(IntPtr.Zero, box.NextContactJoint(first).Handle);
            }
        }

        /// <summary>
        /// A world whose allocator delegates and collision pair only the library keeps; counts
        /// allocations, frees and contacts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static NGDWorld WorldWithDroppedCallbacks(int[] counts)
        {
            // counts[0] counts allocations, counts[1] counts frees and counts[2] counts contact
            // callbacks. The lambdas are held only by the world that is returned.
            NGDWorld world = new NGDWorld(
                size => { counts[0]++; return Marshal.AllocHGlobal(size); },
                (p, size) => { counts[1]++; Marshal.FreeHGlobal(p); });
            Scene(world, new Vector3(0, 3, 0));
            // The pair object is never stored, so after this returns only the world refers to it
            // and its contact callback.
            new NGDMaterialPair(world, 0, 0).SetCollisionEvents(null, (joint, timestep, thread) => counts[2]++, null);
            return world;
        }

        [Fact]
        public void DroppedPairsAndAllocatorsStillAnswerAfterACollection()
        {
            int[] counts = new int[3];
            using (NGDWorld world = WorldWithDroppedCallbacks(counts))
            {
                // The collection and finalizer wait would reclaim delegates that only managed code
                // held. The snapshot is taken afterwards because building the scene has already
                // allocated.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                int allocations = counts[0], frees = counts[1];
                Run(world, 60);
                Assert.True(counts[0] > allocations);
                Assert.True(counts[1] > frees);
                Assert.True(counts[2] > 0);
            }
        }

        [Fact]
        public void ContactSettersChangeThatContact()
        {
            using (NGDWorld world = new NGDWorld())
            {
                // Four cubes stand far apart so that Touches can tell their contacts apart by
                // position. The first three start resting at y = 1, and the fourth drops from y =
                // 3.
                NGDBody[] boxes = Scene(world, new Vector3(-6, 1, -6), new Vector3(-6, 1, 6), new Vector3(6, 1, 0), new Vector3(0, 3, 0));
                NGDBody rubbing = boxes[0], sliding = boxes[1], lifted = boxes[2], bouncing = boxes[3];
                // Both resting cubes start sliding at 3 m/s along X. One keeps its friction, and
                // the other has friction disabled in the callback.
                rubbing.Velocity = sliding.Velocity = new Vector3(3, 0, 0);
                NGDMaterialPair pair = new NGDMaterialPair(world, 0, 0);
                Vector3 t0 = Vector3.Zero, t1 = Vector3.Zero;
                // The rubbing cube is not in the searched list, so its contact keeps the pair's
                // defaults.
                pair.SetCollisionEvents(null, (joint, timestep, thread) =>
                {
                    NGDMaterialPairEvent e = joint.GetFirstContact().GetMaterialPairEvent();
                    e.GetTangentDirections(ref t0, ref t1);
                    NGDBody body = Array.Find(new[] { sliding, lifted, bouncing }, b => Touches(joint, b));
                    if (body == sliding)
                    {
                        // Turning off friction in both tangent directions lets the sliding cube
                        // keep its 3 m/s.
                        e.EnableFriction1(false);
                        e.EnableFriction2(false);
                    }
                    else if (body == lifted)
                        e.SetContactNormalAcceleration(2000);
                    else if (body == bouncing)
                        e.SetElasticity(1);
                }, null);

                Run(world, 60);

                // Both tangent directions lie in the floor plane and are perpendicular to each
                // other.
                Assert.Equal(0, Vector3.Dot(t0, Vector3.Up), 5);
                Assert.Equal(0, Vector3.Dot(t0, t1), 5);
                Assert.Equal(0, rubbing.Velocity.X, 3);
                Assert.Equal(3, sliding.Velocity.X, 3);
                // A normal acceleration of 2000 lifts this cube's centre above 2, which is 1 above
                // its resting height.
                Assert.True(lifted.Matrix.Translation.Y > 2);
                Assert.True(bouncing.Matrix.Translation.Y > 1.5f);
                GC.KeepAlive(pair);
            }
        }

        /// <summary>
        /// Matches a contact whose point lies within 1 of the body's centre on X and on Z, ignoring
        /// Y. The cubes are at least 6 apart in XZ, so at most one cube matches.
        /// </summary>
        static bool Touches(NGDContactJoint joint, NGDBody body)
        {
            Vector3 position = Vector3.Zero, normal = Vector3.Zero;
            joint.GetFirstContact().GetMaterialPairEvent().GetPositionAndNormal(ref position, ref normal);
            Vector3 centre = body.Matrix.Translation;
            return Math.Abs(position.X - centre.X) < 1 && Math.Abs(position.Z - centre.Z) < 1;
        }
    }
}
