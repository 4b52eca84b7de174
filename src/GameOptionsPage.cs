/*
 * Runs a scrollable options screen. A fixed background is drawn with a taller overlay image that
 * is shifted vertically by the scroll offset. A tick texture marks the current difficulty, time of
 * day, map, sound and HUD tracker settings, which are held as static fields on DogFightGame. Tap
 * hit-testing and tick drawing share one offset, ListPagePosition: select boxes stay in unscrolled
 * page coordinates and each tap is shifted into that space, while tick positions are kept in
 * screen coordinates and moved by ScrollPage. Load must run before Display, because Display draws
 * the textures that Load fetches.
 */
using System;
using System.Linq;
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
    class GameOptionsPage
    {
        // ************BackGround textures**********************
        Texture2D OptionsPageBackGround;
        /// <summary>
        /// Drawn at its own size from the top-left and moved up by the scroll offset, so it can be
        /// taller than the display.
        /// </summary>
        Texture2D OptionsPageOverlay;
        /// <summary>
        /// One texture is reused for every tick, with its top-left corner placed on a tick
        /// position.
        /// </summary>
        Texture2D TickTXT;

        // *****Select Boxes;

        Rectangle SoundSelectBox;

        /// <summary>
        /// Select boxes are 70 by 70 hit areas in page coordinates, meaning the page as it sits
        /// unscrolled; only the constructor assigns them, so they never move when the page scrolls.
        /// </summary>
        Rectangle EasySelectBox;
        Rectangle MediumSelectBox;
        Rectangle DifficultSelectBox;

        Rectangle DayTimeSelectBox;
        Rectangle TwilightSelectBox;
        Rectangle NightTimeSelectBox;
        Rectangle FoggySelectBox;

        Rectangle MapASelectBox;
        Rectangle MapBSelectBox;
        Rectangle MapCSelectBox;
        Rectangle MapDSelectBox;

        Rectangle TrackerSelectBox;
        Rectangle ThumbPadSelectBox;

        // Tick positions;
        Vector2 SoundTickPos;

        /// <summary>
        /// Tick positions start at the top-left corner of the matching box and give the screen
        /// point where the tick is drawn; ScrollPage keeps each Y equal to its box's Y plus
        /// ListPagePosition.
        /// </summary>
        Vector2 EasyTickPos;
        Vector2 MediumTickPos;
        Vector2 DifficultTickPos;

        Vector2 DayTimeTickPos;
        Vector2 TwilightTickPos;
        Vector2 NightTimeTickPos;
        Vector2 FoggyTickPos;

        Vector2 MapATickPos;
        Vector2 MapBTickPos;
        Vector2 MapCTickPos;
        Vector2 MapDTickPos;

        Vector2 TrackerTickPos;
        Vector2 ThumbPadTickPos;

        /// <summary>
        /// Vertical scroll offset in pixels: 0 shows the top of the page, and ScrollPage keeps the
        /// value between -700 and 0, where negative values move the content up.
        /// </summary>
        float ListPagePosition;
        public GameOptionsPage()
        {
            ListPagePosition = 0.0f;

            EasySelectBox = new Rectangle(280,155,70,70);
            MediumSelectBox = new Rectangle(280,225,70,70);
            DifficultSelectBox = new Rectangle(280,295,70,70);
            EasyTickPos = new Vector2(280,155);
            MediumTickPos = new Vector2(280,225);
            DifficultTickPos = new Vector2(280,295);

            DayTimeSelectBox = new Rectangle(280,455,70,70);
            TwilightSelectBox = new Rectangle(280,530,70,70);
            NightTimeSelectBox = new Rectangle(280,590,70,70);
            FoggySelectBox = new Rectangle(280,655,70,70);
            DayTimeTickPos = new Vector2(280,455);
            TwilightTickPos = new Vector2(280,530);
            NightTimeTickPos = new Vector2(280,590);
            FoggyTickPos = new Vector2(280,655);

            MapASelectBox = new Rectangle(675,140,70,70);
            MapBSelectBox = new Rectangle(675,215,70,70);
            MapCSelectBox = new Rectangle(675,280,70,70);
            MapDSelectBox = new Rectangle(675,360,70,70);
            MapATickPos = new Vector2(675,140);
            MapBTickPos = new Vector2(675,215);
            MapCTickPos = new Vector2(675,280);
            MapDTickPos = new Vector2(675,360);

            SoundSelectBox = new Rectangle(675,510,70,70);
            SoundTickPos = new Vector2(675,510);

            TrackerSelectBox = new Rectangle(675,600,70,70);
            TrackerTickPos = new Vector2(675,600);

            ThumbPadSelectBox = new Rectangle(675,680,70,70);
            ThumbPadTickPos = new Vector2(675,680);
        }

        public void Load( ContentManager TheContentMgr)
        {
            OptionsPageBackGround = TheContentMgr.Load<Texture2D>(@"Screens\BackGround");
            OptionsPageOverlay = TheContentMgr.Load<Texture2D>(@"Screens\GameOptionOverlay");
            TickTXT = TheContentMgr.Load<Texture2D>(@"Textures\Tick");
         }

        /// <summary>
        /// Adds DeltaVert to the offset and to every tick Y, unless the sum would leave the range
        /// -700 to 0, in which case both snap to that limit; a sum exactly at a limit takes the
        /// normal branch.
        /// </summary>
        public void ScrollPage(float DeltaVert)
        {
            if (ListPagePosition + DeltaVert < -700.0f)
            {
                // At the lower limit each tick Y is written outright as its unscrolled Y minus 700
                // (Easy 155 becomes -545), so ticks still line up with the overlay when the last
                // step was cut short; moving a box means changing the constructor values and both
                // of these snap blocks together.
                EasyTickPos.Y = -545;
                MediumTickPos.Y = -475;
                DifficultTickPos.Y = -405;

                MapATickPos.Y = -560;
                MapBTickPos.Y = -485;
                MapCTickPos.Y = -420;
                MapDTickPos.Y = -340;

                DayTimeTickPos.Y = -245;
                TwilightTickPos.Y = -170;
                NightTimeTickPos.Y = -110;
                FoggyTickPos.Y = -45;

                SoundTickPos.Y = -190;
                TrackerTickPos.Y = -100;
                ThumbPadTickPos.Y = -20;

                ListPagePosition = -700.0f;
            }
            else
            {
                if (ListPagePosition + DeltaVert > 0.0f)
                {
                    // At the top limit the ticks return to exactly the Y values set in the
                    // constructor.
                    ListPagePosition = 0.0f;
                    EasyTickPos.Y = 155;
                    MediumTickPos.Y = 225;
                    DifficultTickPos.Y = 295;

                    MapATickPos.Y = 140;
                    MapBTickPos.Y = 215;
                    MapCTickPos.Y = 280;
                    MapDTickPos.Y = 360;

                    DayTimeTickPos.Y = 455;
                    TwilightTickPos.Y = 530;
                    NightTimeTickPos.Y = 590;
                    FoggyTickPos.Y = 655;

                    SoundTickPos.Y = 510;
                    TrackerTickPos.Y = 600;
                    ThumbPadTickPos.Y = 680;
                }
                else	// not reached the start or the end so scroll normally.
                {
                    // Example: an offset of -100 with DeltaVert -50 gives -150, and the Easy tick
                    // moves from 55 to 5.
                    ListPagePosition = ListPagePosition + DeltaVert;

                    EasyTickPos.Y = EasyTickPos.Y + DeltaVert;
                    MediumTickPos.Y = MediumTickPos.Y + DeltaVert;
                    DifficultTickPos.Y = DifficultTickPos.Y + DeltaVert;

                    MapATickPos.Y = MapATickPos.Y + DeltaVert;
                    MapBTickPos.Y = MapBTickPos.Y + DeltaVert;
                    MapCTickPos.Y = MapCTickPos.Y + DeltaVert;
                    MapDTickPos.Y = MapDTickPos.Y + DeltaVert;

                    DayTimeTickPos.Y = DayTimeTickPos.Y + DeltaVert;
                    TwilightTickPos.Y = TwilightTickPos.Y + DeltaVert;
                    NightTimeTickPos.Y = NightTimeTickPos.Y + DeltaVert;
                    FoggyTickPos.Y = FoggyTickPos.Y + DeltaVert;

                    SoundTickPos.Y = SoundTickPos.Y + DeltaVert;
                    TrackerTickPos.Y = TrackerTickPos.Y + DeltaVert;
                    ThumbPadTickPos.Y = ThumbPadTickPos.Y + DeltaVert;
                }
            }
         }

        /// <summary>
        /// Tests one tap against each select box and writes the chosen setting into DogFightGame; a
        /// tap outside every box changes nothing.
        /// </summary>
        public void CheckUserTapSelections(int XTouch, int YTouch)
        {
            // Moves the screen Y back into page coordinates. With the page scrolled to -300, a tap
            // at Y 200 becomes 500, which lies in the daytime box (Y 455 to 524) if X is between
            // 280 and 349.
            int YTouchOffSet = YTouch - (int)ListPagePosition;


            // The checks are separate ifs rather than else-ifs, so a point inside more than one
            // box ends with the last matching assignment.
            if (EasySelectBox.Contains(XTouch,YTouchOffSet))
            {
                DogFightGame.TheGameDifficulty = GameDifficulty.Easy;
            }

            if (MediumSelectBox.Contains(XTouch, YTouchOffSet))
            {
                DogFightGame.TheGameDifficulty = GameDifficulty.Medium;
            }

            if (DifficultSelectBox.Contains(XTouch,YTouchOffSet))
            {
                DogFightGame.TheGameDifficulty = GameDifficulty.Hard;
            }

            if (MapASelectBox.Contains(XTouch,YTouchOffSet))
            {
                DogFightGame.TheMapSelection = MapSelector.MapA;
            }

            if (MapBSelectBox.Contains(XTouch,YTouchOffSet))
            {
                DogFightGame.TheMapSelection = MapSelector.MapB;
            }

            if (MapCSelectBox.Contains(XTouch,YTouchOffSet))
            {
                DogFightGame.TheMapSelection = MapSelector.MapC;
            }

            if (MapDSelectBox.Contains(XTouch,YTouchOffSet))
            {
                DogFightGame.TheMapSelection = MapSelector.MapD;
            }

            if (DayTimeSelectBox.Contains(XTouch, YTouchOffSet))
            {
                DogFightGame.TheEnvironment = EnvironmentalConditions.Daylight;
            }

            if (TwilightSelectBox.Contains(XTouch, YTouchOffSet))
            {
                DogFightGame.TheEnvironment = EnvironmentalConditions.Twilight;
            }

            if (NightTimeSelectBox.Contains(XTouch, YTouchOffSet))
            {
                DogFightGame.TheEnvironment = EnvironmentalConditions.Night;
            }

            if (FoggySelectBox.Contains(XTouch, YTouchOffSet))
            {
                DogFightGame.TheEnvironment = EnvironmentalConditions.Foggy;
            }
            if (SoundSelectBox.Contains(XTouch, YTouchOffSet))
            {
                // The sound and tracker boxes flip a boolean instead of choosing a value, so each
                // call whose point lands inside the box toggles it once.
                if (DogFightGame.SoundsEnabled)
                {
                    DogFightGame.SoundsEnabled = false;
                }
                else
                {
                    DogFightGame.SoundsEnabled = true;
                }
            }

            if (TrackerSelectBox.Contains(XTouch, YTouchOffSet))
            {
                if (DogFightGame.HUDTrackerOn)
                {
                    DogFightGame.HUDTrackerOn = false;
                }
                else
                {
                    DogFightGame.HUDTrackerOn = true;
                }
            }
        }

        /// <summary>
        /// Must be called between Begin and End on the caller's SpriteBatch. The background fills
        /// the display first, then the overlay, then the ticks, so later draws sit on top of
        /// earlier ones.
        /// </summary>
        public void Display(SpriteBatch ThespriteBatch)
        {
            ThespriteBatch.Draw(OptionsPageBackGround, new Rectangle(0, 0, DogFightGame.DisplayWidth,DogFightGame.DisplayHeight), Color.White); 
            // The overlay's Y is the scroll offset, the same shift applied to the tick positions,
            // so ticks stay over their boxes in the artwork.
            ThespriteBatch.Draw(OptionsPageOverlay, new Vector2(0, ListPagePosition), Color.White); 

            // Each group compares by equality, so at most one tick is drawn for difficulty, for
            // time of day and for map; a value that matches no case draws no tick.
            if (DogFightGame.TheGameDifficulty == GameDifficulty.Easy)
            {
                ThespriteBatch.Draw(TickTXT, EasyTickPos, Color.White);
            }
            if (DogFightGame.TheGameDifficulty == GameDifficulty.Medium)
            {
                ThespriteBatch.Draw(TickTXT, MediumTickPos, Color.White);
            }
            if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard)
            {
                ThespriteBatch.Draw(TickTXT, DifficultTickPos, Color.White);
            }

            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Daylight)
            {
                ThespriteBatch.Draw(TickTXT, DayTimeTickPos, Color.White);
            }
            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Twilight)
            {
                ThespriteBatch.Draw(TickTXT, TwilightTickPos, Color.White);
            }
            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Night)
            {
                ThespriteBatch.Draw(TickTXT, NightTimeTickPos, Color.White);
            }
            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
            {
                ThespriteBatch.Draw(TickTXT, FoggyTickPos, Color.White);
            }

            if (DogFightGame.TheMapSelection == MapSelector.MapA)
            {
                ThespriteBatch.Draw(TickTXT, MapATickPos, Color.White);
            }
            if (DogFightGame.TheMapSelection == MapSelector.MapB)
            {
                ThespriteBatch.Draw(TickTXT, MapBTickPos, Color.White);
            }
            if (DogFightGame.TheMapSelection == MapSelector.MapC)
            {
                ThespriteBatch.Draw(TickTXT, MapCTickPos, Color.White);
            }
            if (DogFightGame.TheMapSelection == MapSelector.MapD)
            {
                ThespriteBatch.Draw(TickTXT, MapDTickPos, Color.White);
            }
            if (DogFightGame.SoundsEnabled)
            {
                ThespriteBatch.Draw(TickTXT, SoundTickPos, Color.White);
            }
            if (DogFightGame.HUDTrackerOn)
            {
                ThespriteBatch.Draw(TickTXT, TrackerTickPos, Color.White);
            }
        }
    }
}
