/*
 * Builds a physics world holding a floor slab and three boxes, advances it every Update, and draws
 * each box's image through an arc-ball camera. The bodies are wired to two callbacks. One adds
 * gravity scaled by the body's mass. The other copies each new body matrix onto its image, which
 * is how simulated motion reaches the screen. Pressing P toggles a black wireframe overlay of
 * every body's collision polygons. Keyboard edges are detected by comparing against the state
 * saved on the previous Update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Ngd4Xna.Graphics;
using Ngd4Xna.Services;

namespace Ngd4Xna.Demo.Common
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        /// <summary>
        /// Previous frame's keyboard, so a held key registers only once.
        /// </summary>
        KeyboardState lastKeyboardState;

        NGDWorld world;
        NGDImageFactory imageFactory;
        NGDLines lineDrawer;
        NGDMaterialIDFactory materialIDFactory;

        NGDArcBallCamera camera;

        /// <summary>
        /// When true, Draw overlays collision wireframes after the images.
        /// </summary>
        bool showPhysics = false;
        /// <summary>
        /// Multiplied by each body's mass in BodyForceAndTorque, so every body accelerates at the
        /// same rate.
        /// </summary>
        Vector3 gravity = new Vector3(0.0f, -9.81f, 0.0f);

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            Components.Add(new NGDFrameRate(this,
                                            new Vector2(8.0f, 8.0f), Color.Yellow));

            camera = new NGDArcBallCamera(this, ArcBallCameraMode.RollConstrained);
            Components.Add(camera);

            world = new NGDWorld();

            Components.Add(new NGDMousePickerComponent(this, world, camera));
        }

        protected override void Initialize()
        {
            InitializeCamera();
            InitializePhysics();

            IsMouseVisible = true;

            Window.Title = "Ngd4Xna 2.0 - Demo";

            base.Initialize();
        }


        void InitializeCamera()
        {
            camera.SetPerspective(MathHelper.PiOver4, 0.1f, 1000.0f);
            // Camera sits 30 units along +Z looking at the origin, where the bodies are placed.
            camera.LookAt(new Vector3(0.0f, 0.0f, 30.0f),
                          Vector3.Zero, Vector3.Up);
        }

        void InitializePhysics()
        {
            materialIDFactory = new NGDMaterialIDFactory(world);

            imageFactory = new NGDImageFactory(GraphicsDevice);
            lineDrawer = new NGDLines(GraphicsDevice);

            // A static floor, then a few boxes dropped onto it.
            for (int i = 0; i < 4; i++)
            {
                // Index 0 is the 20x1x20 floor; indices 1 to 3 are 2-unit cubes.
                NGDBox box = (i == 0) ? new NGDBox(world, 20.0f, 1.0f, 20.0f) : new NGDBox(world, 2.0f, 2.0f, 2.0f);
                NGDBody body = new NGDBody(box);
                // Floor at y = -5; boxes i = 1, 2, 3 land at x = -3, 0, 3 and y = 2, 4, 6.
                body.Matrix = (i == 0) ? Matrix.CreateTranslation(0.0f, -5.0f, 0.0f) : Matrix.CreateTranslation(3.0f * i - 6.0f, 2.0f * i, 0.0f);
                // The floor gets no SetMassMatrix call; each box gets four values of 1.
                if (i > 0)
                    body.SetMassMatrix(1.0f, 1.0f, 1.0f, 1.0f);
                body.OnForceAndTorque += BodyForceAndTorque;
                body.OnTransform += BodyTransform;
                NGDImageBase image = imageFactory.CreateBoxImage(box, (i == 0) ? NGDColor.WhitePlastic : NGDColor.Random());
                // Image starts at the body's placement; BodyTransform keeps it in step afterwards.
                image.Matrix = body.Matrix;
                // Stored on the body so BodyTransform can find the image again.
                body.ImageData = image;
            }
        }


        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = Content.Load<SpriteFont>(@"Fonts\DemoFont");
        }


        protected override void UnloadContent()
        {
        }


        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            ProcessKeyboardInput();

            world.Update(gameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);

            imageFactory.Draw(camera.ProjectionMatrix, camera.ViewMatrix);

            if (showPhysics)
                world.ForEachBodyDo(WorldForEachBodyHandler);

            base.Draw(gameTime);
        }


        #region Physics
        bool KeyPressed(KeyboardState newKeyboardState, Keys key)
        {
            // True only on the Update where the key goes from up to down.
            return (lastKeyboardState.IsKeyUp(key) && newKeyboardState.IsKeyDown(key));
        }

        void ProcessKeyboardInput()
        {
            KeyboardState keyboardState = Keyboard.GetState();

            if (KeyPressed(keyboardState, Keys.P))
            {
                showPhysics = !showPhysics;
            }

            // Saved after the checks so the next Update compares against this frame.
            lastKeyboardState = keyboardState;
        }

        void WorldForEachBodyHandler(NGDBody body)
        {
            List<VertexPositionColor> lines = new List<VertexPositionColor>();
            // Polygons come out in world space via body.Matrix, and the list rides along as
            // userData for BuildCollisionMesh.
            body.Collision.ForEachPolygonDo(body.Matrix, BuildCollisionMesh, lines);

            VertexPositionColor[] _lines = lines.ToArray();
            // One line-draw call per body, every frame the overlay is on.
            lineDrawer.Draw(ref _lines, camera.ProjectionMatrix, camera.ViewMatrix);
        }

        void BodyForceAndTorque(NGDBody body, float timestep, int threadIndex)
        {
            float mass = 0.0f;
            Vector3 inertia = new Vector3();

            body.GetMassMatrix(out mass, out inertia);

            // With mass 1, the force is (0, -9.81, 0).
            body.AddForce(mass * gravity);
        }

        void BodyTransform(NGDBody body, ref Matrix matrix, int threadIndex)
        {
            // Bodies without an image are skipped.
            if (body.ImageData != null)
                ((NGDImageBase)body.ImageData).Matrix = matrix;
        }

        void BuildCollisionMesh(object userData, int vertexCount, Vector3[] vertices, int faceId)
        {
            List<VertexPositionColor> list = (List<VertexPositionColor>)userData;

            VertexPositionColor v1, v2;
            // Starting from the last vertex makes the first segment close the polygon: for a
            // triangle a, b, c the pairs are (c,a), (a,b), (b,c).
            v1.Position = vertices[vertexCount - 1];
            v1.Color = Color.Black;

            for (int j = 0; j < vertexCount; ++j)
            {
                v2.Position = vertices[j];
                v2.Color = Color.Black;

                // Each edge adds two vertices, forming line-list pairs.
                list.Add(v1);
                list.Add(v2);

                v1 = v2;
            }
        }

        #endregion
    }
}
