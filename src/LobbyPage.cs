/*
 * Runs the multiplayer lobby screen from the static DogFightGame.EnemyPlayerList, which it shares
 * with the rest of the game. Load has to run before anything else, because it loads the textures
 * and the font and sizes the play button from its texture. EnterLobbyPage then empties the list.
 * CheckUserTapSelections handles each tap: a tap on a tick box flips the local acceptance of that
 * row's opponent, and a tap on the play button moves the game into StartingMultiPlayer. Display
 * draws the own name, up to three opponent rows with their tick and ready state, and the button.
 */
using System;
using Android.Content;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Bluetooth;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace AirCombat3D
{
    public class LobbyPage
    {   
        private Texture2D LobbyPageBackGround;
        private Texture2D TickTXT;
        private Texture2D CheckBoxTXT;
        private Texture2D PlayMissionTXT;
        private Texture2D ReadyTXT;
        private Texture2D NotReadyTXT;
        /// <summary>
        /// Serves as both the touch hit area and the draw rectangle for the play button, so the
        /// tappable area always matches the drawn image.
        /// </summary>
        private Rectangle PlayMissionBox;
        private SpriteFont PlayersFont;
        /// <summary>
        /// Each tick box is a 70x70 touch area, and the boxes are spaced 80 pixels apart vertically
        /// (320, 400, 480), so they never overlap. They line up with the checkboxes that Display
        /// draws at y 335, 415 and 495.
        /// </summary>
        private Rectangle TickBox1;
        private Rectangle TickBox2;
        private Rectangle TickBox3;
        private Rectangle TickBox4;

        public LobbyPage()
       {   
       }

        public void Load(ContentManager TheContentMgr)
       {
            // All textures and the font must load before Display runs, because Display draws each
            // of them unconditionally or per row.
            LobbyPageBackGround = TheContentMgr.Load<Texture2D>("Screens\\LobbyScreen");
            PlayMissionTXT = TheContentMgr.Load<Texture2D>("Buttons\\PlayButton");
            CheckBoxTXT = TheContentMgr.Load<Texture2D>("Textures\\CheckBox");
            TickTXT = TheContentMgr.Load<Texture2D>("Textures\\Tick");
            ReadyTXT = TheContentMgr.Load<Texture2D>("Textures\\Ready");
            NotReadyTXT = TheContentMgr.Load<Texture2D>("Textures\\NotReady");
            PlayersFont = TheContentMgr.Load<SpriteFont>("Fonts\\ScoreFont");
            // Fixed pixel coordinates position the button, while Display stretches the background
            // to the full display size.
            PlayMissionBox = new Rectangle(900, 500, PlayMissionTXT.Width, PlayMissionTXT.Height);
            TickBox1 = new Rectangle(550, 320, 70, 70);
            TickBox2 = new Rectangle(550, 400, 70, 70);
            TickBox3 = new Rectangle(550, 480, 70, 70);
       }

        public void EnterLobbyPage()
       {
           // Leaves the lobby with no opponent rows, so any acceptances from an earlier visit are
           // dropped together with their entries.
           DogFightGame.EnemyPlayerList.Clear();
       }

        public void CheckUserTapSelections(int XTouch, int YTouch)
       {
           // The mission starts only if at least one opponent has both reported ready and been
           // accepted locally. For example, with two listed opponents where only the second is
           // ready and ticked, PlayerCount becomes 1 and the mode switches; if nobody is ticked,
           // the tap does nothing.
           if (PlayMissionBox.Contains(XTouch, YTouch) == true)
           {
               int PlayerCount = 0;
               foreach (EnemyPlayer TEP in DogFightGame.EnemyPlayerList)
               {
                   if (TEP.EnemyReady && TEP.OwnPlayerAccepted)
                   {
                       PlayerCount++;
                   }
               }            

               if(PlayerCount > 0)
               {
                   // Only the mode is changed here; whatever acts on StartingMultiPlayer reads it
                   // later.
                   DogFightGame.TheMultiPlayerMode = MutliplayerState.StartingMultiPlayer;
               }
           }


           // Each tap inverts the first opponent's acceptance, so a second tap on the same box
           // unticks it. The Count check makes a tap on an empty row do nothing rather than index
           // past the list.
           if (TickBox1.Contains(XTouch, YTouch) == true)
           {
               if (DogFightGame.EnemyPlayerList.Count > 0)
               {
                   if (DogFightGame.EnemyPlayerList[0].OwnPlayerAccepted)
                   {
                       DogFightGame.EnemyPlayerList[0].OwnPlayerAccepted = false;
                   }
                   else
                   {
                       DogFightGame.EnemyPlayerList[0].OwnPlayerAccepted = true;
                   }
               }
           }

           // Same toggle for the second opponent; it needs at least two list entries.
           if (TickBox2.Contains(XTouch, YTouch) == true)
           {
               if (DogFightGame.EnemyPlayerList.Count > 1)
               {
                   if (DogFightGame.EnemyPlayerList[1].OwnPlayerAccepted)
                   {
                       DogFightGame.EnemyPlayerList[1].OwnPlayerAccepted = false;
                   }
                   else
                   {
                       DogFightGame.EnemyPlayerList[1].OwnPlayerAccepted = true;
                   }
               }
           }

           // Same toggle for the third opponent; it needs at least three list entries.
           if (TickBox3.Contains(XTouch, YTouch) == true)
           {
               if (DogFightGame.EnemyPlayerList.Count > 2)
               {
                   if (DogFightGame.EnemyPlayerList[2].OwnPlayerAccepted)
                   {
                       DogFightGame.EnemyPlayerList[2].OwnPlayerAccepted = false;
                   }
                   else
                   {
                       DogFightGame.EnemyPlayerList[2].OwnPlayerAccepted = true;
                   }
               }
           }

           if (TickBox4.Contains(XTouch, YTouch) == true)
           {
               if (DogFightGame.EnemyPlayerList.Count > 3)
               {
                   if (DogFightGame.EnemyPlayerList[3].OwnPlayerAccepted)
                   {
                       DogFightGame.EnemyPlayerList[3].OwnPlayerAccepted = false;
                   }
                   else
                   {
                       DogFightGame.EnemyPlayerList[3].OwnPlayerAccepted = true;
                   }
               }
           }
       }

        public void Display(SpriteBatch ThespriteBatch)
       {
            // The background is drawn first and stretched to DisplayWidth by DisplayHeight, so
            // everything drawn after it appears on top.
            ThespriteBatch.Draw(LobbyPageBackGround, new Rectangle(0, 0, DogFightGame.DisplayWidth, DogFightGame.DisplayHeight), Color.White);

            // The local player's name is drawn once at a fixed spot above the opponent rows.
            ThespriteBatch.DrawString(PlayersFont, DogFightGame.OwnName, new Vector2(425, 130), Color.Blue);

            // Rows are drawn only for entries that exist: with two opponents, only the first two
            // blocks run.
            if (DogFightGame.EnemyPlayerList.Count > 0)
            {
                ThespriteBatch.DrawString(PlayersFont, DogFightGame.EnemyPlayerList[0].Name, new Vector2(300, 350), Color.Blue);
                // Draws the empty checkbox first so that the tick, drawn 10 pixels higher,
                // overlays it.
                ThespriteBatch.Draw(CheckBoxTXT, new Vector2(560, 335), Color.White);
                if (DogFightGame.EnemyPlayerList[0].OwnPlayerAccepted)
                {
                    ThespriteBatch.Draw(TickTXT, new Vector2(560, 325), Color.White);
                }

                // Uses the same ready-and-accepted test as the play button count, so the rows
                // showing Ready are exactly the ones that would let the mission start.
                if (DogFightGame.EnemyPlayerList[0].EnemyReady && DogFightGame.EnemyPlayerList[0].OwnPlayerAccepted)
                {
                    ThespriteBatch.Draw(ReadyTXT, new Vector2(730, 340), Color.White);
                }
                else
                {
                    ThespriteBatch.Draw(NotReadyTXT, new Vector2(730, 340), Color.White);
                }
            }

            if (DogFightGame.EnemyPlayerList.Count > 1)
            {
                ThespriteBatch.DrawString(PlayersFont, DogFightGame.EnemyPlayerList[1].Name, new Vector2(300, 430), Color.Blue);
                ThespriteBatch.Draw(CheckBoxTXT, new Vector2(560, 415), Color.White);
                if (DogFightGame.EnemyPlayerList[1].OwnPlayerAccepted)
                {
                    ThespriteBatch.Draw(TickTXT, new Vector2(560, 405), Color.White);
                }

                if (DogFightGame.EnemyPlayerList[1].EnemyReady && DogFightGame.EnemyPlayerList[1].OwnPlayerAccepted)
                {
                    ThespriteBatch.Draw(ReadyTXT, new Vector2(730, 420), Color.White);
                }
                else
                {
                    ThespriteBatch.Draw(NotReadyTXT, new Vector2(730, 420), Color.White);
                }
            }

            if (DogFightGame.EnemyPlayerList.Count > 2)
            {
                ThespriteBatch.DrawString(PlayersFont, DogFightGame.EnemyPlayerList[2].Name, new Vector2(300, 510), Color.Blue);
                ThespriteBatch.Draw(CheckBoxTXT, new Vector2(560, 495), Color.White);
                if (DogFightGame.EnemyPlayerList[2].OwnPlayerAccepted)
                {
                    ThespriteBatch.Draw(TickTXT, new Vector2(560, 485), Color.White);
                }

                if (DogFightGame.EnemyPlayerList[2].EnemyReady && DogFightGame.EnemyPlayerList[2].OwnPlayerAccepted)
                {
                    ThespriteBatch.Draw(ReadyTXT, new Vector2(730, 500), Color.White);
                }
                else
                {
                    ThespriteBatch.Draw(NotReadyTXT, new Vector2(730, 500), Color.White);
                }
            }

            // The play button is drawn last, into the same rectangle used for hit-testing.
            ThespriteBatch.Draw(PlayMissionTXT, PlayMissionBox, Color.White);

      }
   }
}
