using System;
using Microsoft.Xna.Framework;
using Ngd4Xna;

// A box dropped from 5 m onto a static floor whose top is at y = 0.
NGDWorld world = new NGDWorld();
NGDBody floor = new NGDBody(new NGDBox(world, 20, 1, 20));
floor.Matrix = Matrix.CreateTranslation(0, -0.5f, 0);

NGDBody box = new NGDBody(new NGDBox(world, 1, 1, 1));
box.Matrix = Matrix.CreateTranslation(0, 5, 0);
box.SetMassMatrix(1, Vector3.One);
box.OnForceAndTorque += (body, timestep, threadIndex) => body.AddForce(new Vector3(0, -9.81f, 0));

GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25));
for (int i = 1; i <= 12; i++)
{
    world.Update(frame);
    Console.WriteLine("t = {0:0.00} s: box at y = {1:0.00}", i * 0.25, box.Matrix.Translation.Y);
}
world.Dispose();
