/*
 * Renders each image shape off screen from chosen eye points and checks the colours of single
 * pixels. A 4 x 4 colour atlas lets a sampled colour show which texture cell a face carries.
 * DrawImage hands an image the shared projection and a view built from an eye point and an up
 * vector, and Screen.At reads one pixel back. Every drawing test runs inside UIThread.Run. The
 * asserted pixels put one world unit 16 pixels from pixel (32, 32), where the origin lands.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Ngd4Xna.Graphics;
using Xunit;

namespace Ngd4Xna.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// Eye 10 along +Z; with Vector3.Up as up, +X shows to the right and +Y upward.
        /// </summary>
        static readonly Vector3 Front = new Vector3(0, 0, 10);

        /// <summary>
        /// Wraps one image draw so that Screen.Draw returns the pixels it leaves.
        /// </summary>
        static Color[] DrawImage(NGDImageBase image, Vector3 eye, Vector3 up)
        {
            return Screen.Draw(() => image.Draw(Screen.Projection, Screen.ViewFrom(eye, up)));
        }

        /// <summary>
        /// A 4 x 4 atlas whose cell (column c, row r) has the colour (c * 60, r * 60, 200).
        /// </summary>
        static Texture2D Atlas()
        {
            Texture2D texture = new Texture2D(Screen.Device, 4, 4);
            Color[] cells = new Color[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    cells[r * 4 + c] = new Color(c * 60, r * 60, 200);
            texture.SetData(cells);
            return texture;
        }

        [Fact]
        public void BoxShowsItsAtlasCellOnEachFaceUntilTheTextureRepeats()
        {
            UIThread.Run(() =>
            {
                NGDBoxImage box = new NGDBoxImage(Screen.Device, 2, 2, 2, Screen.Effect(Atlas()));

                Color[] front = DrawImage(box, Front, Vector3.Up);
                // Both (20, 20) and (44, 44) show cell (1, 1), so before a repeat is set the whole
                // front face samples one cell.
                Assert.Equal(new Color(60, 60, 200), Screen.At(front, 20, 20));
                Assert.Equal(new Color(60, 60, 200), Screen.At(front, 44, 44));
                Color[] top = DrawImage(box, new Vector3(0, 10, 0), Vector3.Forward);
                // Seen from above with Forward as up, the top face shows column 1 of row 0.
                Assert.Equal(new Color(60, 0, 200), Screen.At(top, 32, 32));
                Color[] right = DrawImage(box, new Vector3(10, 0, 0), Vector3.Up);
                // The +X face shows column 2 of row 2.
                Assert.Equal(new Color(120, 120, 200), Screen.At(right, 32, 32));

                // With a repeat of 1 x 1 the face spans the whole atlas. Near its top-left corner
                // it shows cell (0, 0), and near its bottom-right corner it shows cell (3, 3),
                // with 3 * 60 = 180.
                box.SetTextureRepeat(1, 1);
                Color[] repeated = DrawImage(box, Front, Vector3.Up);
                Assert.Equal(new Color(0, 0, 200), Screen.At(repeated, 18, 18));
                Assert.Equal(new Color(180, 180, 200), Screen.At(repeated, 46, 46));
            });
        }

        [Fact]
        public void ImagesAreDrawnAtTheirOffsetWithinTheBodyPose()
        {
            UIThread.Run(() =>
            {
                NGDBoxImage box = new NGDBoxImage(Screen.Device, 0.5f, 0.5f, 0.5f, Screen.Effect());
                // Matrix is the body pose and OffsetMatrix places the image within it.
                box.Matrix = Matrix.CreateRotationZ(MathHelper.PiOver2) * Matrix.CreateTranslation(0, 1, 0);
                box.OffsetMatrix = Matrix.CreateTranslation(1, 0, 0);
                // the offset (1, 0, 0) turned a quarter about Z is (0, 1, 0), then lifted by 1
                Color[] pixels = DrawImage(box, Front, Vector3.Up);
                // The box lands at y 2, which is 32 pixels above the centre, so row 2 falls inside
                // it while the centre stays empty.
                Assert.Equal(Color.White, Screen.At(pixels, 32, 0 + 2));
                Assert.Equal(Color.Black, Screen.At(pixels, 32, 32));

                NGDQuadImage quad = new NGDQuadImage(Screen.Device, 1, 1, Screen.Effect());
                quad.Matrix = Matrix.CreateTranslation(-1, 0, 0);
                // The pose moves -1 along X and the offset moves +1 along Z, so the quad's centre
                // is (-1, 0, 1).
                quad.OffsetMatrix = Matrix.CreateTranslation(0, 0, 1);
                Color[] above = DrawImage(quad, new Vector3(0, 10, 0), Vector3.Forward);
                // From above with Forward as up, -X lies left and +Z lies down, so the centre
                // shows at (32 - 16, 32 + 16).
                Assert.Equal(Color.White, Screen.At(above, 16, 48));
                Assert.Equal(Color.Black, Screen.At(above, 32, 32));
            });
        }

        [Fact]
        public void CylinderDrawsItsCapsOnlyWhenCapped()
        {
            UIThread.Run(() =>
            {
                Vector3 alongAxis = new Vector3(10, 0, 0);
                NGDCylinderImage capped = new NGDCylinderImage(Screen.Device, 1, 2, 16, true, Screen.Effect());
                NGDCylinderImage open = new NGDCylinderImage(Screen.Device, 1, 2, 16, false, Screen.Effect());

                // Looking down the axis, the centre pixel hits a cap only on the capped cylinder;
                // the open tube is seen through.
                Assert.Equal(Color.White, Screen.At(DrawImage(capped, alongAxis, Vector3.Up), 32, 32));
                Assert.Equal(Color.Black, Screen.At(DrawImage(open, alongAxis, Vector3.Up), 32, 32));
                // from the side both show the tube, 2 long across X and 2 high
                Color[] side = DrawImage(open, Front, Vector3.Up);
                // At 16 pixels per unit the tube's end at x 1 is column 48, so 14 pixels right is
                // inside it and 18 is outside.
                Assert.Equal(Color.White, Screen.At(side, 32 + 14, 32));
                Assert.Equal(Color.Black, Screen.At(side, 32 + 18, 32));
                // four sides: the last quad, at the back above the axis, runs on to U 1 (column 3)
                NGDCylinderImage square = new NGDCylinderImage(Screen.Device, 1, 2, 4, false, Screen.Effect(Atlas()));
                // An R of 180 is atlas column 3.
                Assert.Equal(180, Screen.At(DrawImage(square, -Front, Vector3.Up), 36, 24).R);
            });
        }

        [Fact]
        public void ChamferCylinderIsARimAroundXWithFlatCaps()
        {
            UIThread.Run(() =>
            {
                NGDChamferCylinderImage wheel = new NGDChamferCylinderImage(Screen.Device, 1.5f, 1, 24, 8, Screen.Effect());

                // Seen along X, the centre pixel hits the flat cap.
                Assert.Equal(Color.White, Screen.At(DrawImage(wheel, new Vector3(10, 0, 0), Vector3.Up), 32, 32));
                Color[] side = DrawImage(wheel, Front, Vector3.Up);
                // 22 pixels up is 1.375 units, which is still on the rim.
                Assert.Equal(Color.White, Screen.At(side, 32, 32 - 22));
                // 12 pixels right is only 0.75 units along X, yet it is already past the wheel, so
                // the wheel is much thinner along X than it reaches across it.
                Assert.Equal(Color.Black, Screen.At(side, 32 + 12, 32));
                // The constructor must reject this set of arguments with ArgumentException.
                Assert.Throws<ArgumentException>(() => new NGDChamferCylinderImage(Screen.Device, 1, 1, 8, 6, Screen.Effect()));
            });
        }

        /// <summary>
        /// Builds by hand a Model with one bone and one mesh: a 2 x 2 square in the z = 0 plane,
        /// centred on the origin, with normals facing +Z toward the Front eye.
        /// </summary>
        static Model QuadModel(GraphicsDevice device)
        {
            VertexPositionNormalTexture[] vertices =
            {
                new VertexPositionNormalTexture(new Vector3(-1, -1, 0), Vector3.Backward, Vector2.Zero),
                new VertexPositionNormalTexture(new Vector3(-1, 1, 0), Vector3.Backward, Vector2.Zero),
                new VertexPositionNormalTexture(new Vector3(1, 1, 0), Vector3.Backward, Vector2.Zero),
                new VertexPositionNormalTexture(new Vector3(1, -1, 0), Vector3.Backward, Vector2.Zero),
            };
            VertexBuffer vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), 4, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            IndexBuffer indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, 6, BufferUsage.None);
            // Two triangles, 0-1-2 and 0-2-3, split the square along its diagonal; 6 indices over
            // 3 per triangle give PrimitiveCount 2.
            indexBuffer.SetData(new short[] { 0, 1, 2, 0, 2, 3 });

            ModelMeshPart part = new ModelMeshPart();
            part.VertexBuffer = vertexBuffer;
            part.IndexBuffer = indexBuffer;
            part.NumVertices = 4;
            part.PrimitiveCount = 2;
            ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
            // The part carries its own BasicEffect, which is distinct from the effect handed to
            // the image.
            part.Effect = new BasicEffect(device);
            ModelBone bone = new ModelBone();
            bone.Transform = Matrix.Identity;
            bone.ModelTransform = Matrix.Identity;
            // The bone and the mesh point at each other, and the bone also serves as the root;
            // identity transforms leave the vertices where they were set.
            bone.AddMesh(mesh);
            mesh.ParentBone = bone;
            Model model = new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
            model.Root = bone;
            return model;
        }

        [Fact]
        public void ModelDrawsScaledAtItsOffsetWithItsOwnEffectsAndDraw2WithTheImageEffect()
        {
            UIThread.Run(() =>
            {
                Model model = QuadModel(Screen.Device);
                // A scale of (0.5, 0.5, 1) shrinks the 2 x 2 quad to 1 x 1.
                NGDModelImage image = new NGDModelImage(Screen.Device, model, new Vector3(0.5f, 0.5f, 1), Screen.Effect());
                image.Matrix = Matrix.CreateRotationZ(MathHelper.PiOver2);
                image.OffsetMatrix = Matrix.CreateTranslation(1, 0, 0);
                // the quad shrinks to 1 x 1, moves 1 along x and turns a quarter about z: centred at (0, 1)

                Color[] lit = DrawImage(image, Front, Vector3.Up);
                // Row 16 is 1 unit up, the quad's centre; it is lit by the part's own effect, so
                // only non-black is required.
                Assert.NotEqual(Color.Black, Screen.At(lit, 32, 32 - 16));
                // Row 40 is 0.5 units below the centre line, outside a square that spans y 0.5 to
                // 1.5.
                Assert.Equal(Color.Black, Screen.At(lit, 32, 32 + 8));

                Color[] scaled = Screen.Draw(() => image.Draw2(Screen.Projection, Screen.ViewFrom(Front, Vector3.Up)));
                // Draw2 renders through the image effect, so the same spot reads pure white.
                Assert.Equal(Color.White, Screen.At(scaled, 32, 32 - 16));
                // One unit right is outside the square, which spans x -0.5 to 0.5.
                Assert.Equal(Color.Black, Screen.At(scaled, 32 + 16, 32));
            });
        }

        [Fact]
        public void ColorAppliesItsMaterialAndRandomPicksOnlyPresets()
        {
            UIThread.Run(() =>
            {
                BasicEffect effect = new BasicEffect(Screen.Device);
                // Vertex colour is switched on first, so the assert below shows that ApplyColor
                // turns it off.
                effect.VertexColorEnabled = true;
                NGDColor ruby = NGDColor.Ruby;
                NGDColor.ApplyColor(ruby, ref effect);

                Assert.Equal(ruby.Alpha, effect.Alpha);
                Assert.Equal(ruby.Ambiant, effect.AmbientLightColor);
                Assert.Equal(ruby.Diffuse, effect.DiffuseColor);
                Assert.Equal(ruby.Specular, effect.SpecularColor);
                Assert.Equal(ruby.SpecularPower, effect.SpecularPower);
                Assert.True(effect.PreferPerPixelLighting);
                Assert.False(effect.VertexColorEnabled);
                Assert.True(effect.LightingEnabled);
            });

            // Collects the name of each public property typed NGDColor; GetValue(null) reads these
            // as static properties.
            HashSet<string> presets = new HashSet<string>();
            foreach (var property in typeof(NGDColor).GetProperties())
                if (property.PropertyType == typeof(NGDColor))
                    presets.Add(((NGDColor)property.GetValue(null)).Name);
            // Each of 200 draws from Random must name one of the collected presets.
            for (int i = 0; i < 200; i++)
                Assert.Contains(NGDColor.Random().Name, presets);
        }
    }
}
