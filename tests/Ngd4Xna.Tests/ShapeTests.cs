/*
 * Checks collision shapes and the meshes built from them. Faces gathers the polygons that a shape
 * hands to ForEachPolygonDo under a given matrix, checking the user data and the vertex counts on
 * the way, and Bounds merges those polygons into one box so a shape's size and placement can be
 * checked. Other tests read offsets, the axis-aligned box of a body, and the size of a chamfer
 * cylinder wrapped from a handle. The mesh tests build an NGDMesh from a shape or from hand-made
 * faces, apply mappings, and walk the material list from FirstMaterial until NextMaterial returns
 * -1.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Ngd4Xna.Tests
{
    public class ShapeTests
    {
        /// <summary>
        /// The same string goes in as user data and must come back as data in each callback, and
        /// count must match the vertex array's length.
        /// </summary>
        static List<Vector3[]> Faces(NGDCollisionBase shape, Matrix matrix)
        {
            List<Vector3[]> faces = new List<Vector3[]>();
            shape.ForEachPolygonDo(matrix, (data, count, vertices, id) =>
            {
                Assert.Equal("faces", data);
                Assert.Equal(count, vertices.Length);
                faces.Add(vertices);
            }, "faces");
            return faces;
        }

        /// <summary>
        /// Flattens all face vertices into one list so the extent covers the whole shape.
        /// </summary>
        static BoundingBox Bounds(List<Vector3[]> faces)
        {
            List<Vector3> all = new List<Vector3>();
            faces.ForEach(all.AddRange);
            return BoundingBox.CreateFromPoints(all);
        }

        [Fact]
        public void ShapesHandOverTheirFacesInWorldSpace()
        {
            using (NGDWorld world = new NGDWorld())
            {
                Matrix at = Matrix.CreateTranslation(10, 0, 0);
                // A 2 x 4 x 6 box moved to x = 10 has half-sizes of 1, 2 and 3, giving the
                // asserted corners (9, -2, -3) and (11, 2, 3).
                List<Vector3[]> box = Faces(new NGDBox(world, 2, 4, 6), at);
                Assert.Equal(6, box.Count);
                Assert.All(box, f => Assert.Equal(4, f.Length));
                Assert.Equal(new BoundingBox(new Vector3(9, -2, -3), new Vector3(11, 2, 3)), Bounds(box));

                // round shapes lie along their local X
                Matrix offset = Matrix.CreateTranslation(0, 5, 0);
                // The cylinder has length 4 along local X, so around x = 10 it spans 8 to 12. The
                // offset raises it by 5, so with radius 1 its top reaches y = 6.
                List<Vector3[]> cylinder = Faces(new NGDCylinder(world, 1, 4, offset), at);
                Assert.Equal(14, cylinder.Count);
                BoundingBox bounds = Bounds(cylinder);
                Assert.Equal(8, bounds.Min.X, 4);
                Assert.Equal(12, bounds.Max.X, 4);
                Assert.Equal(6, bounds.Max.Y, 4);

                List<Vector3[]> cone = Faces(new NGDCone(world, 1, 2), Matrix.Identity);
                // Of the cone's 13 faces, 12 are triangles.
                Assert.Equal(13, cone.Count);
                Assert.Equal(12, cone.FindAll(f => f.Length == 3).Count);
                Assert.Equal(14, Faces(new NGDChamferCylinder(world, 1, 0.5f), Matrix.Identity).Count);
                // A null collision yields no faces at all.
                Assert.Empty(Faces(new NGDNullCollision(world), Matrix.Identity));
            }
        }

        [Fact]
        public void OffsetsPlaceTheShapeInTheBody()
        {
            using (NGDWorld world = new NGDWorld())
            {
                // The offset moves the shape 2 along X. With the body at y = 3, the centre is (2,
                // 3, 0), and a half-size of 0.5 gives the asserted box (1.5, 2.5, -0.5) to (2.5,
                // 3.5, 0.5).
                NGDBox box = new NGDBox(world, 1, 1, 1, Matrix.CreateTranslation(2, 0, 0));
                Assert.Equal(Matrix.CreateTranslation(2, 0, 0), box.OffsetMatrix);
                Assert.Equal(Matrix.Identity, new NGDBox(world, 1, 1, 1).OffsetMatrix);
                NGDBody body = new NGDBody(box);
                body.Matrix = Matrix.CreateTranslation(0, 3, 0);
                Vector3 p0, p1;
                body.GetAABB(out p0, out p1);
                Assert.Equal(new Vector3(1.5f, 2.5f, -0.5f), p0);
                Assert.Equal(new Vector3(2.5f, 3.5f, 0.5f), p1);
                Assert.Same(box, body.Collision);
            }
        }

        [Fact]
        public void AChamferCylinderWrappedFromAHandleReadsItsSize()
        {
            using (NGDWorld world = new NGDWorld())
            {
                NGDChamferCylinder made = new NGDChamferCylinder(world, 1.5f, 0.5f, Matrix.CreateTranslation(1, 0, 0));
                // A wrapper built from an existing handle reads the radius and length back from
                // that shape.
                NGDChamferCylinder wrapped = new NGDChamferCylinder(world, made.Handle);
                Assert.Equal(1.5f, wrapped.Radius);
                Assert.Equal(0.5f, wrapped.Length);

                // Wrapping the handle of a plain cylinder reads 0 for both sizes.
                NGDChamferCylinder notOne = new NGDChamferCylinder(world, new NGDCylinder(world, 1, 2).Handle);
                Assert.Equal(0, notOne.Radius);
                Assert.Equal(0, notOne.Length);
            }
        }

        /// <summary>
        /// Walks the material handles until -1 and returns the material ids in the order visited.
        /// </summary>
        static int[] Materials(NGDMesh mesh)
        {
            List<int> materials = new List<int>();
            for (int handle = mesh.FirstMaterial(); handle != -1; handle = mesh.NextMaterial(handle))
                materials.Add(mesh.GetMaterial(handle));
            return materials.ToArray();
        }

        [Fact]
        public void MeshFromACollisionIsMappedAndSmoothed()
        {
            using (NGDWorld world = new NGDWorld())
            using (NGDMesh mesh = new NGDMesh(new NGDBox(world, 2, 2, 2)))
            {
                // The box mesh starts with 24 vertices, four for each of 6 faces. Smoothing at an
                // angle of pi merges corners that share a position, which leaves 8 vertices whose
                // normals point straight out from the centre, such as (1, 1, 1)/√3.
                Assert.Equal(24, mesh.GetVertexCount());
                mesh.CalculateVertexNormals(MathHelper.Pi);
                VertexPositionNormalTexture[] vertices;
                mesh.GetVertex(out vertices);
                Assert.Equal(8, vertices.Length);
                Assert.All(vertices, v => Assert.Equal(Vector3.Normalize(v.Position), v.Normal));

                // Box mapping leaves three materials, read back in the order 2, 3, 1. The first
                // has 12 indices, which make four triangles.
                mesh.ApplyBoxMapping(1, 2, 3);
                Assert.Equal(new[] { 2, 3, 1 }, Materials(mesh));
                Assert.Equal(12, mesh.GetIndexCount(0));
                mesh.GetVertex(out vertices);
                // After box mapping, the U coordinate of each vertex lies between 0 and 1.
                Assert.All(vertices, v => Assert.InRange(v.TextureCoordinate.X, 0, 1));

                // Spherical mapping puts all 36 indices, the cube's 12 triangles, under the single
                // material 5.
                mesh.ApplySphericalMapping(5);
                Assert.Equal(new[] { 5 }, Materials(mesh));
                Assert.Equal(36, mesh.GetIndexCount(0));
            }
        }

        [Fact]
        public void CylindricalMappingSplitsCapsFromTheSide()
        {
            using (NGDWorld world = new NGDWorld())
            using (NGDMesh mesh = new NGDMesh(new NGDCylinder(world, 1, 2)))
            {
                // Cylindrical mapping gives two materials, 9 then 4, with 60 indices (20
                // triangles) and 72 indices (24 triangles).
                mesh.ApplyCylindricalMapping(4, 9);
                Assert.Equal(new[] { 9, 4 }, Materials(mesh));
                Assert.Equal(2 * 3 * 10, mesh.GetIndexCount(0));
                Assert.Equal(12 * 6, mesh.GetIndexCount(1));
            }
        }

        [Fact]
        public void MeshFromFacesGivesItsVerticesAndIndexStreams()
        {
            using (NGDMesh mesh = new NGDMesh())
            {
                // The quad lies in the z = 0 plane and its normal faces +Z (Backward). The
                // triangle's winding, (0,0,-1) × (1,0,0) = (0,-1,0), gives a Down normal.
                Vector3[] quad = { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) };
                Vector3[] triangle = { new Vector3(0, 0, 0), new Vector3(0, 0, -1), new Vector3(1, 0, 0) };
                mesh.BeginFace();
                mesh.AddFace(4, ref quad, 7);
                mesh.AddFace(3, ref triangle, 7);
                mesh.EndFace();
                // The quad array passed by ref keeps its four points.
                Assert.Equal(4, quad.Length);

                Vector3[] points, normals;
                Vector2[] uvs;
                mesh.GetVertexStreams(out points, out normals, out uvs);
                // Four quad corners plus three triangle corners give 7 points in face order, so
                // normals[4] is the triangle's first corner.
                Assert.Equal(7, points.Length);
                Assert.Equal(quad[2], points[2]);
                Assert.Equal(Vector3.Backward, normals[0]);
                Assert.Equal(Vector3.Down, normals[4]);

                Assert.Equal(new[] { 7 }, Materials(mesh));
                int[] index;
                mesh.GetIndexStream(0, out index);
                // each triangle's first two corners come swapped
                Assert.Equal(new[] { 1, 0, 2, 2, 0, 3, 5, 4, 6 }, index);
                short[] shorts = new short[9];
                mesh.GetIndexStream(0, ref shorts);
                Assert.Equal(new short[] { 1, 0, 2, 2, 0, 3, 5, 4, 6 }, shorts);
                // The short buffer must hold all 9 indices; a buffer of 6 throws
                // ArgumentException.
                short[] wrong = new short[6];
                Assert.Throws<ArgumentException>(() => mesh.GetIndexStream(0, ref wrong));
            }
        }
    }
}
