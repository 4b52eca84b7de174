/*
 * Builds and draws a flat, textured sea surface. Load fills an 8 by 8 grid of square cells, each
 * made of two triangles with six vertices of its own, copies them into GPU vertex and index
 * buffers, and sets up a BasicEffect with the sea texture. SetEnvironment adjusts that effect's
 * colours and fog for the chosen conditions. Draw sets view and projection, then renders every
 * triangle in one indexed call per effect pass. Load must run before Draw, because Draw uses the
 * buffers that Load creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace AirCombat3D
{
    class GroundPlane
    {
        /// <summary>
        /// Eight by eight cells of 250 units make the plane 2000 units across on X and Z, running
        /// from -1000 to 1000.
        /// </summary>
        const int numWCellsWide = 8;
        const int numWCellsHigh = 8;
        const float WcellXSize = 250;
        const float WcellYSize = 250;

        GraphicsDevice TheDevice;
        BasicEffect TheBasicEffect;

        Texture2D SeaTexture;

        /// <summary>
        /// Vertices are not shared between cells or triangles; each cell adds six, giving 384 in
        /// all.
        /// </summary>
        VertexPositionNormalTexture[] m_vertices;
        /// <summary>
        /// Sixteen-bit indices reach 32767, well above the 384 used here.
        /// </summary>
        short[] m_indices;

        VertexBuffer myVertexBuffer;
        IndexBuffer myIndexBuffer;
        
        public GroundPlane(GraphicsDevice ADevice)
        {
            TheDevice = ADevice;
            TheBasicEffect = new BasicEffect(TheDevice);
        }

        public void Load(ContentManager TheContentMgr)
        {
            // 8 * 8 * 6 gives 384 vertices, and numCells counts triangles (8 * 8 * 2 = 128), so
            // the index array also has 384 entries and matches the vertex array one to one.
            int numVerts = numWCellsWide * numWCellsHigh * 6;

            int numCells = numWCellsWide * numWCellsHigh * 2;
            m_indices = new short[numCells * 3];
            m_vertices = new VertexPositionNormalTexture[numVerts];

            // Rows advance along Z from -1000 and columns along X from -1000, each step being 250
            // units.
            float ZPos = -1000.0f;

            // performance vars
            Vector2 LeftTop = new Vector2(0.0f, 0.0f);
            // Each cell maps the whole texture from 0 to 1, so the sea texture repeats once per
            // cell.
            Vector2 RightTop = new Vector2(1.0f, 0.0f);
            Vector2 LeftBot = new Vector2(0.0f, 1.0f);
            Vector2 RightBot = new Vector2(1.0f, 1.0f);

            int arrPos = 0;
 
            for (int Yvert = 0; Yvert < numWCellsHigh; Yvert++)
            {
                float XPos = -1000.0f;
                for (int Xvert = 0; Xvert < numWCellsWide; Xvert++)
                {
                    // The first triangle uses the near-left, near-right and far-left corners; the
                    // second (arrPos+3 to +5) uses near-right, far-right and far-left, and
                    // together they cover the cell at height Y = 2. Cell (0,0) spans X and Z from
                    // -1000 to -750. Index i points at vertex i because the two arrays line up.
                    m_vertices[arrPos].Position = new Vector3(XPos, 2, ZPos);
                    m_vertices[arrPos].Normal = Vector3.Up;
                    m_vertices[arrPos].TextureCoordinate = LeftTop;
                    m_indices[arrPos] = (short)arrPos;

                    m_vertices[arrPos + 1].Position = new Vector3(XPos + WcellXSize, 2, ZPos);
                    m_vertices[arrPos + 1].Normal = Vector3.Up;
                    m_vertices[arrPos + 1].TextureCoordinate = RightTop;
                    m_indices[arrPos + 1] = (short)(arrPos + 1);

                    m_vertices[arrPos + 2].Position = new Vector3(XPos, 2, ZPos + WcellYSize);
                    m_vertices[arrPos + 2].Normal = Vector3.Up;
                    m_vertices[arrPos + 2].TextureCoordinate = LeftBot;
                    m_indices[arrPos + 2] = (short)(arrPos + 2);

                    m_vertices[arrPos + 3].Position = new Vector3(XPos + WcellXSize, 2, ZPos);
                    m_vertices[arrPos + 3].Normal = Vector3.Up;
                    m_vertices[arrPos + 3].TextureCoordinate = RightTop;
                    m_indices[arrPos + 3] = (short)(arrPos + 3);

                    m_vertices[arrPos + 4].Position = new Vector3(XPos + WcellXSize, 2, ZPos + WcellYSize);
                    m_vertices[arrPos + 4].Normal = Vector3.Up;
                    m_vertices[arrPos + 4].TextureCoordinate = RightBot;
                    m_indices[arrPos + 4] = (short)(arrPos + 4);

                    m_vertices[arrPos + 5].Position = new Vector3(XPos, 2, ZPos + WcellYSize);
                    m_vertices[arrPos + 5].Normal = Vector3.Up;
                    m_vertices[arrPos + 5].TextureCoordinate = LeftBot;
                    m_indices[arrPos + 5] = (short)(arrPos + 5);

                    arrPos = arrPos + 6;
                    XPos = XPos + WcellXSize;
                }
                ZPos = ZPos + WcellYSize;
            }

            // Setup the world transformation
            // The ground plane is at the 0 origin. 
            TheBasicEffect.World = Matrix.Identity;

            // Get the Sea texture
            SeaTexture = TheContentMgr.Load<Texture2D>(@"Textures\Sea");

            // Initialize the basic effect
            TheBasicEffect.TextureEnabled = true;
            TheBasicEffect.Texture = SeaTexture;

             // Copy the vertices list to the 2 buffers.
             CopyToBuffers(TheDevice);
        }

        /// <summary>
        /// Uploads the filled arrays into GPU buffers, so it must run after both arrays are built;
        /// later changes to m_vertices or m_indices have no effect on drawing until it runs again.
        /// </summary>
        private void CopyToBuffers(GraphicsDevice TheDevice)
        {
            myVertexBuffer = new VertexBuffer(TheDevice, typeof(VertexPositionNormalTexture), m_vertices.Length, BufferUsage.None);
            myVertexBuffer.SetData(m_vertices);
            myIndexBuffer = new IndexBuffer(TheDevice, typeof(short), m_indices.Length, BufferUsage.WriteOnly);
            myIndexBuffer.SetData(m_indices);
        }

        /// <summary>
        /// Fog is switched off first so that only the Foggy case leaves it on; a value matching
        /// none of the four cases changes nothing else.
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
                TheBasicEffect.DiffuseColor = new Vector3(0.3f, 0.3f, 0.3f);
                TheBasicEffect.AmbientLightColor = new Vector3(0.25f, 0.25f, 0.2f);
                TheBasicEffect.SpecularColor = new Vector3( 0.3f, 0.3f, 0.3f);
            }
            if (TheDaylight == EnvironmentalConditions.Night)
            {
                TheBasicEffect.DiffuseColor = new Vector3(0.125f, 0.125f, 0.125f);
                TheBasicEffect.AmbientLightColor = new Vector3(0.125f, 0.125f, 0.125f);
                TheBasicEffect.SpecularColor = new Vector3( 0.125f, 0.125f, 0.125f);
            }
            if (TheDaylight == EnvironmentalConditions.Foggy)
            {
                TheBasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);

                TheBasicEffect.FogEnabled = true;
                TheBasicEffect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);
                // Fog blends towards a near-white colour between view distances 1.25 and 6.
                TheBasicEffect.FogStart = 1.25f;
                TheBasicEffect.FogEnd = 6f;
            }
        }

        /// <summary>
        /// View and projection are reassigned on each call so the plane follows the camera, while
        /// World stays at the identity set in Load.
        /// </summary>
        public void Draw(GraphicsDevice TheDevice, Matrix view, Matrix projection)
        {
            // Specify the new values for the view and projection transformations
            TheBasicEffect.View = view;
            TheBasicEffect.Projection = projection;

            foreach (EffectPass pass in TheBasicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                TheDevice.SetVertexBuffer(myVertexBuffer);
                TheDevice.Indices = myIndexBuffer;
                // Draws from vertex 0 across all 384 vertices as 384 / 3 = 128 triangles, in one
                // call per effect pass.
                TheDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_vertices.Length, 0, (m_indices.Length) / 3);
            }
        }
    }
}
