using System;
using Microsoft.Xna.Framework;

namespace Ngd4Xna.Tests
{
    /// <summary>
    /// Scene helpers for the physics tests.
    /// </summary>
    public static class Physics
    {
        public const float Step = 1.0f / 60.0f;

        public static GameTime Elapsed(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// A cube at position; with mass it is dynamic and undamped, else static.
        /// </summary>
        public static NGDBody Box(NGDWorld world, float size, Vector3 position, float mass)
        {
            NGDBody body = new NGDBody(new NGDBox(world, size, size, size));
            body.Matrix = Matrix.CreateTranslation(position);
            if (mass > 0)
            {
                body.SetMassMatrix(mass, 1, 1, 1);
                body.LinearDamping = 0;
                body.AngularDamping = Vector3.Zero;
            }
            return body;
        }

        public static void Gravity(NGDBody body, float timestep, int threadIndex)
        {
            float mass;
            Vector3 inertia;
            body.GetMassMatrix(out mass, out inertia);
            body.AddForce(new Vector3(0, -10 * mass, 0));
        }

        /// <summary>
        /// Runs the given number of fixed steps of 1/60 s.
        /// </summary>
        public static void Run(NGDWorld world, int steps)
        {
            for (int i = 0; i < steps; i++)
                world.Update(Elapsed(1.0 / 60.0));
        }
    }
}
