using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace AirCombat3D.Tests
{
    [Collection("Phone")]
    public class TerrainTests(PhoneFixture Phone)
    {
        // A still camera low over the map's middle (grid 64, 64): the mesh stays in its lists and settles
        static void Settle(TerrainGrid Grid, float FieldOfView)
        {
            // Grid 64, 64 is world 320, -320, so a cell is 5 units. The camera looks from just
            // above there, heading away along the diagonal.
            Matrix Wvp = Matrix.CreateLookAt(new Vector3(320f, 12f, -320f), new Vector3(420f, 10f, -420f), Vector3.Up)
                         * Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FieldOfView), 16f / 9f, 1f, 10000f);
            BoundingFrustum Frustum = new BoundingFrustum(Wvp);
            int Before = -1;
            // Each of the 30 updates must stay inside the lists. The last update must leave the
            // count unchanged, which shows the mesh has settled.
            for (int Ctr = 0; Ctr < 30; Ctr++)
            {
                Before = TerrainGrid.NxtTriangleList;
                Grid.UpdateFull(ref Wvp, ref Frustum);
                Assert.InRange(TerrainGrid.NxtTriangleList, 2, TerrainGrid.MaxListSize);
            }
            Assert.Equal(Before, TerrainGrid.NxtTriangleList);
        }

        [Fact]
        public void LodMeshIsBoundedSettledFinerNearTheCameraAndWhole()
        {
            TerrainGrid Grid = (TerrainGrid)Phone.Field("TheTerrainGrid");
            Grid.ReLoadTerrain(MapID.MapA);
            Settle(Grid, 45f);
            // A view wide enough to ask for more triangles than the lists hold
            Settle(Grid, 120f);
            List<ushort> Indices = new List<ushort>();
            for (int Ctr = 0; Ctr < TerrainGrid.NxtTriangleList; Ctr++)
            {
                TerrainGrid.TriangleList[Ctr].AddIndices(ref Indices);
            }
            HashSet<Point> Corners = new HashSet<Point>();
            foreach (ushort Index in Indices)
            {
                // Each index is y x 129 + x in the vertex grid.
                Corners.Add(new Point(Index % 129, Index / 129));
            }
            long Area = 0, NearArea = 0;
            int Near = 0;
            for (int Ctr = 0; Ctr < Indices.Count; Ctr += 3)
            {
                Point A = new Point(Indices[Ctr] % 129, Indices[Ctr] / 129);
                Point B = new Point(Indices[Ctr + 1] % 129, Indices[Ctr + 1] / 129);
                Point C = new Point(Indices[Ctr + 2] % 129, Indices[Ctr + 2] / 129);
                // Twice the triangle's signed area, in grid cells.
                long Cross = (long)(B.Y - A.Y) * (C.X - A.X) - (long)(B.X - A.X) * (C.Y - A.Y);
                // All clockwise seen from above, as the first two, so none is culled
                Assert.True(Cross > 0);
                Area += Cross;
                // No corner of another triangle inside an edge: no T-junction, no crack
                foreach (Point[] Edge in new[] { new[] { A, B }, new[] { B, C }, new[] { C, A } })
                {
                    // The GCD of the edge's steps counts the grid points along it. For example,
                    // edge (0,0)-(4,2) has a GCD of 2, so (2,1) is checked.
                    int Steps = (int)System.Numerics.BigInteger.GreatestCommonDivisor(Edge[1].X - Edge[0].X, Edge[1].Y - Edge[0].Y);
                    for (int Step = 1; Step < Steps; Step++)
                    {
                        Assert.DoesNotContain(new Point(Edge[0].X + (Edge[1].X - Edge[0].X) / Steps * Step,
                                                        Edge[0].Y + (Edge[1].Y - Edge[0].Y) / Steps * Step), Corners);
                    }
                }
                // The centroid lies within 10 cells of the grid middle, under the camera.
                if (Vector2.Distance(new Vector2(A.X + B.X + C.X, A.Y + B.Y + C.Y) / 3f, new Vector2(64f)) < 10f)
                {
                    NearArea += Cross;
                    Near++;
                }
            }
            // The triangles cover the map once over, the smaller near the camera
            Assert.Equal(2L * 128 * 128, Area);
            // The average near triangle must be under half the overall average: NearArea / Near <
            // (Area / count) / 2, multiplied out to avoid division.
            Assert.True(NearArea * Indices.Count / 3 < Area * Near / 2);
        }
    }
}
