/*
 * Drives the demo game on a UI thread one frame at a time. A subclass can render a frame to an
 * offscreen target and read its pixels back, find components by type, reach the private world
 * field by reflection, and project world points to the screen. The tests judge the picture by
 * counting pixel colours. They check that bodies settle with their images following. They also
 * check the keyboard toggle, and how the camera, the picker and the frame counter respond to input
 * states handed in directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ngd4Xna.Demo.Common;
using Ngd4Xna.Graphics;
using Ngd4Xna.Services;
using Xunit;

namespace Ngd4Xna.Tests
{
    /// <summary>
    /// The demo run frame by frame on the UI thread; input is handed in as states.
    /// </summary>
    public class DemoTests
    {
        class Demo : Game1
        {
            RenderTarget2D target;

            /// <summary>
            /// The frame as Game1 and its components draw it, read back.
            /// </summary>
            public Color[] Frame()
            {
                if (target == null)
                    target = new RenderTarget2D(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24);
                GraphicsDevice.SetRenderTarget(target);
                // Only Draw is called here, not Update, so taking a picture does not run the
                // game's update step.
                Draw(new GameTime(TimeSpan.Zero, TargetElapsedTime));
                // The target is unset before its data is read back.
                GraphicsDevice.SetRenderTarget(null);
                // Pixels are row-major, so (x, y) is at index y * Width + x, as the title test
                // reads them.
                Color[] pixels = new Color[target.Width * target.Height];
                target.GetData(pixels);
                return pixels;
            }

            public int Width { get { return GraphicsDevice.Viewport.Width; } }

            public T Component<T>()
            {
                foreach (IGameComponent component in Components)
                    if (component is T)
                        return (T)component;
                // With no component of that type, a reference type gives null.
                return default(T);
            }

            public NGDWorld World
            {
                // Game1 keeps the world in a private field named world. Renaming that field breaks
                // every test that uses World.
                get { return (NGDWorld)typeof(Game1).GetField("world", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
            }

            public List<NGDBody> Boxes()
            {
                List<NGDBody> boxes = new List<NGDBody>();
                World.ForEachBodyDo(body =>
                {
                    float mass;
                    Vector3 inertia;
                    body.GetMassMatrix(out mass, out inertia);
                    // Only bodies with mass count as boxes, which leaves out static bodies.
                    if (mass > 0)
                        boxes.Add(body);
                });
                return boxes;
            }

            public Point OnScreen(Vector3 position)
            {
                NGDArcBallCamera camera = Component<NGDArcBallCamera>();
                Vector3 p = GraphicsDevice.Viewport.Project(position, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
                // Project returns screen pixels with depth in Z; truncating X and Y gives the
                // pixel the picker test presses.
                return new Point((int)p.X, (int)p.Y);
            }

            public void Frames(int count)
            {
                for (int i = 0; i < count; i++)
                    RunOneFrame();
            }
        }

        static void WithDemo(Action<Demo> test)
        {
            UIThread.Run(() =>
            {
                using (Demo demo = new Demo())
                {
                    // One frame runs first, so the game has updated and drawn once before the test
                    // looks at it.
                    demo.Frames(1);
                    test(demo);
                }
            });
        }

        static int Count(Color[] pixels, Func<Color, bool> match)
        {
            int count = 0;
            foreach (Color c in pixels)
                if (match(c))
                    count++;
            return count;
        }

        static bool Yellow(Color c)
        {
            // Loose bounds on high red and green with low blue also count text pixels that are
            // partly blended with the background.
            return c.R > 200 && c.G > 200 && c.B < 80;
        }

        static MouseState MouseAt(Point at, ButtonState left, ButtonState right = ButtonState.Released, int wheel = 0)
        {
            // The middle and extra buttons stay released. The wheel value is absolute, so the
            // tracker reads the change between two states.
            return new MouseState(at.X, at.Y, wheel, left, ButtonState.Released, right, ButtonState.Released, ButtonState.Released);
        }

        [Fact]
        public void DemoStartsWithItsTitleSkyAndFrameRate()
        {
            WithDemo(demo =>
            {
                Assert.Equal("Ngd4Xna 2.0 - Demo", demo.Window.Title);
                Color[] frame = demo.Frame();
                // Most of the frame must be the clear colour, and the top-left 100 by 30 pixels
                // must hold some yellow frame-rate text.
                Assert.True(Count(frame, c => c == Color.CornflowerBlue) > frame.Length / 2);
                int yellow = 0;
                for (int y = 0; y < 30; y++)
                    for (int x = 0; x < 100; x++)
                        if (Yellow(frame[y * demo.Width + x]))
                            yellow++;
                Assert.True(yellow > 10);
            });
        }

        [Fact]
        public void BoxesFallOntoTheFloorAndTheirImagesFollow()
        {
            WithDemo(demo =>
            {
                List<NGDBody> boxes = demo.Boxes();
                Assert.Equal(3, boxes.Count);
                float[] start = boxes.ConvertAll(b => b.Matrix.Translation.Y).ToArray();

                // 240 frames give the boxes time to fall and settle.
                demo.Frames(240);

                foreach (NGDBody box in boxes)
                {
                    // Each box rests at y = -3.5 to one decimal place, and its image's Matrix
                    // equals the body's pose.
                    Assert.Equal(-3.5f, box.Matrix.Translation.Y, 1);
                    Assert.Equal(box.Matrix, ((NGDImageBase)box.ImageData).Matrix);
                }
                // The third box started more than 9 units above where it rests.
                Assert.True(start[2] > boxes[2].Matrix.Translation.Y + 9);
            });
        }

        /// <summary>
        /// Keyboard keeps its pressed keys in a private static list named _keys; changing that list
        /// makes the next Update see a key without a real keyboard.
        /// </summary>
        static readonly FieldInfo keys = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);

        static void Key(Keys key, bool down)
        {
            List<Keys> pressed = (List<Keys>)keys.GetValue(null);
            if (down) pressed.Add(key); else pressed.Remove(key);
        }

        [Fact]
        public void PTogglesTheWireframesOncePerPress()
        {
            WithDemo(demo =>
            {
                Func<int> black = () => Count(demo.Frame(), c => c == Color.Black);
                demo.Frames(240);
                // Counted after the boxes settle, so moving boxes do not change the count between
                // pictures.
                int without = black();

                Key(Keys.P, true);
                // P is held over three frames, yet only the frame it goes down toggles, so the
                // wireframes are on and add black pixels.
                demo.Frames(3);
                int with = black();
                Assert.True(with > without + 100);
                Key(Keys.P, false);
                demo.Frames(1);
                // Letting go of P does not toggle again.
                Assert.Equal(with, black());

                Key(Keys.P, true);
                demo.Frames(1);
                Key(Keys.P, false);
                // A one-frame press turns the wireframes off again. The picture is taken after the
                // key is let go, but Frame runs no Update, so the release is not seen yet.
                Assert.Equal(without, black());
            });
        }

        [Fact]
        public void CameraOrbitsOnADragAndZoomsWithTheWheel()
        {
            WithDemo(demo =>
            {
                NGDArcBallCamera camera = demo.Component<NGDArcBallCamera>();
                Func<Matrix> eye = () => Matrix.Invert(camera.ViewMatrix);
                Assert.Equal(new Vector3(0, 0, 30), eye().Translation);

                Point at = new Point(100, 100);
                // Two right-pressed states in a row make one drag of 157 pixels along x.
                camera.Update(MouseAt(at, ButtonState.Released, ButtonState.Pressed));
                camera.Update(MouseAt(new Point(100 + 157, 100), ButtonState.Released, ButtonState.Pressed));
                // 157 pixels at 0.01 radians each turn the eye a quarter round about up
                Assert.True(Vector3.Distance(new Vector3(-30, 0, 0), eye().Translation) < 0.1f);
                // Dragging 50 pixels down then tilts the eye. Its distance stays 30, it rises
                // above y = 10, and its Right stays level, so orbiting keeps the up axis.
                camera.Update(MouseAt(new Point(257, 150), ButtonState.Released, ButtonState.Pressed));
                Assert.Equal(30, eye().Translation.Length(), 3);
                Assert.True(eye().Translation.Y > 10);
                Assert.Equal(0, eye().Right.Y, 4);

                // A wheel change of 240, two notches, brings the eye in from 30 to 24.
                camera.Update(MouseAt(new Point(257, 150), ButtonState.Released, ButtonState.Released, 240));
                Assert.Equal(24, eye().Translation.Length(), 3);

                // In free mode a drag down then a drag right rolls the view, so Right tilts off
                // level, unlike the orbit above.
                NGDArcBallCamera free = new NGDArcBallCamera(demo, ArcBallCameraMode.Free);
                free.LookAt(new Vector3(0, 0, 30), Vector3.Zero, Vector3.Up);
                free.Update(MouseAt(at, ButtonState.Released, ButtonState.Pressed));
                free.Update(MouseAt(new Point(100, 200), ButtonState.Released, ButtonState.Pressed));
                free.Update(MouseAt(new Point(200, 200), ButtonState.Released, ButtonState.Pressed));
                Assert.True(Math.Abs(Matrix.Invert(free.ViewMatrix).Right.Y) > 0.1f);
            });
        }

        [Fact]
        public void PickerDragsTheBoxUnderTheMouseUntilReleased()
        {
            WithDemo(demo =>
            {
                NGDMousePickerComponent picker = demo.Component<NGDMousePickerComponent>();
                // Disabling the component stops the game's own updates from feeding it the real
                // mouse, so the test hands in states by calling Update directly.
                picker.Enabled = false;
                demo.Frames(240);
                NGDBody box = demo.Boxes()[1];
                Vector3 start = box.Matrix.Translation;
                Assert.True(box.Sleeping);

                // A press at a corner hits no body with mass, so nothing is picked. The release
                // that follows lets the next press register as a fresh one.
                picker.Update(MouseAt(new Point(5, 5), ButtonState.Pressed));
                Assert.Null(picker.PickedBody);
                picker.Update(MouseAt(new Point(5, 5), ButtonState.Released));

                Point at = demo.OnScreen(start);
                // A press over the box's centre picks it, and turning auto sleep off wakes it.
                picker.Update(MouseAt(at, ButtonState.Pressed));
                Assert.Same(box, picker.PickedBody);
                Assert.False(box.Sleeping);

                // The press is held for 120 frames over a point 4 units above. The pull lifts the
                // box to between 3 and 4.5 units above its start, and the box stays awake.
                Point above = demo.OnScreen(start + new Vector3(0, 4, 0));
                for (int i = 0; i < 120; i++)
                {
                    picker.Update(MouseAt(above, ButtonState.Pressed));
                    demo.Frames(1);
                }
                Assert.InRange(box.Matrix.Translation.Y, start.Y + 3, start.Y + 4.5f);
                Assert.False(box.Sleeping);

                float raised = box.Matrix.Translation.Y;
                // Releasing restores auto sleep, and the box then falls more than 2 units within
                // 90 frames.
                picker.Update(MouseAt(above, ButtonState.Released));
                Assert.Null(picker.PickedBody);
                Assert.True(box.AutoSleep);
                float lowest = raised;
                for (int i = 0; i < 90; i++)
                {
                    demo.Frames(1);
                    lowest = Math.Min(lowest, box.Matrix.Translation.Y);
                }
                Assert.True(lowest < raised - 2);
            });
        }

        [Fact]
        public void FrameRateShowsTheFramesDrawnEachSecond()
        {
            WithDemo(demo =>
            {
                NGDFrameRate frameRate = demo.Component<NGDFrameRate>();
                // Disabled and hidden, the counter is neither updated nor drawn by the game loop;
                // the test feeds it time and draws it by hand.
                frameRate.Enabled = false;
                frameRate.Visible = false;
                GameTime thirtieth = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 30));
                Func<int> yellow = () =>
                {
                    frameRate.Visible = true;
                    int count = Count(demo.Frame(), Yellow);
                    frameRate.Visible = false;
                    return count;
                };
                // the picture taken first is one of the frames counted
                int atStart = yellow();
                // This Update pairs with the Draw done for the first picture, so the loop's 29
                // pairs bring the count to 30 draws.
                frameRate.Update(thirtieth);
                for (int i = 1; i < 30; i++)
                {
                    frameRate.Update(thirtieth);
                    frameRate.Draw(thirtieth);
                }
                Assert.Equal(30, frameRate.FrameRate);
                // The text now shows the new figure, so the count of yellow pixels differs from
                // the first picture.
                Assert.NotEqual(atStart, yellow());
            });
        }
    }
}
