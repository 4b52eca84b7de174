/*
 * Selects the steep or high triangles of the shared TerrainGrid and draws them with a rock texture
 * through a BasicEffect. Load must run first: it stores the texture, creates the index list and a
 * tiny placeholder index buffer. UpdateRockTerrain then scans TerrainGrid's triangles, gathers the
 * indices of those that pass the rock test and rebuilds the device index buffer from them.
 * SetEnvironment sets the effect's lighting and fog. DrawRockTerrain draws the collected triangles
 * with whatever vertex buffer is already bound to the device, since this class never sets one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace AirCombat3D
{
    class RockTerrain
    {
        #region Field region

        GraphicsDevice TheDevice;
        BasicEffect TheBasicEffect;

        /// <summary>
        /// Indices gathered through each rock triangle's AddIndices call; kept after upload so the
        /// index buffer can be rebuilt from it.
        /// </summary>
        List<ushort> RockindicesList;
        DynamicIndexBuffer dynRockIndexBuffer;

        /// <summary>
        /// Count of triangles that passed the rock test, capped at 750; zero means nothing is drawn
        /// and the index buffer is not rebuilt.
        /// </summary>
        int NbrRockTriangles;
        int NbrRockVertices;

        Texture2D TheRockTexture;

        #endregion

        #region Constructor Region

        public RockTerrain(GraphicsDevice ADevice)
        {
            TheDevice = ADevice;
            TheBasicEffect = new BasicEffect(TheDevice);
        }

        #endregion

        #region Load Region

        //Load in Data
        public void Load(Texture2D RockTexture)
        {
            TheRockTexture = RockTexture;

            RockindicesList = new List<ushort>();
            // Reserving capacity avoids list reallocations up to 3100 entries; the placeholder
            // buffer created below gives UpdateRockTerrain a buffer to dispose on its first
            // rebuild.
            RockindicesList.Capacity = 3100;
            
            //Small placeholder dynamic index buffer, rebuilt when the rock terrain is updated
            dynRockIndexBuffer = new DynamicIndexBuffer(TheDevice, typeof(short), 2, BufferUsage.WriteOnly);
        }

        //Update Fixed Rock Terrain from file grid data
        public void UpdateRockTerrain()
        {
            //Find all the Rock Triangles and store in List
            NbrRockTriangles = 0;
            NbrRockVertices = 0;
            // Clearing first makes each call rebuild the rock set from scratch rather than append
            // to the previous one.
            RockindicesList.Clear();

            //Testing the triangle to see if it is a rock.  Any triangle which is steep (normal far from the Y axis) or lies above height 50 is considered Rock
            float WorldX, WorldZ;
            // Every triangle is visited, but once 750 rock triangles are found the rest are
            // skipped without being tested.
            for (int TriangleCounter = 0; TriangleCounter < TerrainGrid.NxtTriangleList; TriangleCounter++)
            {
                WorldX = TerrainGrid.TriangleList[TriangleCounter].apexPos.X;
                // Z is negated before sampling, so ReturnNormalAt is queried at (X, -Z) of the
                // apex.
                WorldZ = -TerrainGrid.TriangleList[TriangleCounter].apexPos.Z;

                if (NbrRockTriangles < 750)     //limit for the memory
                {
                    // A dot product below 0.8 means the normal leans more than about 36.9 degrees
                    // from vertical; a normal of (0.7, 0.71, 0) gives 0.71 and counts as rock. An
                    // apex above height 50 counts regardless of slope.
                    if (Vector3.Dot(TerrainGrid.ReturnNormalAt(WorldX, WorldZ), Vector3.Up) < 0.8 || TerrainGrid.TriangleList[TriangleCounter].apexPos.Y > 50)
                    {
                        TerrainGrid.TriangleList[TriangleCounter].AddIndices(ref RockindicesList);
                        NbrRockTriangles++;
                    }
                }

            }

            // Three vertices per triangle, so 750 triangles give 2250; the draw call uses this as
            // its vertex range.
            NbrRockVertices = NbrRockTriangles * 3;
            
            //Now load in the indices data to the dynamic buffer
            if (NbrRockTriangles > 0)
            {
                // Disposing releases the old buffer's GPU memory now rather than at finalization;
                // with zero rock triangles the old buffer is kept and drawing is skipped instead.
                dynRockIndexBuffer.Dispose();

                dynRockIndexBuffer = new DynamicIndexBuffer(TheDevice, typeof(short), RockindicesList.Count, BufferUsage.WriteOnly);
                // Discard lets the driver supply fresh memory instead of waiting on any draw still
                // reading the old contents.
                dynRockIndexBuffer.SetData(RockindicesList.ToArray(), 0, RockindicesList.Count, SetDataOptions.Discard);
            }


        }


        //XNA 4 does this automatically, no need to call explicitly
        void dynRockIndexBuffer_ContentLost(object sender, EventArgs e)
        {
            if (NbrRockTriangles > 0)
            {
                dynRockIndexBuffer.Dispose();

                dynRockIndexBuffer = new DynamicIndexBuffer(TheDevice, typeof(short), RockindicesList.Count, BufferUsage.WriteOnly);
                dynRockIndexBuffer.SetData(RockindicesList.ToArray(), 0, RockindicesList.Count, SetDataOptions.Discard);
            }
        }

        #endregion

        #region Set Environment Region

        public void SetEnvironment(EnvironmentalConditions TheDaylight)
        {
            // Fog is switched off first so that leaving the Foggy setting clears it; only Foggy
            // turns it back on.
            TheBasicEffect.FogEnabled = false;


            // Daylight sets only the diffuse color, so ambient and specular keep whatever an
            // earlier Twilight or Night call set.
            if (TheDaylight == EnvironmentalConditions.Daylight)
            {
                //All to white
                TheBasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
            }


            if (TheDaylight == EnvironmentalConditions.Twilight)
            {
                TheBasicEffect.DiffuseColor = new Vector3(0.3f, 0.3f, 0.3f);
                TheBasicEffect.AmbientLightColor = new Vector3(0.3f, 0.3f, 0.3f);
                TheBasicEffect.SpecularColor = new Vector3(0.3f, 0.3f, 0.3f);
            }

            if (TheDaylight == EnvironmentalConditions.Night)
            {
                TheBasicEffect.DiffuseColor = new Vector3(0.15f, 0.15f, 0.15f);
                TheBasicEffect.AmbientLightColor = new Vector3(0.15f, 0.15f, 0.15f);
                TheBasicEffect.SpecularColor = new Vector3(0.15f, 0.15f, 0.15f);
            }

            if (TheDaylight == EnvironmentalConditions.Foggy)
            {
                TheBasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
                TheBasicEffect.FogEnabled = true;
                TheBasicEffect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);
                // Fog begins 15 units from the camera and is full at 50, blending the rock toward
                // light grey.
                TheBasicEffect.FogStart = 15f;
                TheBasicEffect.FogEnd = 50f;
            }
        }


        #endregion

        #region Draw Region

        //Draw the FIXED Rock Terrain. 
        public void DrawRockTerrain(Matrix CameraViewMatrix, Matrix TheViewProjection, bool ShowWire)
        {
            // A new rasterizer state is created on each call and left on the device, so later
            // draws inherit this fill mode unless they set their own.
            RasterizerState rs = new RasterizerState();
            

            if (ShowWire == true)
            {
                rs.FillMode = FillMode.WireFrame;
            }
            else
            {
                rs.FillMode = FillMode.Solid;
            }

            TheDevice.RasterizerState = rs;
            TheBasicEffect.View = CameraViewMatrix;
            TheBasicEffect.Projection = TheViewProjection;
            TheBasicEffect.World = Matrix.Identity;
            TheBasicEffect.Texture = TheRockTexture;
            TheBasicEffect.TextureEnabled = true;

            //Draw the non dynamic rock terrain
            if (NbrRockTriangles > 0)
            {
                //Draw The Dynamic buffer
                foreach (EffectPass pass in TheBasicEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    TheDevice.Indices = dynRockIndexBuffer;
                    // Draws NbrRockTriangles triangles from the start of the index buffer, using
                    // vertices 0 to NbrRockVertices-1 of the currently bound vertex buffer.
                    TheDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                                                    0, 0, NbrRockVertices, 0, NbrRockTriangles);
                }
            }

        }


        #endregion
    }
}
