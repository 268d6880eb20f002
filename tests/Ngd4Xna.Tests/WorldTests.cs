/*
 * Exercises NGDWorld: plain, fixed-step and frame-rate-limited updates, stored settings,
 * caller-supplied allocators, body destruction and iteration, ray and convex casts, leaving the
 * world's bounds, island vetoes and profiler ticks. Most tests build unit cubes with Physics.Box
 * and watch the callbacks the world runs during Update. Some call Dispose themselves instead of
 * using a using block, so that they can check what happens on or after disposal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Xunit;
using static Ngd4Xna.Tests.Physics;

namespace Ngd4Xna.Tests
{
    public class WorldTests
    {
        [Fact]
        public void UpdateMovesBodiesByTheirForceCallbacks()
        {
            using (NGDWorld world = new NGDWorld())
            {
                // A force of 20 on mass 2 accelerates at 10 m/s². A 0.1 s update runs 6 steps of
                // 1/60 s, so the velocity reaches 6 * 10 / 60 = 1. The position sums the velocity
                // after each step: 10 * (1 + 2 + ... + 6) / 3600 = 10 * 21 / 3600.
                NGDBody body = Box(world, 1, Vector3.Zero, 2);
                body.OnForceAndTorque += (b, dt, thread) => b.AddForce(new Vector3(20, 0, 0));

                world.Update(Elapsed(0.1));

                Assert.Equal(1.0f, body.Velocity.X, 3);
                Assert.Equal(10.0f * 21 / 3600, body.Matrix.Translation.X, 4);
            }
        }

        [Fact]
        public void FixedStepUpdateRunsWholeStepsAndCarriesTheRemainder()
        {
            using (NGDWorld world = new NGDWorld())
            {
                List<float> steps = new List<float>();
                NGDBody body = Box(world, 1, Vector3.Zero, 1);
                body.AutoSleep = false;
                // Records the dt of each force callback, so the number and length of steps can be
                // counted.
                body.OnForceAndTorque += (b, dt, thread) => steps.Add(dt);

                // a whole banked step runs, split by the minimum frame rate 60
                world.Update(Elapsed(0.25), 4);
                // A rate of 4 makes one step of 0.25 s, which the minimum frame rate 60 splits
                // into 15 substeps of 1/60 s.
                Assert.Equal(15, steps.Count);
                steps.Clear();
                // At 60 steps per second, 0.04 s holds two whole steps of 1/60 (about 0.0333 s)
                // and carries about 0.0067 s over.
                world.Update(Elapsed(0.04), 60);
                Assert.Equal(2, steps.Count);
                Assert.Equal(1.0f / 60, steps[0], 5);
                // 0.012 plus the 0.0067 carried is about 0.0187 s, which covers one step and
                // leaves about 0.002 s. The next 0.012 s gives only 0.014 s, so no step runs.
                world.Update(Elapsed(0.012), 60);
                Assert.Equal(3, steps.Count);
                world.Update(Elapsed(0.012), 60);
                Assert.Equal(3, steps.Count);
            }
            using (NGDWorld world = new NGDWorld())
            {
                int calls = 0;
                Box(world, 1, Vector3.Zero, 1).OnForceAndTorque += (b, dt, thread) => calls++;
                // A rate of 0 runs no steps at all.
                world.Update(Elapsed(0.5), 0);
                Assert.Equal(0, calls);
            }
        }

        [Fact]
        public void WorldKeepsItsSettings()
        {
            using (NGDWorld world = new NGDWorld())
            {
                // The architecture starts at Best and reads back whatever was set.
                Assert.Equal(NGDWorld.PlatformArchitecture.Best, world.GetPlatformArchitecture());
                world.SetPlatformArchitecture(NGDWorld.PlatformArchitecture.LCD);
                Assert.Equal(NGDWorld.PlatformArchitecture.LCD, world.GetPlatformArchitecture());
                world.SetPlatformArchitecture(NGDWorld.PlatformArchitecture.Enhanced);
                Assert.Equal(NGDWorld.PlatformArchitecture.Enhanced, world.GetPlatformArchitecture());
                world.ThreadsCount = 3;
                Assert.Equal(3, world.ThreadsCount);
                Assert.Equal(200, world.Version);
            }
        }

        [Fact]
        public void CallerAllocatorsHoldTheWorldsMemory()
        {
            // live counts the bytes handed out, and blocks maps each pointer to its size so the
            // free callback can check it receives the same size.
            long live = 0;
            Dictionary<IntPtr, int> blocks = new Dictionary<IntPtr, int>();
            NewtonAPI.NewtonAllocMemory alloc = size =>
            {
                IntPtr p = Marshal.AllocHGlobal(size);
                blocks[p] = size;
                live += size;
                return p;
            };
            NewtonAPI.NewtonFreeMemory free = (p, size) =>
            {
                Assert.Equal(blocks[p], size);
                blocks.Remove(p);
                live -= size;
                Marshal.FreeHGlobal(p);
            };
            // the figure is engine-wide and needs no live handle
            NGDWorld plain = new NGDWorld();
            plain.Dispose();
            // The baseline is read after Dispose.
            int before = plain.MemoryUsed;

            NGDWorld world = new NGDWorld(alloc, free);
            Box(world, 1, Vector3.Zero, 1);
            world.Update(Elapsed(0.05));
            Assert.True(live > 0);
            // The world's figure equals the baseline plus the bytes taken through the callbacks.
            Assert.Equal(before + live, world.MemoryUsed);

            world.Dispose();
            // Disposing the world returns every block through free, so live is 0 and the figure is
            // back at the baseline.
            Assert.Equal(0, live);
            Assert.Equal(before, world.MemoryUsed);
        }

        [Fact]
        public void MinimumFrameRateSplitsALongStep()
        {
            using (NGDWorld world = new NGDWorld())
            {
                List<float> steps = new List<float>();
                Box(world, 1, Vector3.Zero, 1).OnForceAndTorque += (b, dt, thread) => steps.Add(dt);
                // With the default settings, 0.1 s becomes 6 steps of 1/60 s.
                world.Update(Elapsed(0.1));
                Assert.Equal(6, steps.Count);

                steps.Clear();
                // A minimum rate of 10 caps a step at 0.1 s. Three steps of 0.35 s would be about
                // 0.117 s each, so four steps of 0.0875 s run.
                world.SetMinimumFrameRate(10);
                world.Update(Elapsed(0.35));
                Assert.Equal(4, steps.Count);
                Assert.Equal(0.35f / 4, steps[0], 5);
            }
        }

        [Fact]
        public void DestroyingBodiesOrTheWorldCallsEachBodysOnDestruction()
        {
            List<NGDBody> destroyed = new List<NGDBody>();
            NGDWorld world = new NGDWorld();
            NGDBody a = Box(world, 1, Vector3.Zero, 1), b = Box(world, 1, Vector3.One, 0);
            a.OnDestruction += destroyed.Add;
            b.OnDestruction += destroyed.Add;

            // Destroying all bodies runs OnDestruction for a and b in creation order, including
            // the static b.
            world.DestroyAllBodies();
            Assert.Equal(new[] { a, b }, destroyed);
            Assert.Equal(0, world.BodyCount);

            NGDBody c = Box(world, 1, Vector3.Zero, 1);
            c.OnDestruction += destroyed.Add;
            // Disposing the world destroys c; disposing c afterwards does not call OnDestruction a
            // second time.
            world.Dispose();
            Assert.Equal(c, destroyed[2]);
            c.Dispose();
            Assert.Equal(3, destroyed.Count);
        }

        [Fact]
        public void BodiesAreVisitedInTheWorldAndInABox()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody a = Box(world, 1, Vector3.Zero, 1), b = Box(world, 1, new Vector3(10, 0, 0), 1);
                List<NGDBody> all = new List<NGDBody>();
                // Bodies are visited in creation order, and GetNextBody after the first body gives
                // the second.
                world.ForEachBodyDo(all.Add);
                Assert.Equal(new[] { a, b }, all);
                Assert.Equal(b, world.GetNextBody(world.GetFirstBody()));

                List<NGDBody> inBox = new List<NGDBody>();
                Vector3 p0 = new Vector3(-1, -1, -1), p1 = new Vector3(1, 1, 1);
                // The box from -1 to 1 contains cube a, which spans ±0.5, but not cube b at x =
                // 10.
                world.ForEachBodyInAABBDo(ref p0, ref p1, inBox.Add);
                Assert.Equal(new[] { a }, inBox);
            }
        }

        [Fact]
        public void RayCastReportsHitsNearerThanTheFiltersLimit()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody far = Box(world, 1, new Vector3(0, 0, -5), 0);
                NGDBody near = Box(world, 1, Vector3.Zero, 0);
                Box(world, 1, new Vector3(5, 0, 0), 0);
                List<NGDBody> hits = new List<NGDBody>();
                NGDBody nearest = null;
                float param = 1;
                Vector3 normal = Vector3.Zero;
                // The filter records each hit and returns its t. The tests show that later hits
                // are then reported only if they are nearer.
                NGDWorld.RayCastFilterEvent filter = (body, n, id, t, data) =>
                {
                    Assert.Equal("data", data);
                    hits.Add(body);
                    nearest = body;
                    normal = n;
                    return param = t;
                };

                // The ray runs from z = 10 to z = -10, 20 units long. far's front face at z = -4.5
                // gives t = 14.5 / 20 = 0.725, and near's face at z = 0.5 gives 9.5 / 20 = 0.475.
                // The cube at x = 5 lies off the ray.
                world.RayCast(new Vector3(0, 0, 10), new Vector3(0, 0, -10), null, filter, "data");
                Assert.Equal(new[] { far, near }, hits);
                Assert.Equal(near, nearest);
                Assert.Equal(0.475f, param, 4);
                Assert.Equal(Vector3.Backward, normal);

                hits.Clear();
                // A prefilter that returns false for near keeps it out of the hits, so only far is
                // reported.
                world.RayCast(new Vector3(0, 0, 10), new Vector3(0, 0, -10), (body, collision, data) => body != near && collision == body.Collision, filter, "data");
                Assert.Equal(new[] { far }, hits);

                hits.Clear();
                // Returning 0 from the filter after far's hit stops near from being reported.
                world.RayCast(new Vector3(0, 0, 10), new Vector3(0, 0, -10), null, (body, n, id, t, data) => { hits.Add(body); return 0; }, null);
                Assert.Equal(new[] { far }, hits);
            }
        }

        [Fact]
        public void ConvexCastReportsEveryHitInOrder()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody far = Box(world, 1, new Vector3(0, 0, -5), 0);
                NGDBody near = Box(world, 1, Vector3.Zero, 0);
                // a body with no shape is passed through
                new NGDBody(new NGDNullCollision(world)).Matrix = Matrix.CreateTranslation(0, 0, 5);
                NGDBox shape = new NGDBox(world, 1, 1, 1);
                NGDWorld.ConvexCastReturnInfo[] info = new NGDWorld.ConvexCastReturnInfo[4];
                float hitParam = 1;

                // The cast cube's front face starts at z = 9.5 and travels 20. It reaches near's
                // face at 0.5 after 9 (0.45) and far's face at -4.5 after 14 (0.7). The info array
                // keeps its length of 4 while count gives the hits used, nearest first, and
                // hitParam becomes the nearest value.
                int count = world.ConvexCast(Matrix.CreateTranslation(0, 0, 10), new Vector3(0, 0, -10), shape, ref hitParam, null, null, ref info);

                Assert.Equal(2, count);
                Assert.Equal(4, info.Length);
                Assert.Equal(near, info[0].m_hitBody);
                Assert.Equal(far, info[1].m_hitBody);
                Assert.Equal(0.45f, info[0].m_intersectionParam, 4);
                Assert.Equal(0.7f, info[1].m_intersectionParam, 4);
                Assert.Equal(Vector3.Backward, info[0].m_normal);
                Assert.Equal(0.45f, hitParam, 4);

                // With a prefilter that accepts only far, far becomes the sole and first entry.
                count = world.ConvexCast(Matrix.CreateTranslation(0, 0, 10), new Vector3(0, 0, -10), shape, ref hitParam, null, (body, c, d) => body == far, ref info);
                Assert.Equal(1, count);
                Assert.Equal(far, info[0].m_hitBody);
            }
        }

        [Fact]
        public void LeavingTheWorldIsReportedOnce()
        {
            using (NGDWorld world = new NGDWorld())
            {
                // The world is bounded by ±10. The cube gets no force callback, so it keeps
                // falling at 60 m/s, 1 unit per step.
                world.SetWorldSize(new Vector3(-10, -10, -10), new Vector3(10, 10, 10));
                NGDBody body = Box(world, 1, Vector3.Zero, 1);
                body.Velocity = new Vector3(0, -60, 0);
                List<NGDBody> left = new List<NGDBody>();
                world.OnBodyLeaveWorld += (b, thread) => left.Add(b);

                // After 10 steps the centre has moved 10 down and no report has come yet. The next
                // 10 steps produce exactly one report.
                Run(world, 10);
                Assert.Empty(left);
                Run(world, 10);
                Assert.Equal(new[] { body }, left);
            }
        }

        [Fact]
        public void AnIslandAnsweredZeroDoesNotMove()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody held = Box(world, 1, Vector3.Zero, 1), free = Box(world, 1, new Vector3(5, 0, 0), 1);
                held.Velocity = free.Velocity = new Vector3(1, 0, 0);
                Vector3 p0 = Vector3.Zero, p1 = Vector3.Zero;
                // Each cube is alone in its island. Returning 0 keeps the island holding held from
                // moving, while 1 lets the other cube move 6 * 1/60 = 0.1 to x = 5.1.
                world.OnIslandUpdate += (island, count) =>
                {
                    Assert.Equal(1, count);
                    if (world.IslandGetBody(island, 0) != held)
                        return 1;
                    world.IslandGetBodyAABB(island, 0, ref p0, ref p1);
                    return 0;
                };

                Run(world, 6);

                Assert.Equal(0, held.Matrix.Translation.X);
                Assert.Equal(5.1f, free.Matrix.Translation.X, 4);
                // held has not moved, so its box is still ±0.5 about the origin.
                Assert.Equal(new Vector3(-0.5f), p0);
                Assert.Equal(new Vector3(0.5f), p1);
            }
        }

        [Fact]
        public void PerformanceTicksComeFromTheWorldsClock()
        {
            using (NGDWorld world = new NGDWorld())
            {
                uint now = 0;
                // Each time the world reads the clock, the time advances by 10.
                NGDWorld.GetTickCountEvent clock = () => now += 10;
                world.OnGetTickCount += clock;
                Box(world, 1, Vector3.Zero, 1);

                world.Update(Elapsed(1.0 / 60));
                // One update spans 30 ticks: 10 in collision and 20 in dynamics.
                Assert.Equal(30u, world.ReadPerformanceTicks(0, NewtonAPI.NEWTON_PROFILER_WORLD_UPDATE));
                Assert.Equal(10u, world.ReadPerformanceTicks(0, NewtonAPI.NEWTON_PROFILER_COLLISION_UPDATE));
                Assert.Equal(20u, world.ReadPerformanceTicks(0, NewtonAPI.NEWTON_PROFILER_DYNAMICS_UPDATE));

                // With the clock removed, the next update reads 0 ticks.
                world.OnGetTickCount -= clock;
                world.Update(Elapsed(1.0 / 60));
                Assert.Equal(0u, world.ReadPerformanceTicks(0, NewtonAPI.NEWTON_PROFILER_WORLD_UPDATE));
            }
        }
    }
}
