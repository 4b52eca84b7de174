/*
 * Draws a cloud-textured dome model that follows the camera and is tinted to match the current
 * environment. Load must run before Draw to fetch the model and texture. SetEnvironment only
 * records the condition; Draw applies it to every BasicEffect of every mesh on each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace AirCombat3D
{
    class SkyDome
    {
        #region Field region
        //Data
        Model TheSkyDomeModel;
        Texture2D TheClouds;

        /// <summary>
        /// Read on each Draw; until SetEnvironment is called it holds the enum's default value.
        /// </summary>
        EnvironmentalConditions SkyEnvironment;

        GraphicsDevice TheDevice;

        #endregion

        #region Constructor Region

        public SkyDome(GraphicsDevice ADevice)
        {
            TheDevice = ADevice;

        }

        #endregion

        #region Load Region

        public void Load(ContentManager TheContentMgr)
        {
            TheSkyDomeModel = TheContentMgr.Load<Model>(@"Models\SkyDomeMinor");
            TheClouds = TheContentMgr.Load<Texture2D>(@"Textures\SkyTxT");
        }
        #endregion

        #region Set Environment Region
        public void SetEnvironment(EnvironmentalConditions TheDaylight)
        {
            SkyEnvironment = TheDaylight;
        }

        #endregion

        #region Draw Region

        public void Draw(Matrix CameraViewMatrix, Vector3 TheCameraPosition, Matrix TheViewProjection)
        {
            // Matrices for the skydome
            foreach (ModelMesh mesh in TheSkyDomeModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {                                    
                    // Scales the model by 400 and turns it about X by -1.57 radians, about -90
                    // degrees. It is then centred on the camera's X and Z at height -20, so the
                    // dome moves with the camera horizontally and the viewer never reaches its
                    // edge, while the camera's height is ignored.
                    effect.World = Matrix.CreateScale(400f) * Matrix.CreateRotationX(-1.57f) * Matrix.CreateTranslation(new Vector3(TheCameraPosition.X, -20, TheCameraPosition.Z));
                    effect.View = CameraViewMatrix;
                    effect.Projection = TheViewProjection;
                    effect.TextureEnabled = true;
                    effect.Texture = TheClouds;
                    if (SkyEnvironment == EnvironmentalConditions.Daylight)
                    {
                        effect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
                    }
                    if (SkyEnvironment == EnvironmentalConditions.Twilight)
                    {
                        effect.DiffuseColor = new Vector3(0.25f, 0.25f, 0.25f);
                    }
                    if (SkyEnvironment == EnvironmentalConditions.Night)
                    {
                        effect.DiffuseColor = new Vector3(0.1f, 0.1f, 0.1f);
                    }
                    // Fog is cleared on every frame because the effects keep their settings
                    // between draws; only Foggy turns it back on, with white diffuse.
                    effect.FogEnabled = false;
                    
                    if (SkyEnvironment == EnvironmentalConditions.Foggy)
                    {
                        effect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
                        effect.FogEnabled = true;
                        effect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);
                        // Sky fog begins at 5 and is full at 20, closer than the rock terrain's 15
                        // to 50.
                        effect.FogStart = 5f;
                        effect.FogEnd = 20f;
                    }
                }
                // Draw the model, a model can have multiple meshes, so loop
                mesh.Draw();
            }

        }


        #endregion
    }
}
