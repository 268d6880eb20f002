/*
 * Checks joint classes in a physics world. It covers the values they report after the world steps,
 * how they are found from their bodies and the world, and what frames and rows subclasses of the
 * custom joint bases compute. Bodies come from Box and the world advances with Run; 30 steps span
 * 0.5 s, so a spin of Spin turns 0.3. Two probe subclasses override a hook of their base to record
 * what it computes each step, and the tests compare those records with worked values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Ngd4Xna.CustomJoints;
using Xunit;
using static Ngd4Xna.Tests.Physics;

namespace Ngd4Xna.Tests
{
    public class JointTests
    {
        /// <summary>
        /// Spin in radians per second: 30 steps at 1/60 s turn a body 0.6 * 0.5 = 0.3.
        /// </summary>
        const float Spin = 0.6f;

        [Fact]
        public void BallJointReportsTheChildsTurnEachStep()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody parent = Box(world, 1, Vector3.Zero, 0), child = Box(world, 1, new Vector3(0, -2, 0), 1);
                NGDBallJoint ball = new NGDBallJoint(world, Vector3.Zero, child, parent);
                int changes = 0;
                // OnChange fires once per step and passes the joint itself.
                ball.OnChange += j => { Assert.Same(ball, j); changes++; };
                child.Omega = new Vector3(0, 0, Spin);
                // with no parent the joint holds to the world
                NGDBody loose = Box(world, 1, new Vector3(0, 5, 0), 1);
                NGDBallJoint toWorld = new NGDBallJoint(world, new Vector3(0, 5, 0), loose, null);
                loose.Omega = new Vector3(0, 0, Spin);

                Run(world, 30);

                Assert.Equal(30, changes);
                // Both joints report the 0.3 turn about Z, whether or not they have a parent body.
                Assert.Equal(Spin * 0.5f, toWorld.Angle.Z, 3);
                Assert.Equal(Spin, ball.Omega.Z, 4);
                Assert.Equal(Spin * 0.5f, ball.Angle.Z, 3);
                Assert.Equal(0, ball.Angle.X, 3);
                Assert.Equal(Vector3.Zero, ball.Force);
            }
        }

        [Fact]
        public void HingeAngleAndOmegaFollowTheChildAboutThePin()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody parent = Box(world, 1, Vector3.Zero, 0), child = Box(world, 1, new Vector3(2, 0, 0), 1);
                NGDHingeJoint hinge = new NGDHingeJoint(world, new Vector3(1, 0, 0), Vector3.UnitX, child, parent);
                int changes = 0;
                // Hinge change handlers return an int; 0 is returned here.
                hinge.OnChange += j => { changes++; return 0; };
                child.Omega = new Vector3(Spin, 0, 0);
                // with no parent the joint holds to the world
                NGDBody loose = Box(world, 1, new Vector3(0, 5, 0), 1);
                NGDHingeJoint toWorld = new NGDHingeJoint(world, new Vector3(0, 5, 0), Vector3.UnitX, loose, null);
                loose.Omega = new Vector3(Spin, 0, 0);

                Run(world, 30);

                Assert.Equal(30, changes);
                // A 0.6 spin about the X pin over 0.5 s gives 0.3.
                Assert.Equal(Spin * 0.5f, hinge.Angle, 3);
                Assert.Equal(Spin * 0.5f, toWorld.Angle, 3);
                Assert.Equal(Spin, hinge.Omega, 4);
            }
        }

        [Fact]
        public void CorkscrewPositionAndStopsComeFromTheChildsMotion()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody child = Box(world, 1, Vector3.Zero, 1);
                NGDCorkscrewJoint screw = new NGDCorkscrewJoint(world, Vector3.Zero, Vector3.UnitY, child, null);
                int changes = 0;
                screw.OnChange += j => { changes++; return 0; };
                child.Velocity = new Vector3(0, 2, 0);
                child.Omega = new Vector3(0, Spin, 0);

                Run(world, 30);

                Assert.Equal(30, changes);
                // A velocity of 2 along the Y pin over 0.5 s gives a position of 1.
                Assert.Equal(1, screw.Position, 3);
                Assert.Equal(Spin, screw.Omega, 4);
                NewtonAPI.NewtonHingeSliderUpdateDesc desc = new NewtonAPI.NewtonHingeSliderUpdateDesc();
                desc.m_timestep = 0.5f;
                // reaching 3 from 1 in 0.5 s needs a speed of 4, from 2: an acceleration of 4
                Assert.Equal(4, screw.CalculateStopAccel(ref desc, 3), 3);
                // The angle is 0.3. Reaching 0 within 0.5 s needs -0.6, which is a change of -1.2
                // from the current 0.6; over 0.5 s that is -2.4.
                Assert.Equal((-Spin * 0.5f / 0.5f - Spin) / 0.5f, screw.CalculateStopAlpha(ref desc, 0), 3);
            }
        }

        [Fact]
        public void JointsAreFoundFromTheirBodiesAndTheWorld()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody a = Box(world, 1, Vector3.Zero, 1), b = Box(world, 1, Vector3.One, 1), c = Box(world, 1, -Vector3.One, 1);
                NGDBallJoint ab = new NGDBallJoint(world, Vector3.Zero, a, b);
                NGDUpVectorJoint up = new NGDUpVectorJoint(world, Vector3.Up, c);
                Assert.Same(c, up.ChildBody);
                NGDHingeJoint ca = new NGDHingeJoint(world, Vector3.Zero, Vector3.UnitZ, c, a);

                // a belongs to ab and ca, and they are walked in the order they were created; the
                // walk ends with null after ca.
                Assert.Same(ab, a.GetFirstJoint());
                Assert.Same(ca, a.GetNextJoint(ab));
                Assert.Null(a.GetNextJoint(ca));
                List<NGDJointBase> all = new List<NGDJointBase>();
                world.ForEachJointDo(all.Add);
                // The world lists all three joints in the order they were created, including the
                // one-body up-vector joint.
                Assert.Equal(new NGDJointBase[] { ab, up, ca }, all);

                Assert.Equal(Vector3.Up, up.PinDir);
                up.PinDir = Vector3.Right;
                Assert.Equal(Vector3.Right, up.PinDir);
            }
        }

        /// <summary>
        /// Records the world frames the base computes for it each step.
        /// </summary>
        class FrameProbe : NGDCustomJointBase
        {
            /// <summary>
            /// One world frame per step for each body's side of the joint.
            /// </summary>
            public List<Matrix> Child = new List<Matrix>(), Parent = new List<Matrix>();

            public FrameProbe(NGDWorld world, Vector3 pivot, Vector3 pin, NGDBody child, NGDBody parent)
                : base(world, 1, child, parent)
            {
                // Turns the world pivot and pin into a frame local to each body, written straight
                // into the base's fields by ref.
                CalculateLocalMatrix(pivot, pin, ref LocalMatrix0, ref LocalMatrix1);
            }

            public override void GetInfo(ref NGDJointRecord info) { }

            /// <summary>
            /// Runs once per step and maps both local frames back through each body's current pose.
            /// </summary>
            protected override void SubmitConstraint(float timestep, int threadIndex)
            {
                Matrix m0 = Matrix.Identity, m1 = Matrix.Identity;
                CalculateGlobalMatrix(LocalMatrix0, LocalMatrix1, ref m0, ref m1);
                Child.Add(m0);
                Parent.Add(m1);
            }
        }

        [Fact]
        public void CustomJointsSeeTheirFrameCarriedByEachBody()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody parent = Box(world, 1, new Vector3(0, 5, 0), 1), child = Box(world, 1, new Vector3(3, 0, 0), 1);
                parent.AutoSleep = false;
                FrameProbe probe = new FrameProbe(world, new Vector3(1, 0, 0), new Vector3(2, 0, 0), child, parent);
                // The pin (2, 0, 0) is normalised to UnitX as Forward.
                Assert.Equal(Vector3.UnitX, probe.LocalMatrix0.Forward);
                // The local translation is the pivot minus the body position: (1, 0, 0) - (3, 0,
                // 0) = (-2, 0, 0) for the child and (1, 0, 0) - (0, 5, 0) = (1, -5, 0) for the
                // parent.
                Assert.Equal(new Vector3(-2, 0, 0), probe.LocalMatrix0.Translation);
                Assert.Equal(new Vector3(1, -5, 0), probe.LocalMatrix1.Translation);
                child.Velocity = new Vector3(0, 6, 0);

                Run(world, 2);

                Assert.Equal(2, probe.Child.Count);
                // The second record sits 6 * 1/60 = 0.1 above the pivot, one step of motion, so
                // the first record was taken before the child moved.
                Assert.True(Vector3.Distance(new Vector3(1, 0.1f, 0), probe.Child[1].Translation) < 1.0e-4f);
                // The parent never moves, so its frame maps back exactly onto the pivot and the
                // pin.
                Assert.Equal(new Vector3(1, 0, 0), probe.Parent[1].Translation);
                Assert.Equal(Vector3.UnitX, probe.Parent[1].Forward);
                // the engine's info record holds both attachment matrices before the limits
                Assert.Equal(128, Marshal.OffsetOf<NewtonAPI.NewtonJointRecord>("m_minLinearDof").ToInt32());
            }
        }

        [Fact]
        public void DryRollingFrictionDampsOnlyASlowSpin()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody fast = Box(world, 1, Vector3.Zero, 1), slow = Box(world, 1, new Vector3(5, 0, 0), 1);
                new NGDDryRollingFriction(world, 0.5f, 0.3f, fast);
                new NGDDryRollingFriction(world, 0.5f, 0.3f, slow);
                fast.Omega = new Vector3(0, 0, 1);
                slow.Omega = new Vector3(0, 0, 0.05f);

                Run(world, 1);

                // The fast spin keeps its 1 over one step, while the slow spin of 0.05 drops to
                // 0.01.
                Assert.Equal(1, fast.Omega.Z, 5);
                Assert.Equal(0.01f, slow.Omega.Z, 5);
            }
        }

        [Fact]
        public void SlidersMeasureTheirTravelAlongThePin()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody parent = Box(world, 1, Vector3.Zero, 0), child = Box(world, 1, new Vector3(0, 0, -2), 1);
                // Both sliders join the same bodies, with the pivot at the child and the pin along
                // Forward, which is -Z.
                NGDSlider2 slider = new NGDSlider2(world, new Vector3(0, 0, -2), Vector3.Forward, child, parent);
                NGDPoweredSlider powered = new NGDPoweredSlider(world, new Vector3(0, 0, -2), Vector3.Forward, child, parent);
                // A requested distance of 50 is expected to be held at MaxDistance.
                powered.Distance = 50;
                child.Velocity = new Vector3(0, 0, -6);

                Run(world, 10);
                // With limits off the slider leaves Distance at 0.
                Assert.Equal(0, slider.Distance);
                Assert.Equal(powered.MaxDistance, powered.Distance);

                // the joint measures before the step moves the child
                slider.EnableLimits = true;
                Run(world, 1);
                // One step after limits are on, Distance reads 6 * 10/60 = 1.0, the travel over
                // the first 10 steps.
                Assert.Equal(1.0f, slider.Distance, 4);
            }
        }

        /// <summary>
        /// Records the directions of the angular rows up-vector 2 submits.
        /// </summary>
        class UpVector2Rows : NGDUpVector2
        {
            public List<Vector3> Rows = new List<Vector3>();

            public UpVector2Rows(NGDWorld world, Vector3 pinDir, NGDBody body) : base(world, pinDir, body) { }

            /// <summary>
            /// Records each direction and still passes it to the base, so the joint keeps acting.
            /// </summary>
            protected override void AddAngularRow(float relativeAngle, Vector3 dir)
            {
                Rows.Add(dir);
                base.AddAngularRow(relativeAngle, dir);
            }
        }

        [Fact]
        public void UpVector2FramesThePinAndHoldsBothAxesAcrossIt()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody body = Box(world, 1, new Vector3(0, 2, 0), 1);
                UpVector2Rows up = new UpVector2Rows(world, new Vector3(0, 3, 0), body);
                // The pin (0, 3, 0) is normalised to Up, and the frame sits at the body position.
                Assert.Equal(Vector3.Up, up.LocalMatrix1.Forward);
                Assert.Equal(new Vector3(0, 2, 0), up.LocalMatrix1.Translation);

                // tilted about z, the rows turn about z back to the pin and hold the axis across both
                body.Matrix = Matrix.CreateRotationZ(0.1f) * Matrix.CreateTranslation(0, 2, 0);
                Run(world, 1);
                // Each step submits two angular rows.
                Assert.Equal(2, up.Rows.Count);
                Assert.True(Vector3.Distance(-Vector3.UnitZ, up.Rows[0]) < 1.0e-4f);
                Assert.True(Vector3.Distance(Vector3.UnitX, up.Rows[1]) < 1.0e-4f);

                // Setting PinDir rebuilds the frame: (2, 0, 0) gives Right as Forward, and Up x
                // Right = Forward keeps the frame right-handed.
                up.PinDir = new Vector3(2, 0, 0);
                Assert.Equal(Vector3.Right, up.LocalMatrix1.Forward);
                Assert.Equal(up.LocalMatrix1.Forward, Vector3.Cross(up.LocalMatrix1.Up, up.LocalMatrix1.Right));
            }
        }

        [Fact]
        public void SpringPullsStretchedBodiesTogetherAndPushesCompressedOnesApart()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDBody a = Box(world, 1, Vector3.Zero, 1), b = Box(world, 1, new Vector3(3, 0, 0), 1);
                // Per the asserts, 2 is the rest length and 10 is the force for each unit of
                // stretch.
                NGDSpring spring = new NGDSpring(a, Vector3.Zero, b, Vector3.Zero, 2, 10);
                // The spring acts only where a body's callback applies it, so both bodies hook it.
                a.OnForceAndTorque += (body, dt, t) => spring.ApplyForceAndTorque(body);
                b.OnForceAndTorque += (body, dt, t) => spring.ApplyForceAndTorque(body);

                Run(world, 1);
                // The bodies are 3 apart, 1 past the rest length of 2, which gives a pull of 10
                // toward each other.
                Assert.Equal(new Vector3(10, 0, 0), a.Force);
                Assert.Equal(new Vector3(-10, 0, 0), b.Force);

                // At 1 apart the spring is compressed, so the forces flip and push the bodies
                // apart.
                b.Matrix = Matrix.CreateTranslation(1, 0, 0);
                Run(world, 1);
                Assert.True(a.Force.X < 0);
                Assert.True(b.Force.X > 0);

                // attach points together: no direction, so no force
                b.Matrix = a.Matrix;
                Run(world, 1);
                Assert.Equal(Vector3.Zero, a.Force);
                Assert.Equal(Vector3.Zero, b.Force);
            }
        }
    }
}
