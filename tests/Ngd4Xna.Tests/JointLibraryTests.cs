/*
 * Drives the vehicle and player-controller wrappers in a physics world and checks their motion
 * against hand-worked numbers. Each test builds bodies with Box, attaches a wrapper, sets speeds
 * or commands, then advances the world with Run. The assertions imply that 30 steps span 0.5 s, so
 * a speed of 2 moves a body 1. A using block disposes each world at the end of its test.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Ngd4Xna.CustomJoints;
using Xunit;
using static Ngd4Xna.Tests.Physics;

namespace Ngd4Xna.Tests
{
    public class JointLibraryTests
    {
        [Fact]
        public void VehicleTiresAreBodiesThatSpinSteerAndSlow()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody car = Box(world, 2, new Vector3(0, 2, 0), 10);
                NGDMultiBodyVehicleWrapper vehicle = new NGDMultiBodyVehicleWrapper(Vector3.UnitX, Vector3.UnitY, car);
                Vector3 mount = new Vector3(2, -1, 2);
                // The tire body sits at the car position plus the mount: (0, 2, 0) + (2, -1, 2) =
                // (2, 1, 2). The mount is passed by ref and then reused, so changing Z to -2
                // places the rear tire.
                INGDMultiBodyTire front = vehicle.AddTire("front", ref mount, 1, 0.5f, 0.3f, 0.2f, 100, 10);
                mount.Z = -2;
                INGDMultiBodyTire rear = vehicle.AddTire("rear", ref mount, 1, 0.5f, 0.3f, 0.2f, 100, 10);

                Assert.Equal(2, vehicle.TireCount);
                Assert.Same(rear, vehicle[1]);
                Assert.Equal(new Vector3(2, 1, 2), front.Body.Matrix.Translation);
                // The tire's collision is a chamfer cylinder whose radius is the 0.5 argument.
                Assert.Equal(0.5f, ((NGDChamferCylinder)front.Body.Collision).Radius);
                List<NGDBody> bodies = new List<NGDBody>();
                world.ForEachBodyDo(bodies.Add);
                // The tire bodies join the world after the car, in the order they were added.
                Assert.Equal(new[] { car, front.Body, rear.Body }, bodies);

                car.Velocity = new Vector3(2, 0, 0);
                Assert.Equal(2, vehicle.Speed, 4);
                front.ApplyTorque(5);
                front.SteerAngle = 0.3f;
                rear.ApplyTorque(5);
                int pushes = 0, moves = 0;
                // Counting both callbacks shows that the tire body takes part in every one of the
                // 30 steps.
                front.Body.OnForceAndTorque += (b, dt, thread) => pushes++;
                front.Body.OnTransform += (NGDBody b, ref Matrix m, int thread) => moves++;
                Run(world, 30);
                Assert.Equal(30, pushes);
                Assert.Equal(30, moves);
                Assert.Equal(0.3f, front.SteerAngle);
                // The tire's Right axis is turned 0.3 about the vertical, so its dot with Z is cos
                // 0.3, about 0.955.
                Assert.Equal((float)Math.Cos(0.3), Vector3.Dot(front.Body.Matrix.Right, Vector3.UnitZ), 3);
                // The car's velocity of 2 over 0.5 s carries the tire from x 2 to x 3.
                Assert.True(Vector3.Distance(new Vector3(3, 1, 2), front.Body.Matrix.Translation) < 1.0e-3f);
                float spinning = front.Body.Omega.Length();
                Assert.True(spinning > 10);

                front.ApplyTorque(0);
                // The brake must bring the front spin to 0. Rolling drag only slows the rear,
                // leaving it between 1 and spinning - 1.
                front.ApplyBrake(10);
                rear.ApplyTorque(0);
                rear.ApplyRollingDrag(0.5f);
                Run(world, 30);
                Assert.Equal(0, front.Body.Omega.Length(), 3);
                Assert.InRange(rear.Body.Omega.Length(), 1, spinning - 1);
            }
        }

        [Fact]
        public void SlipDifferentialJoinsTwoTiresOfItsOwnCarOnly()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDMultiBodyVehicleWrapper vehicle = new NGDMultiBodyVehicleWrapper(Vector3.UnitX, Vector3.UnitY, Box(world, 2, Vector3.Zero, 10));
                NGDMultiBodyVehicleWrapper other = new NGDMultiBodyVehicleWrapper(Vector3.UnitX, Vector3.UnitY, Box(world, 2, new Vector3(10, 0, 0), 10));
                Vector3 mount = new Vector3(0, -2, 2);
                INGDMultiBodyTire left = vehicle.AddTire(null, ref mount, 1, 0.5f, 0.3f, 0.2f, 100, 10);
                mount.Z = -2;
                INGDMultiBodyTire right = vehicle.AddTire(null, ref mount, 1, 0.5f, 0.3f, 0.2f, 100, 10);
                INGDMultiBodyTire third = other.AddTire(null, ref mount, 1, 0.5f, 0.3f, 0.2f, 100, 10);

                // A differential joining a tire to itself is refused.
                Assert.False(vehicle.AddSlipDifferencial(left, left, 10));
                // Tires from two different vehicles are refused, even when the call goes to the
                // owner of one of them.
                Assert.False(other.AddSlipDifferencial(third, right, 10));
                Assert.True(vehicle.AddSlipDifferencial(left, right, 10));

                left.ApplyTorque(1);
                Run(world, 10);
                // Torque on the left tire reaches the right tire through the differential and
                // spins it positive about Z.
                Assert.True(right.Body.Omega.Z > 0);
            }
        }

        [Fact]
        public void PlayerWalksAlongItsHeadingWhileGravityPullsAlongThePin()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody player = Box(world, 1, new Vector3(0, 1, 0), 1);
                player.OnForceAndTorque += Gravity;
                NGDPlayerControllerWrapper controller = new NGDPlayerControllerWrapper(Vector3.Up, player, 0.4f);

                // At heading pi/2 and speed 3, 30 steps move the body 1.5 along -Z while X stays
                // 0.
                controller.SetVelocity(3, 0, MathHelper.PiOver2);
                Run(world, 30);
                Vector3 at = player.Matrix.Translation;
                Assert.Equal(0, at.X, 3);
                Assert.Equal(-1.5f, at.Z, 3);
                Assert.True(at.Y < 0);
                // After 0.5 s of falling, a velocity of -5 implies a pull of 10 per second
                // squared.
                Assert.Equal(-5, player.Velocity.Y, 2);
                Assert.True(Vector3.Distance(Vector3.Forward, player.Matrix.Right) < 1.0e-4f);

                // With heading 0, a second argument of 2 carries the body 1 along +Z, from -1.5 to
                // -0.5.
                controller.SetVelocity(0, 2, 0);
                Run(world, 30);
                Assert.Equal(0, player.Matrix.Translation.X, 3);
                Assert.Equal(-0.5f, player.Matrix.Translation.Z, 3);
            }
        }
    }
}
