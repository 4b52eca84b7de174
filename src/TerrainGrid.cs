/*
 * Builds and draws a heightmap terrain whose drawn triangle set changes every frame. Load or
 * ReLoadTerrain copies one of four static source heightmaps into HeightMap. It then builds a
 * vertex buffer holding every grid sample with smoothed normals and seeds TriangleList with two
 * triangles covering the whole square. UpdateFull runs the live triangles through split, merge and
 * leftover passes into NewTriangleList, copies the result back and rebuilds a dynamic index
 * buffer, which DrawTerrain draws against the vertex buffer. The static HeightMap, TerrainNormals
 * and TriangleList are read by the static height, normal and line-of-sight queries, so those
 * depend on Load having run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace AirCombat3D
{
    class TerrainGrid
    {
        /// <summary>
        /// Cells per side; HeightMap holds GridWidth+1 = 129 samples per side, so the far edge has
        /// its own row and column.
        /// </summary>
        public const int GridWidth = 128;
        /// <summary>
        /// World units between neighbouring samples: sample [x, z] sits at world X = x*5 and world
        /// Z = -z*5.
        /// </summary>
        public const float GridCellWidth = 5.0f;
        /// <summary>
        /// Fixed capacity of each triangle list; the constructor fills all six arrays with this
        /// many Triangle objects up front.
        /// </summary>
        public const int MaxListSize = 2500;
        public const int MAX_INDICES = 2000;
        /// <summary>
        /// Triangle count left by the latest UpdateFull.
        /// </summary>
        public static int TotalNumberTriangles;
        /// <summary>
        /// Triangles currently drawn; only entries 0 to NxtTriangleList-1 are live, and the rest
        /// keep old contents.
        /// </summary>
        public static Triangle[] TriangleList;
        Triangle[] SplitList;
        Triangle[] MergeList;
        Triangle[] LeftOverList;
        Triangle[] RemainderList;
        /// <summary>
        /// Gathers the output of every pass in UpdateFull before it is copied back into
        /// TriangleList.
        /// </summary>
        Triangle[] NewTriangleList;
        public static int NxtTriangleList;
        int NxtSplitList;
        int NxtRemainderList;
        int NxtNewTriangleList;
        int NxtLeftOverList;
        int NxtMergeList;
        /// <summary>
        /// Active heightmap of 129 by 129 samples, indexed [x, z], filled from one of the four
        /// sources below by LoadHeightData.
        /// </summary>
        public static float[,] HeightMap;

        /// <summary>
        /// Source heightmaps for the four maps; each must be assigned, at least 128 by 128, before
        /// Load or ReLoadTerrain selects it.
        /// </summary>
        public static float[,] HeightMapA;
        public static float[,] HeightMapB;
        public static float[,] HeightMapC;
        public static float[,] HeightMapD;

        VertexBuffer terrainVertexBuffer;
        /// <summary>
        /// Indices gathered from all live triangles; cleared and refilled rather than reallocated.
        /// </summary>
        List<ushort> indicesList;
        DynamicIndexBuffer dynTerrainIndexBuffer;
        Texture2D grassTexture;
        /// <summary>
        /// One normal per cell, sized one larger than HeightMap in each direction; ReturnNormalAt
        /// reads it.
        /// </summary>
        public static Vector3[,] TerrainNormals;

        GraphicsDevice TheDevice;
        BasicEffect TheBasicEffect;

        /// <summary>
        /// Preallocates every triangle list to MaxListSize and creates the shared BasicEffect;
        /// terrain data and buffers are built only by Load.
        /// </summary>
        public TerrainGrid(GraphicsDevice ADevice)
        {
            TriangleList = new Triangle[TerrainGrid.MaxListSize];
            SplitList = new Triangle[TerrainGrid.MaxListSize];
            NewTriangleList = new Triangle[TerrainGrid.MaxListSize];
            RemainderList = new Triangle[TerrainGrid.MaxListSize];
            LeftOverList = new Triangle[TerrainGrid.MaxListSize];
            MergeList = new Triangle[TerrainGrid.MaxListSize];

            // Fills every slot so no list holds null before its first use.
            for (int ctInit = 0; ctInit < TerrainGrid.MaxListSize; ctInit++)
            {
                TriangleList[ctInit] = new Triangle();
                SplitList[ctInit] = new Triangle();
                NewTriangleList[ctInit] = new Triangle();
                MergeList[ctInit] = new Triangle();
                LeftOverList[ctInit] = new Triangle();
                RemainderList[ctInit] = new Triangle();
            }
            NxtTriangleList = 0;
            NxtSplitList = 0;
            NxtNewTriangleList = 0;
            NxtRemainderList = 0;
            NxtMergeList = 0;
            NxtLeftOverList = 0;
            TheDevice = ADevice;
            TheBasicEffect = new BasicEffect(TheDevice); 
        }

        /// <summary>
        /// Must run once before ReLoadTerrain, UpdateFull or DrawTerrain, because it allocates
        /// HeightMap, indicesList and the index buffer that they reuse.
        /// </summary>
        public void Load(MapID TheMapId, ref Texture2D TerrainTexture)
        {
            grassTexture=TerrainTexture;
            // The extra row and column let interpolation in the last cell read a second sample.
            HeightMap = new float[GridWidth+1, GridWidth+1];
            LoadHeightData(TheMapId); 
            SetupGridTerrain();
       
            // The whole grid starts as two triangles split along the diagonal from (GridWidth, 0)
            // to (0, GridWidth).
            Triangle TriangleA = new Triangle(null,new Vector2(0, 0),new Vector2(TerrainGrid.GridWidth, 0),
                new Vector2(0, TerrainGrid.GridWidth), TerrainGrid.HeightMap,0);

            Triangle TriangleB = new Triangle(null, new Vector2(TerrainGrid.GridWidth, TerrainGrid.GridWidth),
                new Vector2(0,TerrainGrid.GridWidth),new Vector2(TerrainGrid.GridWidth, 0),TerrainGrid.HeightMap,0);

            // Each names the other as its third neighbour and null for the other two, whose edges
            // lie on the grid border.
            TriangleA.AddNeighs(null, null, TriangleB);
            TriangleB.AddNeighs(null, null, TriangleA);

            TriangleList[NxtTriangleList] = TriangleA;
            NxtTriangleList++;
            TriangleList[NxtTriangleList] = TriangleB;
            NxtTriangleList++;

            indicesList = new List<ushort>();
            // Room for 7500 indices, three per triangle at MaxListSize, so the list does not
            // regrow up to that count.
            indicesList.Capacity = 7500;
            for (int ctAdd = 0; ctAdd < NxtTriangleList; ctAdd++)
            {
                TriangleList[ctAdd].AddIndices(ref indicesList);
            }
            // Sized to the first index count; UpdateIndexBuffer replaces it when a later frame
            // needs more.
            dynTerrainIndexBuffer = new DynamicIndexBuffer(TheDevice, IndexElementSize.SixteenBits, indicesList.Count, BufferUsage.WriteOnly);
            dynTerrainIndexBuffer.SetData(indicesList.ToArray(), 0, indicesList.Count, SetDataOptions.Discard);
        }

        /// <summary>
        /// Resets all list counters and rebuilds height data, vertices and the two seed triangles
        /// for another map, reusing the HeightMap array, index list and index buffer created by
        /// Load.
        /// </summary>
        public void ReLoadTerrain(MapID TheMapId)
        {
            NxtTriangleList = 0;
            NxtSplitList = 0;
            NxtNewTriangleList = 0;
            NxtRemainderList = 0;
            NxtMergeList = 0;
            NxtLeftOverList = 0;
            LoadHeightData(TheMapId);
            SetupGridTerrain();

            Triangle TriangleA = new Triangle(null, new Vector2(0, 0), new Vector2(GridWidth, 0),
                new Vector2(0, GridWidth), TerrainGrid.HeightMap,0);

            Triangle TriangleB = new Triangle(null, new Vector2(GridWidth, GridWidth),
                new Vector2(0, GridWidth), new Vector2(GridWidth, 0), TerrainGrid.HeightMap,0);

            TriangleA.AddNeighs(null, null, TriangleB);
            TriangleB.AddNeighs(null, null, TriangleA);

            TriangleList[NxtTriangleList] = TriangleA;
            NxtTriangleList++;
            TriangleList[NxtTriangleList] = TriangleB;
            NxtTriangleList++;

            // The buffer is at least as large as at Load, which held the same two seed triangles,
            // so it is written without resizing.
            indicesList.Clear();
            for (int ctAdd = 0; ctAdd < NxtTriangleList; ctAdd++)
            {
                TriangleList[ctAdd].AddIndices(ref indicesList);
            }
            dynTerrainIndexBuffer.SetData(indicesList.ToArray(), 0, indicesList.Count, SetDataOptions.Discard);
        }
            
        /// <summary>
        /// Rebuilds the vertex buffer from HeightMap; the strip indices only feed the smoothed
        /// vertex normals and are never drawn.
        /// </summary>
        void SetupGridTerrain()
        {
            VertexPositionNormalTexture[] terrainVertices = CreateTerrainVertices();
            int[] terrainIndices = CreateTerrainIndices();

            terrainVertices = GenerateNormalsForTriangleStrip(terrainVertices, terrainIndices);

            // Releases the previous map's buffer when reloading.
            if (terrainVertexBuffer != null) terrainVertexBuffer.Dispose();
            terrainVertexBuffer = new VertexBuffer(TheDevice, typeof(VertexPositionNormalTexture), terrainVertices.Length, BufferUsage.WriteOnly);
            terrainVertexBuffer.SetData(terrainVertices);
        }

        void dynTerrainIndexBuffer_ContentLost(object sender, EventArgs e)
        {
            dynTerrainIndexBuffer.Dispose();
            dynTerrainIndexBuffer = new DynamicIndexBuffer(TheDevice, IndexElementSize.SixteenBits, indicesList.Count, BufferUsage.WriteOnly);
            dynTerrainIndexBuffer.SetData(indicesList.ToArray(), 0, indicesList.Count, SetDataOptions.Discard);
        }

        /// <summary>
        /// Copies the 128 by 128 samples of the chosen map, then duplicates the last row and column
        /// into index 128; a MapID that matches none of the four leaves HeightMap unchanged.
        /// </summary>
        void LoadHeightData(MapID TheMapID)
        {
            for (int x = 0; x < TerrainGrid.GridWidth; x++)
                for (int z = 0; z < TerrainGrid.GridWidth; z++)
                {
                    if (TheMapID == MapID.MapA)
                        HeightMap[x, z] = HeightMapA[x, z];
                    if (TheMapID == MapID.MapB)
                        HeightMap[x, z] = HeightMapB[x, z];
                    if (TheMapID == MapID.MapC)
                        HeightMap[x, z] = HeightMapC[x, z];
                    if (TheMapID == MapID.MapD)
                        HeightMap[x, z] = HeightMapD[x, z];
                }
            // Runs after the main copy because it reads index 127; the second loop also fills the
            // corner [128, 128] from the row the first loop just set.
            for (int x = 0; x < TerrainGrid.GridWidth + 1; x++)
                    HeightMap[x, TerrainGrid.GridWidth] = HeightMap[x, TerrainGrid.GridWidth - 1];

            for (int z = 0; z < TerrainGrid.GridWidth + 1; z++)
                    HeightMap[TerrainGrid.GridWidth, z] = HeightMap[TerrainGrid.GridWidth - 1, z];
        }

        /// <summary>
        /// Interpolates the height at world X and a positive Z; the sample at index z sits at world
        /// Z = -z*GridCellWidth. Positions off the map return 1.
        /// </summary>
        public static float GetExactHeightAt(float xPosition, float zPosition)
        {
            float HeightmapX = xPosition / TerrainGrid.GridCellWidth;
            float HeightmapZ = zPosition / TerrainGrid.GridCellWidth;

            bool BadPosition = HeightmapX < 0.0;
            BadPosition |= HeightmapZ < 0.0;
            BadPosition |= HeightmapX >= TerrainGrid.HeightMap.GetLength(0) - 1;
            BadPosition |= HeightmapZ >= TerrainGrid.HeightMap.GetLength(1) - 1;
            if (BadPosition)
                return 1;
            // Xint2 - Xint is always 1, so each ratio is just the fractional part of the position.
            int Xint = (int)HeightmapX;
            int Xint2 = Xint + 1;
            float RatioX = (HeightmapX - Xint) / (Xint2 - Xint);
            int Zint = (int)HeightmapZ;
            int Zint2 = Zint + 1;
            float RatioZ = (HeightmapZ - Zint) / (Zint2 - Zint);

            float HeightA = TerrainGrid.HeightMap[Xint, Zint];
            float HeightB = TerrainGrid.HeightMap[Xint, Zint2];
            float HeightC = TerrainGrid.HeightMap[Xint2, Zint];
            float HeightD = TerrainGrid.HeightMap[Xint2, Zint2];

            // Each cell is split along its anti-diagonal, using corner A below it and corner D on
            // or above it. Example: x = 7.5 and z = 2.5 give ratios 0.5 and 0.5, summing to 1, so
            // the height is D + 0.5(C-D) + 0.5(B-D) = (B+C)/2.
            bool TriangleLeft = (RatioX + RatioZ) < 1;
            float EndHeight;
            if (TriangleLeft) //On the left triangle
            {
                EndHeight = HeightA;
                EndHeight = EndHeight + (RatioZ * (HeightB - HeightA));
                EndHeight = EndHeight + (RatioX * (HeightC - HeightA));
            }
            else //On the righttriangle
            {
                EndHeight = HeightD;
                EndHeight = EndHeight + ((1 - RatioZ) * (HeightC - HeightD));
                EndHeight = EndHeight + ((1 - RatioX) * (HeightB - HeightD));
            }
            return (EndHeight);
        }

        /// <summary>
        /// Returns the stored normal of the cell containing the point, with no interpolation. The
        /// upper bound uses &gt; rather than &gt;=, so a point exactly on the far edge reads index
        /// 128, which TerrainNormals has room for and which holds (0,1,0).
        /// </summary>
        public static Vector3 ReturnNormalAt(float xPosition, float zPosition)
        {
            float HeightmapX = xPosition / TerrainGrid.GridCellWidth;
            float HeightmapZ = zPosition / TerrainGrid.GridCellWidth;
            bool BadPosition = HeightmapX < 0.0;
            BadPosition |= HeightmapZ < 0.0;
            BadPosition |= HeightmapX > TerrainGrid.HeightMap.GetLength(0) - 1;
            BadPosition |= HeightmapZ > TerrainGrid.HeightMap.GetLength(1) - 1;
            if (BadPosition)
            {
                return new Vector3(0, 1, 0); 
            }
            int IntX = (int)HeightmapX;
            int IntZ = (int)HeightmapZ;
            return TerrainNormals[IntX, IntZ];
        }

        /// <summary>
        /// Steps along a line that starts one unit above the player and returns false at the first
        /// sample where GetExactHeightAt is above the line. The number of steps is twice the larger
        /// of the two cell counts computed from the X and Z values. Neither endpoint is tested, and
        /// when that number is 0 or 1 no sample is taken and true is returned.
        /// </summary>
        public static bool CheckLOSWithPlayer(Vector3 PlayerPosition, Vector3 TargetPosition)
        {
            bool TargetInLOS = true;
            //See if obstructions are in the way of targeting Player 
            int TestCnt1 = 2 * (int)(Math.Abs(TargetPosition.X - PlayerPosition.X) / TerrainGrid.GridCellWidth);
            int TestCnt2 = 2 * (int)(Math.Abs( TargetPosition.Z + PlayerPosition.Z) / TerrainGrid.GridCellWidth);
            int TestDivision = TestCnt1;
            if (TestCnt2 > TestDivision)
                TestDivision =TestCnt2;
            float UnitX = (TargetPosition.X - PlayerPosition.X) /TestDivision;
            float UnitZ = (TargetPosition.Z + PlayerPosition.Z ) / TestDivision;
            float UnitY = (TargetPosition.Y + 1 - PlayerPosition.Y) / TestDivision;
            Vector2 TestPosition = new Vector2();
            int ctStep = 1;
            float TestPositionY = 0;
            while ((ctStep < TestDivision) && TargetInLOS)
            {
                TestPosition.X = PlayerPosition.X  + (ctStep * UnitX);
                TestPosition.Y = -PlayerPosition.Z +  (ctStep * UnitZ);
                TestPositionY = PlayerPosition.Y +1 + (ctStep * UnitY);
                if (TerrainGrid.GetExactHeightAt(TestPosition.X, TestPosition.Y) > TestPositionY)
                    TargetInLOS = false;
                ctStep++;
            }
            return (TargetInLOS);
        }

        /// <summary>
        /// Produces one vertex per HeightMap sample in row-major order (index = x + z*Width), with
        /// texture coordinates repeating every 30 samples, and fills TerrainNormals along the way.
        /// </summary>
        VertexPositionNormalTexture[] CreateTerrainVertices()
        {
            int Width = HeightMap.GetLength(0);
            int Height = HeightMap.GetLength(1);
            VertexPositionNormalTexture[] terrainVertices = new VertexPositionNormalTexture[Width*Height];
            float TerrSize = 30f;
            TerrainNormals = new Vector3[Width+1,Height+1];
            int nVertex = 0;
            for (int z = 0; z < Height; z++)
            {
                for (int x = 0; x < Width; x++)
                {
                    Vector3 TriangleVertex = new Vector3(x * TerrainGrid.GridCellWidth, HeightMap[x,z], -z*TerrainGrid.GridCellWidth);
                    // Overwritten by GenerateNormalsForTriangleStrip, which zeroes every normal
                    // before summing.
                    Vector3 Anormal = new Vector3(0, 0, 1f);
                    Vector2 TextureXY = new Vector2(x / TerrSize, z / TerrSize);
                    terrainVertices[nVertex++] = new VertexPositionNormalTexture(TriangleVertex, Anormal, TextureXY);
                    // Default up vector; entries with x or z equal to 128 keep it because the next
                    // loop stops one sample short.
                    TerrainNormals[x,z] = new Vector3(0, 1, 0);
                }
            }
            // Averages the normals of each cell's two triangles. On flat ground the first cross
            // product is (5,0,0) x (0,0,-5) = (0,25,0), which normalizes to straight up.
            for (int z = 0; z < Height - 1; z++)
            {
                for (int x = 0; x < Width - 1; x++)
                {
                    Vector3 V1 = Vector3.Subtract(new Vector3((x + 1) * TerrainGrid.GridCellWidth, HeightMap[x + 1, z],-z * TerrainGrid.GridCellWidth), 
                        new Vector3(x * TerrainGrid.GridCellWidth, HeightMap[x, z], -z * TerrainGrid.GridCellWidth));
                    Vector3 V2 = Vector3.Subtract(new Vector3(x * TerrainGrid.GridCellWidth, HeightMap[x, z + 1], -(z + 1) * TerrainGrid.GridCellWidth),
                        new Vector3(x * TerrainGrid.GridCellWidth, HeightMap[x, z], -z * TerrainGrid.GridCellWidth));
                    Vector3 Normal1 = Vector3.Cross(V1, V2);
                    Normal1 = Vector3.Normalize(Normal1);
                    V1 = Vector3.Subtract(new Vector3(x * TerrainGrid.GridCellWidth, HeightMap[x, z + 1],- (z + 1) * TerrainGrid.GridCellWidth),
                        new Vector3((x + 1) * TerrainGrid.GridCellWidth, HeightMap[x + 1, z + 1],- (z + 1) * TerrainGrid.GridCellWidth));
                    V2 = Vector3.Subtract(new Vector3((x + 1) * TerrainGrid.GridCellWidth, HeightMap[x + 1, z],-z* TerrainGrid.GridCellWidth), 
                        new Vector3((x + 1) * TerrainGrid.GridCellWidth, HeightMap[x + 1, z + 1], -(z + 1) * TerrainGrid.GridCellWidth));
                    Vector3 Normal2 = Vector3.Cross(V1, V2);
                    Normal2 = Vector3.Normalize(Normal2);
                    TerrainNormals[x,z] = Vector3.Normalize(Vector3.Add(Normal1, Normal2));
                }
            }
            return terrainVertices;
        }

        /// <summary>
        /// Builds a serpentine triangle strip: one pair of rows is walked left to right, the next
        /// right to left, so rows join without restarting the strip. With 129 samples per side the
        /// array holds 129*2*128 = 33024 indices, and the 128 row pairs fill it exactly.
        /// </summary>
        int[] CreateTerrainIndices()
        {
            int Width = HeightMap.GetLength(0);
            int Height = HeightMap.GetLength(1);
            int[] terrainIndices = new int[Width * 2 * (Height - 1)];
            
            int BufferIndex = 0;
            for (int i = 0; i < Height - 1; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    terrainIndices[BufferIndex++] = j + (i * Width);
                    terrainIndices[BufferIndex++] = j + ((i + 1) * Width);
                }
                // This increment plus the loop's own makes each outer pass cover two row pairs,
                // one in each direction.
                i++;
                if (i < Height-1) 
                {
                    for (int j = Width-1; j >=0; j--)
                    {
                        terrainIndices[BufferIndex++] = j + ((i + 1) * Width);
                        terrainIndices[BufferIndex++] = j + (i * Width); //Move to previous line(but across)
                    }
                }
            }
            return terrainIndices;
        }

        /// <summary>
        /// Treats each three consecutive indices as a triangle and adds its unit face normal to its
        /// three vertices, then normalizes the sums, so every face counts equally regardless of its
        /// area.
        /// </summary>
        VertexPositionNormalTexture[] GenerateNormalsForTriangleStrip(VertexPositionNormalTexture[] vertices,int[] indices)
        {
            int CurVertex;
            for (CurVertex = 0; CurVertex < vertices.Length; CurVertex++)
                vertices[CurVertex].Normal = new Vector3(0, 0, 0);

            bool FlipTriangle = false;
            for (int ctVertex = 2; ctVertex < indices.Length; ctVertex++)
            {
                Vector3 V1 = vertices[indices[ctVertex-1]].Position - vertices[indices[ctVertex]].Position;
                Vector3 V2 = vertices[indices[ctVertex-2]].Position - vertices[indices[ctVertex]].Position;
                Vector3 normal = Vector3.Cross(V1, V2);
                normal.Normalize();
                // Strip winding alternates with every step, so every second normal is negated to
                // keep all of them on the same side.
                if (FlipTriangle == true)
                    normal *= -1;
                // At row turns the strip repeats a vertex, the cross product is zero and
                // normalizing gives NaN; skipping those triangles keeps the sums finite.
                if (float.IsNaN(normal.X)==false)
                {
                    vertices[indices[ctVertex]].Normal += normal;
                    vertices[indices[ctVertex-1]].Normal += normal;
                    vertices[indices[ctVertex-2]].Normal += normal;
                }
                FlipTriangle = !FlipTriangle;
            }
            for (int ct = 0; ct < vertices.Length; ct++)
                vertices[ct].Normal.Normalize();
            return vertices;
        }

        /// <summary>
        /// Per-frame pass: CreateSplitList runs on each live triangle with SplitList and
        /// RemainderList, the split entries are processed into NewTriangleList, and CreateMergeList
        /// runs on each remainder entry with MergeList and LeftOverList. Merge and leftover entries
        /// are then processed into NewTriangleList. Lists and counters go by ref so each Triangle
        /// call can add entries and advance the count.
        /// </summary>
        public void UpdateFull(ref Matrix TrianglworldViewProjectionMatrix, ref BoundingFrustum TrianglecameraFrustum)
        {
            NxtSplitList = 0;
            NxtRemainderList = 0;
            NxtNewTriangleList = 0;
            NxtMergeList = 0;
            NxtLeftOverList = 0;
            for (int ct = 0; ct < NxtTriangleList; ct++)
                TriangleList[ct].CreateSplitList(ref TrianglworldViewProjectionMatrix, 
                    ref TrianglecameraFrustum, ref SplitList, ref NxtSplitList, ref RemainderList,
                    ref NxtRemainderList);

            for (int ct = 0; ct < NxtSplitList; ct++)
                SplitList[ct].ProcessSplitList( ref NewTriangleList, ref NxtNewTriangleList);

            for (int ct = 0; ct < NxtRemainderList; ct++ )
                RemainderList[ct].CreateMergeList(ref TrianglworldViewProjectionMatrix,
                    ref TrianglecameraFrustum, ref MergeList, ref NxtMergeList, ref LeftOverList,
                    ref NxtLeftOverList);

            for (int ct = 0; ct < NxtMergeList; ct++)
                MergeList[ct].ProcessMergeList(ref TrianglworldViewProjectionMatrix, ref TrianglecameraFrustum,
                    ref NewTriangleList, ref NxtNewTriangleList);

            for (int ct = 0; ct < NxtLeftOverList; ct++)
                LeftOverList[ct].ProcessLeftovers(ref NewTriangleList, ref NxtNewTriangleList);

            // Copies references, so TriangleList and NewTriangleList share the same Triangle
            // objects until the next frame resets the counters.
            NxtTriangleList = 0;
            for (int ct = 0; ct < NxtNewTriangleList; ct++)
            {
                TriangleList[ct] = NewTriangleList[ct];
                NxtTriangleList++;
            }

            // Must follow the copy-back, since it reads TriangleList and NxtTriangleList.
            UpdateIndexBuffer();
            TotalNumberTriangles = NxtTriangleList;
        }

       
        /// <summary>
        /// Fog is switched off first, so only Foggy leaves it on. Daylight sets only the diffuse
        /// colour, so ambient and specular keep whatever an earlier Twilight or Night call set.
        /// </summary>
        public void SetEnvironment(EnvironmentalConditions TheDaylight)
        {
            TheBasicEffect.FogEnabled = false;

            if (TheDaylight == EnvironmentalConditions.Daylight)
            {
                TheBasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
            }

            if (TheDaylight == EnvironmentalConditions.Twilight)
            {
                TheBasicEffect.DiffuseColor = new Vector3(0.2f, 0.2f, 0.2f);
                TheBasicEffect.AmbientLightColor = new Vector3(0.20f, 0.20f, 0.20f);
                TheBasicEffect.SpecularColor = new Vector3(0.20f, 0.20f, 0.20f);
            }

            if (TheDaylight == EnvironmentalConditions.Night)
            {
                TheBasicEffect.DiffuseColor = new Vector3(0.1f, 0.1f, 0.1f);
                TheBasicEffect.AmbientLightColor = new Vector3(0.10f, 0.10f, 0.10f);
                TheBasicEffect.SpecularColor = new Vector3(0.10f, 0.10f, 0.10f);
            }

            if (TheDaylight == EnvironmentalConditions.Foggy)
            {
                TheBasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
                TheBasicEffect.FogEnabled = true;
                TheBasicEffect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);
                TheBasicEffect.FogStart = 17.5f;
                TheBasicEffect.FogEnd = 50f;
            }

        }

        /// <summary>
        /// Regathers indices from the live triangles; the buffer is replaced only when it is too
        /// small and is never shrunk. Discard lets the driver supply fresh memory instead of
        /// waiting on the previous contents.
        /// </summary>
        void UpdateIndexBuffer()
        {
            indicesList.Clear();
            for (int ctTriangle = 0; ctTriangle < NxtTriangleList; ctTriangle++)
                TriangleList[ctTriangle].AddIndices(ref indicesList);

            if (dynTerrainIndexBuffer.IndexCount < indicesList.Count)
            {
                dynTerrainIndexBuffer.Dispose();
                dynTerrainIndexBuffer = new DynamicIndexBuffer(TheDevice, typeof(short),
                    indicesList.Count, BufferUsage.WriteOnly);
            }

            dynTerrainIndexBuffer.SetData(indicesList.ToArray(), 0, indicesList.Count, SetDataOptions.Discard);
        }

    
        /// <summary>
        /// Draws NxtTriangleList triangles through the current index buffer over the full vertex
        /// buffer; a new RasterizerState is built on each call to pick solid or wireframe fill.
        /// </summary>
        public void DrawTerrain(Matrix CameraViewMatrix,Matrix TheViewProjection,bool ShowWire)
        {
            RasterizerState TheRS = new RasterizerState();
            if (ShowWire)
                TheRS.FillMode = FillMode.WireFrame;
            else
                TheRS.FillMode = FillMode.Solid;
            TheDevice.RasterizerState = TheRS;

            TheBasicEffect.World = Matrix.Identity;
            TheBasicEffect.View = CameraViewMatrix;
            TheBasicEffect.Projection = TheViewProjection;

            TheBasicEffect.Texture = grassTexture; 
            TheBasicEffect.TextureEnabled = true;
            TheDevice.SetVertexBuffer(terrainVertexBuffer);

            foreach (EffectPass pass in TheBasicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                TheDevice.SetVertexBuffer(terrainVertexBuffer);
                TheDevice.Indices = dynTerrainIndexBuffer;
                TheDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, terrainVertexBuffer.VertexCount, 0, NxtTriangleList);
            }
        }
    }
}
