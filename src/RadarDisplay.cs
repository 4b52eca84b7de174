/*
 * Builds and draws a top-left radar of nearby objects. Update_Radar rebuilds three plot lists from
 * the shared DogFightGame lists: enemy aircraft and sites together, enemy players, and friendly
 * airbases. Each object is kept only if it is in line of sight and alive or visible. Its offset
 * from ThePlayer is scaled down by RadarScale and kept only if it lies inside the radar square.
 * Display_Radar then draws the radar image, a heading pointer rotated by the player's heading, and
 * one marker per stored plot. Load must run before Display_Radar, and Update_Radar must run before
 * the plots are drawn.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AirCombat3D
{
    class RadarDisplay
    {
        /// <summary>
        /// World units per radar pixel: an offset of 100 world units plots 20 pixels from the
        /// centre.
        /// </summary>
        private const float RadarScale = 5.0f;
        private Texture2D RadarTXT;
        private Texture2D FriendlyTXT;
        private Texture2D AHeadTXT;
        private Texture2D EnemyTXT;
        private Texture2D EnemyPlayerTXT;
        private List<Vector2> FriendlyPlots;
        private List<Vector2> EnemyPlots;
        private List<Vector2> EnemyPlayerPlots;
        /// <summary>
        /// Centre of the 150-pixel radar area, which is also the pixel origin that every plot
        /// offset is added to.
        /// </summary>
        private Vector2 AHeadCentre;
        private Vector2 AHeadOrigin;
        private float AHeadRot;
        private int NbrEnemy;
        private int NbrFriendly;
        private int NbrEnemyPlayers;

        public RadarDisplay()
        {
            FriendlyPlots = new List<Vector2>();
            EnemyPlots = new List<Vector2>();
            NbrEnemy = 0;
            NbrFriendly = 0;
            AHeadRot = 0;
            AHeadCentre = new Vector2(75.0f, 75.0f);
            EnemyPlayerPlots = new List<Vector2>();
        }


        public void Load(ContentManager TheContentMgr)
        {
            RadarTXT = TheContentMgr.Load<Texture2D>("Textures\\Radar");
            FriendlyTXT = TheContentMgr.Load<Texture2D>("Textures\\FriendRadar");
            AHeadTXT = TheContentMgr.Load<Texture2D>("Textures\\AHead");
            EnemyTXT = TheContentMgr.Load<Texture2D>("Textures\\EnemyRadar");
            EnemyPlayerTXT = TheContentMgr.Load<Texture2D>("Textures\\EnemyPlayerRadar");
            // The pointer pivots about the bottom centre of its texture, so it rotates around its
            // base at AHeadCentre.
            AHeadOrigin = new Vector2((AHeadTXT.Width / 2), AHeadTXT.Height);
        }

        public void Update_Radar(double PlayerHeading)
        {
            // Negated, so the pointer turns opposite to the player's heading.
            AHeadRot = (float)-PlayerHeading;

            int XRadarSpot = 0;
            int ZRadarSpot = 0;

            EnemyPlots.Clear();
            NbrEnemy = 0;

            foreach (EnemyAircraft TEnemyAircraft in DogFightGame.EnemyAircraftList)
            {
                if (TEnemyAircraft.LOSInView && TEnemyAircraft.IsAlive)
                {
                    
                    // The offset is player minus target on X, but the target's Z is added to the
                    // player's Z. This treats targets as holding Z in the opposite sign to the
                    // player. For example, player X 300 and target X 200 give 20, plotted at 95.
                    XRadarSpot = (int)((DogFightGame.ThePlayer.Position.X - TEnemyAircraft.Position.X) / RadarScale);
                    ZRadarSpot = (int)((DogFightGame.ThePlayer.Position.Z + TEnemyAircraft.Position.Z) / RadarScale);

                    // Only offsets strictly between -75 and 75 are kept. Because the int cast
                    // truncates, this keeps world offsets below 375 units, and plots land between
                    // 1 and 149.
                    if (XRadarSpot < 75 && XRadarSpot > -75 && ZRadarSpot < 75 && ZRadarSpot > -75)
                    {
                        EnemyPlots.Add(new Vector2(75 + XRadarSpot, 75 + ZRadarSpot));
                        NbrEnemy++;
                    }
                }
            }

            // Sites use the same transform and share EnemyPlots with enemy aircraft, so both draw
            // with the same marker.
            foreach (EnemySite TEnemySite in DogFightGame.EnemySiteList)
            {
                if (TEnemySite.LOSInView && TEnemySite.IsAlive)
                {

                    XRadarSpot = (int)((DogFightGame.ThePlayer.Position.X - TEnemySite.Position.X) / RadarScale);
                    ZRadarSpot = (int)((DogFightGame.ThePlayer.Position.Z + TEnemySite.Position.Z) / RadarScale);

                    if (XRadarSpot < 75 && XRadarSpot > -75 && ZRadarSpot < 75 && ZRadarSpot > -75)
                    {
                        EnemyPlots.Add(new Vector2(75 + XRadarSpot, 75 + ZRadarSpot));
                        NbrEnemy++;
                    }
                }
            }

            // Enemy players use their own list so they can be drawn with a separate texture.
            NbrEnemyPlayers = 0;
            EnemyPlayerPlots.Clear();
            foreach (EnemyPlayer TEnemyPlayer in DogFightGame.EnemyPlayerList)
            {
                if (TEnemyPlayer.LOSInView && TEnemyPlayer.IsAlive)
                {
                    XRadarSpot = (int)((DogFightGame.ThePlayer.Position.X - TEnemyPlayer.Position.X) / RadarScale);
                    ZRadarSpot = (int)((DogFightGame.ThePlayer.Position.Z + TEnemyPlayer.Position.Z) / RadarScale);

                    if (XRadarSpot < 75 && XRadarSpot > -75 && ZRadarSpot < 75 && ZRadarSpot > -75)
                    {
                        EnemyPlayerPlots.Add(new Vector2(75 + XRadarSpot, 75 + ZRadarSpot));
                        NbrEnemyPlayers++;
                    }    
                }
            }



            // Airbases need Visible and line of sight, and have no alive test.
            NbrFriendly = 0;
            FriendlyPlots.Clear();
            foreach (AirBase TAirBase in DogFightGame.AirBaseList)
            {
                if (TAirBase.Visible == true && TAirBase.LOSInView == true)
                {
                    XRadarSpot = (int)((DogFightGame.ThePlayer.Position.X - TAirBase.Position.X) / RadarScale);
                    ZRadarSpot = (int)((DogFightGame.ThePlayer.Position.Z + TAirBase.Position.Z) / RadarScale);

                    if (XRadarSpot < 75 && XRadarSpot > -75 && ZRadarSpot < 75 && ZRadarSpot > -75)
                    {
                        FriendlyPlots.Add(new Vector2(75 + XRadarSpot, 75 + ZRadarSpot));
                        NbrFriendly++;
                    }
                }

            }

            

        }


        public void Display_Radar(SpriteBatch ThespriteBatch)
        {
            ThespriteBatch.Draw(RadarTXT, new Vector2(1, 1), Color.White);
            ThespriteBatch.Draw(AHeadTXT, AHeadCentre,null, Color.White, AHeadRot, AHeadOrigin, 1.0f, SpriteEffects.None, 0);
            // The counts equal the list lengths after Update_Radar, so the loops stay in bounds.
            // Each plot is the top-left corner of its marker, not its centre.
            for (int i = 0; i < NbrFriendly; i++)
            {
                ThespriteBatch.Draw(FriendlyTXT, FriendlyPlots[i], Color.White);
            }

            for (int i = 0; i < NbrEnemy; i++)
            {
                ThespriteBatch.Draw(EnemyTXT, EnemyPlots[i], Color.White);
            }

            for (int i = 0; i < NbrEnemyPlayers; i++)
            {
                ThespriteBatch.Draw(EnemyPlayerTXT, EnemyPlayerPlots[i], Color.White);
            }

        }


    }
}
