/*
 * A ground target's life from placement to destruction. Load must run first: it sets the site's
 * height from the terrain, its world translation with the map Z negated, and its engagement
 * sphere. Each frame CheckVisibility sets LOSInView from the squared ground distance to the player
 * and a terrain line-of-sight test, and DrawSite draws only while that flag is set. TakeHit lowers
 * Health by the current weapon's damage and, once only, reports the kill to the game's target
 * count and score manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AirCombat3D.Explosions;

namespace AirCombat3D
{
    //A ground target standing on the terrain: a building or a SAM site
    public class EnemySite
    {
        public Vector3 Position;                  //Map coordinates, as an airbase's
        public double Orientation;
        public EnemySiteType TheSiteType;
        public int Health;
        public bool IsAlive;
        public bool LOSInView;
        public BoundingSphere EngagementSphere;
        Model SiteModel;
        Matrix[] SiteTransforms;
        Vector3 LocalSiteTranslation;
        /// <summary>
        /// Squared ground distance limit, compared with D in CheckVisibility: 50000 is a radius of
        /// about 224 units.
        /// </summary>
        double ViewDistanceS;

        public EnemySite(Vector3 APosition, double AOrientation, EnemySiteType ASiteType)
        {
            Position = APosition;
            Orientation = AOrientation;
            TheSiteType = ASiteType;
            Health = 50;
            IsAlive = true;
            LOSInView = false;
            ViewDistanceS = 50000;
            EngagementSphere = new BoundingSphere();
            EngagementSphere.Radius = (TheSiteType == EnemySiteType.Building) ? 6f : 4f;
        }

        public void Load(ContentManager TheContentMgr)
        {
            if (TheSiteType == EnemySiteType.Building)
            {
                SiteModel = TheContentMgr.Load<Model>("Models\\Building");
            }
            else
            {
                SiteModel = TheContentMgr.Load<Model>("Models\\SAMSite");
            }
            SiteTransforms = new Matrix[SiteModel.Bones.Count];
            SiteModel.CopyAbsoluteBoneTransformsTo(SiteTransforms);
            //Stand on the terrain, engaged about its middle
            Position.Y = TerrainGrid.GetExactHeightAt(Position.X, Position.Z);
            LocalSiteTranslation = new Vector3(Position.X, Position.Y, -Position.Z);
            // The sphere's centre sits half a radius above the ground: a building (radius 6) is
            // engaged 3 units up, a SAM site (radius 4) 2 units up.
            EngagementSphere.Center = new Vector3(Position.X, Position.Y + EngagementSphere.Radius / 2, -Position.Z);
        }

        public void CheckVisibility()
        {
            // Squared horizontal distance, with height ignored. The Z terms are added, which
            // matches the negated Z the site is drawn at. No square root is taken, so the limit it
            // is compared with is squared too.
            float D = (Position.X - DogFightGame.ThePlayer.Position.X) * (Position.X - DogFightGame.ThePlayer.Position.X)
                      + (Position.Z + DogFightGame.ThePlayer.Position.Z) * (Position.Z + DogFightGame.ThePlayer.Position.Z);
            if (D < ViewDistanceS)
            {
                Vector3 TestPosition = Position;
                // Lifts the tested point one unit so the line-of-sight check does not start on the
                // terrain surface the site stands on.
                TestPosition.Y = TestPosition.Y + 1;
                LOSInView = TerrainGrid.CheckLOSWithPlayer(DogFightGame.ThePlayer.Position, TestPosition);
            }
            else
            {
                LOSInView = false;
            }
        }

        public void TakeHit()
        {
            // A dead site ignores further hits, so the target count is decremented only once.
            if (!IsAlive)
            {
                return;
            }
            // Damage follows the weapon selected when the hit lands. From 50, three rocket hits
            // (30, 10, -10) or 25 gun hits destroy a site.
            if (DogFightGame.TheWeaponSystem.TheCurrentWeapon == WeaponType.Rocket) Health = Health - 20;
            if (DogFightGame.TheWeaponSystem.TheCurrentWeapon == WeaponType.MachineGun) Health = Health - 2;
            if (Health < 1)
            {
                Health = 0;
                IsAlive = false;
                DogFightGame.NbrTargetsLeft--;
                DogFightGame.TheScoreManager.UpdateTargetCount();
            }
        }

        public void DrawSite(Matrix CameraViewMatrix, Vector3 TheCameraPosition, Matrix TheViewProjection)
        {
            // Depends on CheckVisibility having run this frame, so sites that are out of range or
            // hidden are not drawn.
            if (!LOSInView)
            {
                return;
            }
            Matrix SiteWorld = Matrix.CreateRotationY((float)Orientation) * Matrix.CreateTranslation(LocalSiteTranslation);
            foreach (ModelMesh Mesh in SiteModel.Meshes)
            {
                foreach (BasicEffect effect in Mesh.Effects)
                {
                    effect.World = SiteTransforms[Mesh.ParentBone.Index] * SiteWorld;
                    effect.View = CameraViewMatrix;
                    effect.Projection = TheViewProjection;
                    // Reset on every draw because the effects keep their settings; without it, fog
                    // set under Foggy would stay on for later draws.
                    effect.FogEnabled = false;
                    if (DogFightGame.TheEnvironment == EnvironmentalConditions.Daylight)
                    {
                        effect.EnableDefaultLighting();
                    }
                    if (DogFightGame.TheEnvironment == EnvironmentalConditions.Twilight)
                    {
                        // Twilight and night set only a dark diffuse colour to dim the model.
                        effect.DiffuseColor = new Vector3(0.125f, 0.125f, 0.125f);
                    }
                    if (DogFightGame.TheEnvironment == EnvironmentalConditions.Night)
                    {
                        effect.DiffuseColor = new Vector3(0.08f, 0.08f, 0.08f);
                    }
                    if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
                    {
                        effect.EnableDefaultLighting();
                        effect.FogEnabled = true;
                        effect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);
                        effect.FogStart = 50.0f;
                        effect.FogEnd = 90.0f;
                    }
                }
                Mesh.Draw();
            }
        }
    }
}
