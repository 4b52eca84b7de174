/*
 * Android entry point: it creates the game, fills the four terrain height maps from raw asset
 * files, then shows the game's window and starts it. Each map is allocated GridWidth + 1 square
 * before its file is read, and all four are filled before Run.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;


namespace AirCombat3D
{
    /// <summary>
    /// Because the activity handles keyboard and orientation changes itself, Android does not
    /// recreate the activity, or the game, when they happen. SensorLandscape allows either
    /// landscape direction.
    /// </summary>
    [Activity( Label = "AirCombat3D",
       MainLauncher = true,
       Icon = "@drawable/icon",       
       Theme = "@style/Theme.Splash",
       AlwaysRetainTaskState = true,
       LaunchMode = Android.Content.PM.LaunchMode.SingleInstance,
       ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape,
       ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
    public class AirCombatActivity : Microsoft.Xna.Framework.AndroidGameActivity
    {
        private DogFightGame TheGame;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Game.Activity = this;
            TheGame = new DogFightGame();
            TerrainGrid.HeightMapA = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];

            LoadHeightMapFile("HeightmapA.raw", ref TerrainGrid.HeightMapA);
            TerrainGrid.HeightMapB = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];
            LoadHeightMapFile("HeightmapB.raw", ref TerrainGrid.HeightMapB);
            TerrainGrid.HeightMapC = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];
            LoadHeightMapFile("HeightmapC.raw", ref TerrainGrid.HeightMapC);
            TerrainGrid.HeightMapD = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];
            LoadHeightMapFile("HeightmapD.raw", ref TerrainGrid.HeightMapD);            

            SetContentView(TheGame.Window);
            TheGame.Run();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Game.Activity = this;
            // The rest runs only when TheGame is null. It reloads the maps and runs a game held in
            // a local variable, so TheGame stays null.
            if (TheGame != null)
            {
                return;     //The game made in OnCreate still runs and resumes where it was left
            }
            var g = new DogFightGame();
            TerrainGrid.HeightMapA = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];

            LoadHeightMapFile("HeightmapA.raw", ref TerrainGrid.HeightMapA);
            TerrainGrid.HeightMapB = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];
            LoadHeightMapFile("HeightmapB.raw", ref TerrainGrid.HeightMapB);
            TerrainGrid.HeightMapC = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];
            LoadHeightMapFile("HeightmapC.raw", ref TerrainGrid.HeightMapC);
            TerrainGrid.HeightMapD = new float[TerrainGrid.GridWidth + 1, TerrainGrid.GridWidth + 1];
            LoadHeightMapFile("HeightmapD.raw", ref TerrainGrid.HeightMapD);            

            SetContentView(g.Window);
            g.Run();
        }

        /// <summary>
        /// Reads GridWidth × GridWidth bytes, with X varying fastest, and scales each by 0.75: byte
        /// 200 becomes height 150, and 255 gives the maximum of 191.25. Row and column GridWidth
        /// are not read and stay 0. A shorter file makes ReadByte throw.
        /// </summary>
        private void LoadHeightMapFile(string Filename, ref float[,] TheHeightMap)
        {
            System.IO.Stream TheFile = Assets.Open(Filename);
            System.IO.BinaryReader SR = new System.IO.BinaryReader(TheFile);

            for (int Z = 0; Z < TerrainGrid.GridWidth; ++Z)
                for (int X = 0; X < TerrainGrid.GridWidth; ++X)
                {
                    TheHeightMap[X, Z] = 0.75f * SR.ReadByte();
                }

            // Closing the reader also closes the asset stream.
            SR.Close();
        }
    }
}
