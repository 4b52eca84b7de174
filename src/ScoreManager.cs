/*
 * Computes an end-of-game score, keeps a top-five table and a player competency value, saves both
 * to isolated storage and draws them on a scores screen. ScoreItem holds one table row, and
 * PersistentScoreList bundles five rows with the competency for saving and loading. ScoreManager
 * starts with an empty table, so RecoverScoresList or the clear button must fill it with five rows
 * before ReviewFinalScore or Display_ScoresList index into it. During play, UpdateTargetCount
 * counts kills. ReviewFinalScore then turns that count and the settings held in DogFightGame into
 * a score and narrative, places it in the table, adjusts DogFightGame.PlayerCompetency and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.IO.IsolatedStorage;


namespace AirCombat3D
{
    /// <summary>
    /// One table row; all three properties are written and read, in order, by ScoreManager's binary
    /// save format.
    /// </summary>
    [Serializable]          //The Item class where the values are stored
    public class ScoreItem
    {
        public string DateOfScore { get; set; }             //Date of the score
        public string Narrative { get; set; }               //Description of the conditions and targets
        public int FinalScore { get; set; }                 //The final score achieved

        /// <summary>
        /// These defaults mark an unused slot; its score of 0 means any new score of 0 or more can
        /// replace it.
        /// </summary>
        public ScoreItem()
        {
            DateOfScore = "01/01/0001";
            Narrative = "Empty Slot";
            FinalScore = 0;
        }
    }

    [Serializable]
    public class PersistentScoreList
    {
        public float PPlayerCompetency{ get; set; }
        public List<ScoreItem> PScoreList { get; set; }         //Holds the top five scores
        public PersistentScoreList()
        {
            // These defaults are used whenever no valid save can be read: five empty slots and a
            // competency of 0.7, which displays as Fair.
            PPlayerCompetency = 0.7f;               //start it off nice
            PScoreList = new List<ScoreItem>();
            PScoreList.Add(new ScoreItem());
            PScoreList.Add(new ScoreItem());
            PScoreList.Add(new ScoreItem());
            PScoreList.Add(new ScoreItem());
            PScoreList.Add(new ScoreItem());

        }
    } 



    public class ScoreManager
    {
        #region Field Region
        /// <summary>
        /// Empty until RecoverScoresList runs, and from then on holds five rows sorted highest
        /// score first; index 4 is the lowest and is the slot a new score replaces.
        /// </summary>
        private List<ScoreItem> TheScoresList;              //Class to hold the top five scores

        /// <summary>
        /// Incremented by UpdateTargetCount and reset by ClearCurrentScore; ReviewFinalScore
        /// multiplies it into the score.
        /// </summary>
        public int NbrTargets;                              //The number of Targets the pilot has Killed

        private string CurrentNarrative;                    //The Narrative that records the game level and conditions

        /// <summary>
        /// Band text for the competency, rebuilt from DogFightGame.PlayerCompetency in both
        /// ReviewFinalScore and Display_ScoresList.
        /// </summary>
        private string PlayerCompetencyStr;                  //A measure of how well the player is doing

        //Graphics
        Texture2D BackGroundScreen;
        SpriteFont ScoresFont;
        Texture2D ClearButtonTXT;
        Rectangle ClearButtonRect;         //Where on screen to clear the ScoreList
        #endregion

        #region Constructor Region
        //Constructor
        public ScoreManager()
        {
            TheScoresList = new List<ScoreItem>();
            NbrTargets = 0;
            CurrentNarrative = " ";

            //Comptency  - Moved to dogfight game static class
            PlayerCompetencyStr = "";
        }

        #endregion

        #region Load Region
        public void Load(ContentManager TheContentMgr)
        {
            BackGroundScreen = TheContentMgr.Load<Texture2D>(@"Screens\ScoresScreen");
            ClearButtonTXT = TheContentMgr.Load<Texture2D>(@"Buttons\ClearButton");
            ScoresFont = TheContentMgr.Load<SpriteFont>(@"Fonts\ScoreFont");
            
            // The button sits at (800, 660) at the texture's own size; TapSelection tests touches
            // against this rectangle, so Load must run before taps are handled.
            ClearButtonRect = new Rectangle(800, 660, ClearButtonTXT.Width, ClearButtonTXT.Height);
        }

        #endregion

        #region Persist Remove Data Region

        //Save to File
        public void PersistGameScores()
        {
            // The table list itself is placed into the wrapper, not a copy, and the competency is
            // taken from the DogFightGame static.
            PersistentScoreList TestScores = new PersistentScoreList();
            TestScores.PScoreList = TheScoresList;
            TestScores.PPlayerCompetency = DogFightGame.PlayerCompetency;
                   
            try
            {
                using IsolatedStorageFile theStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.Assembly | IsolatedStorageScope.User, null, null);

                using Stream theFile = new IsolatedStorageFileStream("AirCombat3DFile", FileMode.Create, theStore);

                // The file, replaced on each save by FileMode.Create, holds the competency as a
                // 4-byte float and the row count as a 4-byte int. Each row follows with its date
                // and narrative as length-prefixed strings and its score as an int.
                // RecoverScoresList must read the fields in exactly this order.
                BinaryWriter theWriter = new BinaryWriter(theFile);

                theWriter.Write(TestScores.PPlayerCompetency);
                theWriter.Write(TestScores.PScoreList.Count);
                foreach (ScoreItem TheItem in TestScores.PScoreList)
                {
                    theWriter.Write(TheItem.DateOfScore);
                    theWriter.Write(TheItem.Narrative);
                    theWriter.Write(TheItem.FinalScore);
                }
                theWriter.Flush();
                theFile.Close();
            }
            catch (Exception)
            {
                // Any failure is swallowed; the only trace is the debug string, and the in-memory
                // table is left as it was.
                DogFightGame.DebugString = "Save Error ";
            }
             
        }
       


        //Read from File
        public void RecoverScoresList()
        {
            // Starting from defaults means a read failure or a wrong row count leaves five empty
            // slots and a competency of 0.7.
            PersistentScoreList TestScores = new PersistentScoreList();
            

            try
            {
                using IsolatedStorageFile theStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.Assembly | IsolatedStorageScope.User, null, null);

                using Stream theFile = new IsolatedStorageFileStream("AirCombat3DFile", FileMode.Open, theStore);

                BinaryReader theReader = new BinaryReader(theFile);

                PersistentScoreList ReadScores = new PersistentScoreList();
                ReadScores.PPlayerCompetency = theReader.ReadSingle();
                // Reads back in the order PersistGameScores writes; a truncated or damaged file
                // throws and falls through to the catch.
                int NbrItems = theReader.ReadInt32();
                ReadScores.PScoreList = new List<ScoreItem>();
                for (int i = 0; i < NbrItems; i++)
                {
                    ScoreItem TheItem = new ScoreItem();
                    TheItem.DateOfScore = theReader.ReadString();
                    TheItem.Narrative = theReader.ReadString();
                    TheItem.FinalScore = theReader.ReadInt32();
                    ReadScores.PScoreList.Add(TheItem);
                }
                theFile.Close();

                // Only a file with exactly five rows is accepted, because the table code indexes
                // slots 0 to 4 directly; otherwise the defaults stand.
                if (ReadScores.PScoreList.Count == 5) TestScores = ReadScores;
            }
            catch (Exception)
            {
                // A missing file also ends up here, because FileMode.Open throws when the file
                // does not exist.
                DogFightGame.DebugString = "Read Error ";
            }
            
            // Both paths end here, so the table and the global competency always take either the
            // values read or the defaults.
            TheScoresList = TestScores.PScoreList;
            DogFightGame.PlayerCompetency = TestScores.PPlayerCompetency;

        }

        #endregion
        #region Score Region
        /// <summary>
        /// Resets the per-game state so that kills from an earlier game are not counted again.
        /// </summary>
        public void ClearCurrentScore()
        {
            NbrTargets = 0;
            CurrentNarrative = "";
        }


        public void UpdateTargetCount()
        {
            NbrTargets++;
        }

        //Build the Narrative and Calculate the Score
        public void ReviewFinalScore(bool LandedSafely)
        {
            //Calculate the Score
            double diffscore = 1;
            // Difficulty sets both the multiplier and the start of the narrative; multiplayer uses
            // 5, 7.5 and 10 where single-player uses 1, 2 and 3.
            if (DogFightGame.TheMultiPlayerMode != MutliplayerState.PlayingMultiPlayer)
            {
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Easy)
                {
                    diffscore = 1;
                    CurrentNarrative = "Easy:  ";
                }
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Medium)
                {
                    diffscore = 2;
                    CurrentNarrative = "Medium: ";
                }
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard)
                {
                    diffscore = 3;
                    CurrentNarrative = "Hard:  ";
                }
            }
            else  //Multiplayer mode! is on
            {
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Easy)
                {
                    diffscore = 5;
                    CurrentNarrative = "Multiplayer Easy:  ";
                }
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Medium)
                {
                    diffscore = 7.5;
                    CurrentNarrative = " Multiplayer Medium: ";
                }
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard)
                {
                    diffscore = 10;
                    CurrentNarrative = "Multiplayer Hard:  ";
                }
            }

            // The environment multiplies the score by 1, 1.5, 2.5 or 3 and appends its name to the
            // narrative.
            double envscore = 1;
            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Daylight)
            {
                envscore = 1;
                CurrentNarrative = CurrentNarrative + "Day Light ";
            }
            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Twilight)
            {
                envscore = 1.5;
                CurrentNarrative = CurrentNarrative + "TwiLight ";
            }
            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Night)
            {
                envscore = 2.5;
                CurrentNarrative = CurrentNarrative + "Night  ";
            }
            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
            {
                envscore = 3;
                CurrentNarrative = CurrentNarrative + "Foggy  "; 
            }

            double trackscore = 1;
            // The tracker factor applies only in single-player: turning the tracker off doubles
            // the score. Multiplayer keeps the factor at 1 and adds no tracker text.
            if (DogFightGame.TheMultiPlayerMode != MutliplayerState.PlayingMultiPlayer)
            {
                if (DogFightGame.HUDTrackerOn)
                {
                    trackscore = 1;
                    CurrentNarrative = CurrentNarrative + "Tkr On ";
                }
                else
                {
                    trackscore = 2;
                    CurrentNarrative = CurrentNarrative + "Tkr Off ";
                }
            }


            CurrentNarrative = CurrentNarrative + NbrTargets.ToString() + " Tgts ";


            //Landed Safely?
            double landscore = 1;
            if (LandedSafely)
            {
                landscore = 1;
                // A cleared map raises the landing factor to 1.5, but multiplayer overrides it to
                // 3 either way.
                if (DogFightGame.NbrTargetsLeft <= 0) landscore = 1.5;  //Landed on a cleared map

                if (DogFightGame.TheMultiPlayerMode == MutliplayerState.PlayingMultiPlayer) landscore = 3;
            }
            else
            {
                // Not landing safely halves the score. For example, 5 kills on Medium
                // single-player at Night with the tracker off and a safe landing on an uncleared
                // map give 5*4*2*2.5*2*1 = 200, truncated to int by the cast below.
                landscore = .5;
            }


            //Calculate and compare Score
            int FinalScore = (int)(NbrTargets * 4 * diffscore * envscore * trackscore * landscore);  //Nbr times 4 to provide a nice score number


            //No scores for cheaters
            if (DogFightGame.Cheated)
            {
                // Cheating replaces the whole narrative and zeroes the score; that zero can still
                // enter the table, since the check below uses >= and empty slots hold 0.
                CurrentNarrative = " But You Cheated in this Game!";
                FinalScore = 0;
            }

            //Do a Final Score and narrative bubble sort.  Very efficient as the list is short
            if (FinalScore >= TheScoresList[4].FinalScore)
            {
                // The new row overwrites the lowest slot and then bubbles up; a score equal to the
                // current fifth also replaces it.
                ScoreItem TScoreItem = new ScoreItem();
                TScoreItem.FinalScore = FinalScore;
                // The date is stored as culture-formatted display text and is only ever read back
                // as a string.
                TScoreItem.DateOfScore = DateTime.Today.ToShortDateString();
                TScoreItem.Narrative = CurrentNarrative;

                TheScoresList[4] = TScoreItem;
                BubbleSortList();
            }

            //Calculate the Competency Rating  
            PlayerCompetencyStr = "";
            // For example, 0 kills costs 0.2 and also 0.1 because 0 <= 3, so 0.3 in total;
            // clearing the map with 7 kills adds 0.2 plus 0.1.
            if (DogFightGame.NbrTargetsLeft <= 0) DogFightGame.PlayerCompetency += 0.2f; //Finished a level

            if (NbrTargets <= 0) DogFightGame.PlayerCompetency -= 0.2f;
            if (NbrTargets <= 3) DogFightGame.PlayerCompetency -= 0.1f;
            if (NbrTargets > 6) DogFightGame.PlayerCompetency += 0.1f;

            // Clamped to 0.5..1, so the bands below run from Useless to Champion.
            if (DogFightGame.PlayerCompetency > 1) DogFightGame.PlayerCompetency = 1;
            if (DogFightGame.PlayerCompetency < 0.5f) DogFightGame.PlayerCompetency = 0.5f;

           
            // Each band uses strict comparisons at both ends, so a value exactly at 0.55, 0.65,
            // 0.75, 0.85 or 0.95 leaves the string empty.
            if (DogFightGame.PlayerCompetency < 0.55f)
            {
                PlayerCompetencyStr = "Useless";
            }
            if (DogFightGame.PlayerCompetency > 0.55f && DogFightGame.PlayerCompetency < 0.65f)
            {
                PlayerCompetencyStr = "Weak";
            }
            if (DogFightGame.PlayerCompetency > 0.65f && DogFightGame.PlayerCompetency < 0.75f)
            {
                PlayerCompetencyStr = "Fair";
            }
            if (DogFightGame.PlayerCompetency > 0.75f && DogFightGame.PlayerCompetency < 0.85f)
            {
                PlayerCompetencyStr = "Good";
            }
            if (DogFightGame.PlayerCompetency > 0.85f && DogFightGame.PlayerCompetency < 0.95f)
            {
                PlayerCompetencyStr = "Expert";
            }
            if (DogFightGame.PlayerCompetency > 0.95f)
            {
                PlayerCompetencyStr = "Champion";
            }

            // Saving after every game keeps the file in step with the table and competency just
            // changed.
            PersistGameScores();  //Save the List

        }


        #endregion

        #region Selection Region

        public void TapSelection(int XTouch, int YTouch)
        {
            // A tap inside the clear button empties the table to five default rows, resets
            // competency to its 0.7 starting value and saves at once.
            if (ClearButtonRect.Contains(XTouch, YTouch))
            {
                ClearScoreList();
                DogFightGame.PlayerCompetency = 0.70f;
                PersistGameScores();
            }
                
        }

        /// <summary>
        /// The list is refilled rather than left empty, because scoring, sorting and drawing all
        /// index slots 0 to 4.
        /// </summary>
        private void ClearScoreList()
        {
            TheScoresList.Clear();

            TheScoresList.Add(new ScoreItem());
            TheScoresList.Add(new ScoreItem());
            TheScoresList.Add(new ScoreItem());
            TheScoresList.Add(new ScoreItem());
            TheScoresList.Add(new ScoreItem());

        }

        //Standard bubble sort for a short list
        private void BubbleSortList()
        {

            // Four passes of four adjacent comparisons sort the five rows highest first. A new
            // score placed at index 4 climbs one slot per pass, so four passes suffice:
            // 90,70,50,30,80 becomes 90,70,50,80,30 after pass one and 90,80,70,50,30 after pass
            // three.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (TheScoresList[j].FinalScore < TheScoresList[j + 1].FinalScore)
                    {
                        ScoreItem Temp = TheScoresList[j];
                        TheScoresList[j] = TheScoresList[j + 1];
                        TheScoresList[j + 1] = Temp;
                    }
                }
            }
        }

        #endregion

        #region Draw Region
        //Display the Scores List
        public void Display_ScoresList(SpriteBatch ThespriteBatch)
        {
            //BackGround
            ThespriteBatch.Draw(BackGroundScreen, new Rectangle(0, 0, DogFightGame.DisplayWidth, DogFightGame.DisplayHeight), Color.White);

            //1
            //Date
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[0].DateOfScore, new Vector2(40, 220), Color.Blue);
            //Narrative
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[0].Narrative, new Vector2(250, 220), Color.Blue);
            //Score
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[0].FinalScore.ToString(), new Vector2(1075, 220), Color.Blue);

            //2
            //Date
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[1].DateOfScore, new Vector2(40, 310), Color.Blue);
            //Narrative
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[1].Narrative, new Vector2(250, 310), Color.Blue);
            //Score
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[1].FinalScore.ToString(), new Vector2(1075, 310), Color.Blue);

            //3
            //Date
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[2].DateOfScore, new Vector2(40, 400), Color.Blue);
            //Narrative
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[2].Narrative, new Vector2(250, 400), Color.Blue);
            //Score
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[2].FinalScore.ToString(), new Vector2(1075, 400), Color.Blue);

            //4
            //Date
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[3].DateOfScore, new Vector2(40, 490), Color.Blue);
            //Narrative
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[3].Narrative, new Vector2(250, 490), Color.Blue);
            //Score
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[3].FinalScore.ToString(), new Vector2(1075, 490), Color.Blue);

            //5
            //Date
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[4].DateOfScore, new Vector2(40, 580), Color.Blue);
            //Narrative
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[4].Narrative, new Vector2(250, 580), Color.Blue);
            //Score
            ThespriteBatch.DrawString(ScoresFont, TheScoresList[4].FinalScore.ToString(), new Vector2(1075, 580), Color.Blue);

            // The button is drawn from the same rectangle TapSelection tests, so the visible
            // button and the hit area match.
            ThespriteBatch.Draw(ClearButtonTXT, ClearButtonRect, Color.White);

            //Comptency
            if (DogFightGame.PlayerCompetency < 0.55f)
            {
                // The band is recomputed from the current competency so the screen is right even
                // when ReviewFinalScore has not run since loading; the string is not cleared
                // first, so a boundary value keeps the earlier text.
                PlayerCompetencyStr = "Useless";
            }
            if (DogFightGame.PlayerCompetency > 0.55f && DogFightGame.PlayerCompetency < 0.65f)
            {
                PlayerCompetencyStr = "Weak";
            }
            if (DogFightGame.PlayerCompetency > 0.65f && DogFightGame.PlayerCompetency < 0.75f)
            {
                PlayerCompetencyStr = "Fair";
            }
            if (DogFightGame.PlayerCompetency > 0.75f && DogFightGame.PlayerCompetency < 0.85f)
            {
                PlayerCompetencyStr = "Good";
            }
            if (DogFightGame.PlayerCompetency > 0.85f && DogFightGame.PlayerCompetency < 0.95f)
            {
                PlayerCompetencyStr = "Expert";
            }
            if (DogFightGame.PlayerCompetency > 0.95f)
            {
                PlayerCompetencyStr = "Champion";
            }


            // The band text is drawn in the score column on the same row as the clear button.
            ThespriteBatch.DrawString(ScoresFont, PlayerCompetencyStr, new Vector2(1075, 660), Color.Blue);


        }

        #endregion
    }
}
