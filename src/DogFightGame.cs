/*
 * Runs a touch-and-tilt air-combat game whose Update and Draw both branch on one GameState value,
 * moving between loading, menu, options, help, scores, lobby, calibration, play and mission-result
 * screens. A background thread loads most content and then switches the state to MainPage. A
 * second background thread receives UDP multicast text messages and changes the shared
 * enemy-player list, the player's health and the explosion systems. During play,
 * ProcessMainGameLoop spreads terrain, HUD, line-of-sight and targeting work over a ten-frame
 * cycle. ReLoadMissionObjects builds the mission content and target count, and it runs before
 * calibration and play begin.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using System.Threading;
using System.Net;  
using System.Net.Sockets;
using System.Text;
using AirCombat3D.Explosions;
#endregion

namespace AirCombat3D
{
    /// <summary>
    /// The framework calls Initialize, then LoadContent from base.Initialize, then Update and Draw
    /// once per frame. Most settings, world lists and shared subsystems are static. They are
    /// therefore shared by every instance and can be reached as DogFightGame members without a
    /// reference to the game object.
    /// </summary>
    public class DogFightGame : Game  
    {
        GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;
        GraphicsDevice TheGraphicsDevice;
        BasicEffect ABasicEffect;
        /// <summary>
        /// Set once in the constructor from the current display mode. Full-screen sprites, the
        /// screen centre and the calibration maths are all sized from these two values.
        /// </summary>
        public static int DisplayWidth;
        public static int DisplayHeight;
        /// <summary>
        /// The single generator behind RandomBetween, RandomInteger and the Random property, so
        /// every caller draws from one sequence.
        /// </summary>
        static System.Random RandomNBR = new Random();
        /// <summary>
        /// Returns the current spriteBatch field. LoadContent replaces the batch made in
        /// Initialize, so read this only after LoadContent has run.
        /// </summary>
        public SpriteBatch SpritBatch
        {
            get
            {
                return spriteBatch;
            }
        }
        ContentManager GameContentManager;
        public static bool DebugMode;
        SpriteFont DebugStringFont;
        /// <summary>
        /// Written from several places, including the network catch blocks on the receive thread.
        /// It is drawn on the in-game overlay only when DebugMode is true.
        /// </summary>
        public static string DebugString;
        /// <summary>
        /// Runs LoadGameContent while the game thread keeps drawing the loading screen.
        /// </summary>
        Thread TheLoadingThread;
        /// <summary>
        /// Drives both Update and Draw. It is written by the game thread and by the loading thread,
        /// which sets MainPage when it finishes. The receive thread reads it to decide which
        /// messages apply.
        /// </summary>
        GameState TheGameState;
        Texture2D LoadScreen;
        Texture2D MainPageScreen;
        Texture2D CalibratingScreen;
        Texture2D CrashScreen;
        Texture2D AppsScreen;
        Texture2D MissionFailedScreen;
        Texture2D MissionSuccessScreen;
        Texture2D PlayButtonTXT;
        Texture2D HelpButtonTXT;
        Texture2D CalibratedButtonTXT;
        Texture2D OptionsButtonTXT;
        Texture2D ScoresButtonTXT;
        Texture2D AppsButtonTXT;
        Texture2D LobbyButtonTXT;
        /// <summary>
        /// Tap targets for the menu buttons. They stay zero-sized until LoadGameContent builds them
        /// from the texture sizes, so no tap can hit them before loading ends.
        /// </summary>
        Rectangle PlayButtonRect;
        Rectangle HelpButtonRect;
        Rectangle CalibratedButtonRect;
        Rectangle OptionsButtonRect;
        Rectangle ScoresButtonRect;
        Rectangle AppsButtonRect;
        Rectangle LobbyButtonRect;
        Texture2D FireButtonTXT;
        Texture2D GamePadTXT;
        /// <summary>
        /// Hit area for the fire button. A tap here fires only while a target is engaged, which is
        /// also the only time the button is drawn.
        /// </summary>
        Rectangle CommandButtonRect;
        Rectangle GamePadRect;
        int XTouch;
        int YTouch;
        int DeltaX;
        int DeltaY;
        TouchCollection TC;
        /// <summary>
        /// Position of the last active touch point, read during a drag to decide whether the drag
        /// is over the throttle strip.
        /// </summary>
        Vector2 LastTouchPos;
        GameOptionsPage TheGameOptionsPage;
        /// <summary>
        /// Frames left to show a mission-result screen. Update counts it down and returns to the
        /// main page at zero or below.
        /// </summary>
        int ScreenCountdown;
        HelpPage TheHelpPage;
        /// <summary>
        /// Position in the ten-frame work cycle of ProcessMainGameLoop, with values 0 to 9. Each
        /// group of tasks runs only on its own slots.
        /// </summary>
        int UpdateSchedule;
        /// <summary>
        /// Counts the first frames of play, stopping at 26. While it is below 25 the terrain is
        /// rebuilt every frame. The 3D scene is not drawn until it passes 25.
        /// </summary>
        int InitialCount; 
        public static bool SoundsEnabled;
        public static EnvironmentalConditions TheEnvironment;
        public static GameDifficulty TheGameDifficulty;
        public static bool HUDTrackerOn;
        public static MapSelector TheMapSelection;
        Texture2D CalBlobTXT;
        /// <summary>
        /// True only while the calibration blob sits inside the ±20 pixel window at screen centre.
        /// It gates both the Continue button and tap handling on the calibration screen.
        /// </summary>
        bool SensorCalibrated;
        int XCalBlob;
        int YCalBlob;
        /// <summary>
        /// Low-pass filtered accelerometer reading used only by ProcessCalibration to place the
        /// calibration blob.
        /// </summary>
        Vector3 PhoneAcceleration;
        AccelerometerState NewSensedAccelVector;
        public static Player ThePlayer;
        PlayerGyro ThePlayerGyro;
        /// <summary>
        /// Heading at the last terrain rebuild. The heading change since then decides whether a
        /// turn is large enough to force a new rebuild.
        /// </summary>
        double PrevPlayerHeading;
        double DeltaPlayerHeading;
        public static ThrottleControl TheThrottleControl;
        public static WeaponSystem TheWeaponSystem;
        Camera TheCamera;
        BoundingFrustum TheCameraFrustum;
        Matrix WorldViewProjectionMatrix;
        TerrainGrid TheTerrainGrid;
        Texture2D GrassTexture;
        Texture2D HeightMap;
        /// <summary>
        /// Sphere around the last rebuild position. Once the player leaves it, the terrain is
        /// rebuilt and the sphere is recentred on the player.
        /// </summary>
        BoundingSphere TerrainUpdateSphere;
        GroundPlane TheGroundPlane;
        RockTerrain TheRockTerrain;
        Texture2D RockTexture;
        public static bool ShowWire;
        /// <summary>
        /// Static world lists. ReLoadMissionObjects clears and refills them, and the game loop,
        /// tracker and Draw walk them by index.
        /// </summary>
        public static List<EnemyAircraft> EnemyAircraftList;
        public static List<EnemySite> EnemySiteList;
        public static List<AirBase> AirBaseList;
        /// <summary>
        /// Index of the target of each kind currently in the gunsight, or -1 for none. Firing, the
        /// HUD health bar and the fire-button visibility all test these three values.
        /// </summary>
        int TheCurrentlyEngagedSiteId;
        int TheCurrentlyEngagedAircraftId;
        int TheCurrentlyEngagedPlayerId;
        /// <summary>
        /// Screen point where explosions for hits on targets are drawn. It is computed from
        /// DisplayWidth and DisplayHeight.
        /// </summary>
        Vector2 ScreenCentre;
        ExplosionParticleSystem TheExplosion;
        ExplosionSmokeParticleSystem TheSmoke;
        SoundEffect ExplosionSound;
        SoundEffect MissionSuccessSound;
        SoundEffect MissionFailedSound;
        /// <summary>
        /// Screen markers rebuilt by TrackerReview and drawn on the overlay while HUDTrackerOn is
        /// true.
        /// </summary>
        List<TrackerBlob> TrackerBlobList;
        Vector3 TrackerPos3D; 
        Vector2 TrackerPos2D;
        Texture2D BomberTBlob;
        Texture2D FighterTBlob;
        Texture2D SiteTBlob;
        Texture2D AirBaseTBlob;
        Texture2D EPlayerTBlob;
        HUD_Display TheHUDDisplay;
        RadarDisplay TheRadarDisplay;
        /// <summary>
        /// Targets still to destroy. ReLoadMissionObjects sets it, enemy-player kills reported over
        /// the network decrease it, and the win test in the game loop reads it.
        /// </summary>
        public static int NbrTargetsLeft;
        public static bool Cheated;
        public static ScoreManager TheScoreManager;
        public static float PlayerCompetency;
        public static MutliplayerState TheMultiPlayerMode;
        public LobbyPage TheLobbyPage;
        /// <summary>
        /// Shared with the receive thread. That thread adds players by building a new list and
        /// swapping the reference, so a game-thread loop keeps walking the list it started with.
        /// </summary>
        public static List<EnemyPlayer> EnemyPlayerList;
        /// <summary>
        /// Sender name placed in every outgoing message. Incoming messages whose sender field
        /// equals it are treated as this instance's own and skipped.
        /// </summary>
        public static string OwnName; 
        string LobbyRxMessage;
        string PositionalRxMessage;
        string ReceivedMessage;
        string LobbyTXMessage;
        /// <summary>
        /// Both stay null if multicast setup throws. A null ClientTx turns SendMessage into a
        /// no-op, and the receive thread is then never started.
        /// </summary>
        UdpClient ClientRx;
        UdpClient ClientTx;
        byte[] RxUDPPacket;
        byte[] TxUDPPacket;
        int MessageCounter;
        /// <summary>
        /// Both endpoints point at the same multicast group and port. ClientRx.Receive overwrites
        /// LocalRxEndPoint with the address of each sender.
        /// </summary>
        IPEndPoint LocalRxEndPoint;
        IPEndPoint LocalTxEndPoint;
        IPAddress MulticastAddress;
        Thread TheReceivingThread;
        public static Random Random
        {
            get { return RandomNBR; }
        }

        /// <summary>
        /// Linear mapping of NextDouble onto [min, max). For example, min 2, max 4 and a draw of
        /// 0.25 give 2 + 0.25 × 2 = 2.5.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return min + (float)RandomNBR.NextDouble() * (max - min);
        }
        /// <summary>
        /// Truncates the scaled draw, so the result lies in [min, max) when min &lt; max. For
        /// example, (0, 3) with a draw of 0.99 gives (int)2.97 = 2, and 3 is never returned.
        /// </summary>
        public static int RandomInteger(int min, int max)
        {
            return min + (int)(RandomNBR.NextDouble() * (max - min));
        }
        /// <summary>
        /// Sets the graphics preferences before the device exists. DisplayWidth and DisplayHeight
        /// are copied here because Initialize and later code use them.
        /// </summary>
        public DogFightGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Back buffer matches the current display mode, so the game fills the whole screen.
            graphics.IsFullScreen = true;
            //THIS IS THE BASE VM TARGET RES.
            graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;                                    
            graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            //ALWAYS RUN LANDSCAPE AND RESIZE SCREEN TO FIT THE ANDROID DEVICE
            graphics.SupportedOrientations = DisplayOrientation.LandscapeRight;   
            //This gets the actual bounds of the window - which will be android dependent
            DisplayWidth = graphics.PreferredBackBufferWidth;
            DisplayHeight = graphics.PreferredBackBufferHeight;
            //mp stuff
            OwnName = "Plr " + new Random().Next(100);
            // Created in the constructor rather than Initialize, so the score manager exists
            // before any other setup runs.
            TheScoreManager =new ScoreManager();
        }

        /// <summary>
        /// Resets the static settings, builds every subsystem that has no content to load, and
        /// joins the multicast group. base.Initialize at the end triggers LoadContent, so
        /// everything LoadContent and the loading thread use must exist by then.
        /// </summary>
        protected override void Initialize()
        {
            //These are the game setting state variables
            DebugMode = false;                                      //default its off but just visible if on
            DebugString = "Debug";                                  //Used for debuggin output strings to be fed into the game loop for now
            // LoadingGame keeps Update idle, apart from the back button, and makes Draw show
            // LoadScreen until LoadGameContent switches to MainPage.
            TheGameState = GameState.LoadingGame;                   //This will currently always be first into loop
            SoundsEnabled = true;
            TheMapSelection = MapSelector.MapA;
            HUDTrackerOn = false;
            SensorCalibrated = false;
            ShowWire = false;
            TheEnvironment = EnvironmentalConditions.Daylight;
            TheGameDifficulty = GameDifficulty.Easy;
            //The main graphics devicie stuff we need in our apps
            TheGraphicsDevice = graphics.GraphicsDevice;
            // This batch is replaced again in LoadContent.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            ABasicEffect = new BasicEffect(TheGraphicsDevice);
            //Player and all the player fligt and control motion stuff
            ThePlayer = new Player(new Vector3(355f,10f,-61f),false);
            PrevPlayerHeading = 0.0;
            DeltaPlayerHeading = 0.0;
            ThePlayerGyro = new PlayerGyro();
            GameAccelerometer.Initialize();
            // Seed for the calibration filter. With Z = -1 the blob's Y formula gives (-1 + 1) ×
            // height = 0, so the blob starts at the top edge and drifts as readings arrive.
            PhoneAcceleration = new Vector3(0f, 0.0f, -1.0f);
            //Our terrain and ground plane as well as other fixed environment objects
            TheWeaponSystem = new WeaponSystem();
            TheTerrainGrid = new TerrainGrid(graphics.GraphicsDevice);
            TerrainUpdateSphere = new BoundingSphere();
            // The sphere starts centred on the player's start position with a radius of 27.5 world
            // units.
            TerrainUpdateSphere.Center = ThePlayer.Position;
            TerrainUpdateSphere.Radius = 27.5f;
            TheGroundPlane = new GroundPlane(TheGraphicsDevice);
            TheRockTerrain = new RockTerrain(TheGraphicsDevice);
            //Our camera - main viewing vectors
            TheCamera = new Camera(graphics.GraphicsDevice.Viewport.AspectRatio);
            // Identity placeholder. ProcessMainGameLoop replaces it from the camera view and
            // projection at each terrain rebuild.
            TheCameraFrustum = new BoundingFrustum(Matrix.Identity);
            WorldViewProjectionMatrix = Matrix.Identity;
            //Enemy Vehicles Stuff
            EnemyAircraftList = new List<EnemyAircraft>();
            EnemySiteList = new List<EnemySite>();
            EnemyPlayerList = new List<EnemyPlayer>();
            // Every new game starts single-player. The lobby flow moves this through LobbyWaiting,
            // StartingMultiPlayer and PlayingMultiPlayer.
            TheMultiPlayerMode = MutliplayerState.Single;
            AirBaseList = new List<AirBase>();
            //Variables used in tracker
            TrackerBlobList = new List<TrackerBlob>();
            TrackerPos3D = Vector3.One;
            TrackerPos2D = Vector2.One;
             //Game Options and Help Page Display and Control Support Stuff
            TouchPanel.EnabledGestures = GestureType.DoubleTap | GestureType.Tap | GestureType.FreeDrag;
            TheGameOptionsPage = new GameOptionsPage();
            TheHelpPage = new HelpPage();
            TheLobbyPage = new LobbyPage();
            ScreenCountdown = 0;                           //On screens that use this number
            //Game state Stuff
            TheHUDDisplay = new HUD_Display();
            TheRadarDisplay = new RadarDisplay();
            // Pushes the default Daylight setting into the terrain, rock and ground renderers. It
            // must follow their construction above.
            ReviseEnvironment();
            InitialCount = 0;
            UpdateSchedule = 0;
            DebugString = "Debug";
            Cheated = false;
            //
            ScreenCentre = new Vector2(DisplayWidth/2f, DisplayHeight/2f);
            // Added to Components so the framework updates and draws the particle systems inside
            // base.Update and base.Draw, after this class's own work.
            TheExplosion = new ExplosionParticleSystem(this, 1);
            Components.Add(TheExplosion);
            TheSmoke = new ExplosionSmokeParticleSystem(this, 1);
            Components.Add(TheSmoke);
            //Headph multicast communication support has to be contained within try block as subnet infor may cause exceptions to be thrown
            MulticastAddress = IPAddress.Parse("224.109.108.107");
            // Send and receive share one group and port, so each instance also receives its own
            // broadcasts. That is why every handler compares the sender field with OwnName.
            LocalTxEndPoint = new IPEndPoint(MulticastAddress, 3007);
            LocalRxEndPoint = new IPEndPoint(MulticastAddress, 3007);
            // Any failure here, such as a socket bind or group join, drops both clients to null
            // and records the message in DebugString, so the game continues single-player.
            try
            {
                // Binding ClientRx to the group endpoint listens on port 3007 before joining the
                // group.
                ClientRx = new UdpClient(LocalRxEndPoint);
                ClientRx.JoinMulticastGroup(MulticastAddress);
                RxUDPPacket = null;
                ReceivedMessage = "None";
                ClientTx = new UdpClient();
                ClientTx.JoinMulticastGroup(MulticastAddress);
                TxUDPPacket = null;
                // Background thread, so it does not keep the process alive after the game exits.
                TheReceivingThread = new Thread(ReceiveProcessing);
                TheReceivingThread.IsBackground = true;        //Ends with the game
                TheReceivingThread.Start();
            }
            catch (Exception e)
            {
                DebugString = "Network Exception " + e.Message;
                ClientTx = null;
                if (ClientRx != null) ClientRx.Close();
                ClientRx = null;
            }
            LobbyTXMessage = "Nothing being Set";
            base.Initialize();
        }  
        /// <summary>
        /// Loads only the font and loading screen on the game thread, so Draw has something to show
        /// at once. The thread then loads everything else.
        /// </summary>
        protected override void LoadContent()
        {
            //Start by loading the background loading screen and processing this thred  
            spriteBatch = new SpriteBatch(GraphicsDevice);
            DebugStringFont = Content.Load<SpriteFont>("Fonts\\PlayerHUDFont");
            LoadScreen = Content.Load<Texture2D>("Screens\\LoadScreen");
            TheLoadingThread = new Thread(LoadGameContent);
            TheLoadingThread.Start();
        }
        /// <summary>
        /// Runs on the loading thread. The order matters: GameContentManager and TheThrottleControl
        /// must exist before ReLoadMissionObjects, because that call loads enemy models through the
        /// manager and InitialiseGamePlay resets the throttle. MainPage is set only after every
        /// load has finished.
        /// </summary>
        private void LoadGameContent()
        {
            MainPageScreen = Content.Load<Texture2D>("Screens\\MainScreen");
            CalibratingScreen = Content.Load<Texture2D>("Screens\\CalibrateScreen");
            CrashScreen = Content.Load<Texture2D>("Screens\\CrashScreen");
            AppsScreen = Content.Load<Texture2D>("Screens\\AppsScreen");
            MissionFailedScreen = Content.Load<Texture2D>("Screens\\MissionFailedScreen");
            MissionSuccessScreen = Content.Load<Texture2D>("Screens\\MissionSuccessScreen");
            PlayButtonTXT = Content.Load<Texture2D>("Buttons\\PlayButton");
            OptionsButtonTXT = Content.Load<Texture2D>("Buttons\\SettingsButton");
            ScoresButtonTXT = Content.Load<Texture2D>("Buttons\\ScoresButton");
            HelpButtonTXT = Content.Load<Texture2D>("Buttons\\HelpButton");
            AppsButtonTXT = Content.Load<Texture2D>("Buttons\\AppsButton");
            CalibratedButtonTXT = Content.Load<Texture2D>("Buttons\\Continue");
            LobbyButtonTXT = Content.Load<Texture2D>("Buttons\\LobbyButton");
            // Button rectangles use fixed pixel positions rather than positions scaled from
            // DisplayWidth and DisplayHeight. The Help and Lobby rectangles take the Play button
            // texture's size.
            PlayButtonRect = new Rectangle(450, 225, PlayButtonTXT.Width, PlayButtonTXT.Height);
            OptionsButtonRect = new Rectangle(125, 550, OptionsButtonTXT.Width, OptionsButtonTXT.Height);
            ScoresButtonRect = new Rectangle(550, 550, ScoresButtonTXT.Width, ScoresButtonTXT.Height);
            HelpButtonRect = new Rectangle(900, 550, PlayButtonTXT.Width, PlayButtonTXT.Height);
            LobbyButtonRect = new Rectangle(900, 225, PlayButtonTXT.Width, PlayButtonTXT.Height);
            CalibratedButtonRect = new Rectangle(900, 600, CalibratedButtonTXT.Width, CalibratedButtonTXT.Height);
            CalBlobTXT = Content.Load<Texture2D>("Textures\\White");
            FireButtonTXT = Content.Load<Texture2D>("Buttons\\FireButton");
            CommandButtonRect = new Rectangle(150, 325, FireButtonTXT.Width, FireButtonTXT.Height);
            //Initialise the terrain information - first time loads all terrains, reloads only specific terrain and updates
            GrassTexture = Content.Load<Texture2D>("Textures\\Grass");
            // Loads the terrain once with MapA. ReLoadMissionObjects then switches to the selected
            // map through ReLoadTerrain.
            TheTerrainGrid.Load(MapID.MapA, ref GrassTexture);
            RockTexture = Content.Load<Texture2D>("Textures\\Rock");
            TheRockTerrain.Load(RockTexture);
            //Few more shared game object loads
            GameContentManager = new ContentManager(Services);
            GameContentManager.RootDirectory = "Content";
            TheThrottleControl = new ThrottleControl();
            TheThrottleControl.Load(GameContentManager, graphics.GraphicsDevice);      
            // Builds the default mission (MapA, Easy, single-player) and resets play state, so a
            // game is ready before the main page appears.
            ReLoadMissionObjects();
            TheGroundPlane.Load(GameContentManager);
            //All the key game objects load
            TheGameOptionsPage.Load(GameContentManager);
            TheScoreManager.Load(GameContentManager);
            TheHelpPage.Load(GameContentManager);
            TheLobbyPage.Load(GameContentManager);
            ThePlayer.Load(GameContentManager);
            TheWeaponSystem.Load(GameContentManager);
            TheHUDDisplay.Load(GameContentManager);
            // The HUD starts in its grounded mode, matching the player's AirstripGrounded status.
            TheHUDDisplay.SetGrounded();
            TheRadarDisplay.Load(GameContentManager);
            BomberTBlob = Content.Load<Texture2D>("Textures\\BomberTracker");
            FighterTBlob = Content.Load<Texture2D>("Textures\\FighterTracker");
            SiteTBlob = Content.Load<Texture2D>("Textures\\SiteTracker");
            AirBaseTBlob = Content.Load<Texture2D>("Textures\\AirBaseTracker");
            EPlayerTBlob = Content.Load<Texture2D>("Textures\\PlayerTracker");
            ExplosionSound = Content.Load<SoundEffect>("Sounds\\Explosion");
            MissionSuccessSound = Content.Load<SoundEffect>("Sounds\\MissionSuccess");
            MissionFailedSound = Content.Load<SoundEffect>("Sounds\\MissionFailed");
            // Restores the saved score list before the scores page can be opened.
            TheScoreManager.RecoverScoresList();
            //Now move to main game page
            TheGameState = GameState.MainPage;
            GC.Collect(); 
        }
        /// <summary>
        /// Polls the socket forever on the background thread. When no data is waiting it sleeps 50
        /// ms rather than blocking in Receive. Each datagram is decoded and handled before the next
        /// is read.
        /// </summary>
        private void ReceiveProcessing()
        {
            while (true)
            {
                if (ClientRx.Available > 0)
                {
                    // Receive fills LocalRxEndPoint with the sender's address. The sender name,
                    // not this endpoint, identifies players.
                    RxUDPPacket = ClientRx.Receive(ref LocalRxEndPoint);
                    if (RxUDPPacket != null)
                    {
                        // Messages are UTF-8 text whose fields are separated by commas.
                        ReceivedMessage = Encoding.UTF8.GetString(RxUDPPacket, 0, RxUDPPacket.Length);
                        ProcessMessageReceived(ReceivedMessage);
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
        }
        /// <summary>
        /// Runs on the receive thread. Field 0 is the message kind (Lobby, Pos, Fire or Event) and
        /// field 1 is the sender's name. Each kind applies only in its matching game state. Any
        /// exception, such as a message with too few fields or a health value that does not parse,
        /// is caught and written to DebugString.
        /// </summary>
        private void ProcessMessageReceived(String ReceivedMessage)
        {
            //This is used to listen for messages from other instances
            try
            {
                int EnemyId;
                String ChildMessage;
                string cleanMessage = ReceivedMessage.Trim();
                string[] packets = cleanMessage.Split(',');     //Should use values to fill the player id info
                // A message with no comma has one field, so this index throws and the catch block
                // ends processing.
                String aPlayer = packets[1];
                //Lobby update information .. used to update the lobby list
                if ((packets[0] == "Lobby") && (aPlayer != DogFightGame.OwnName))
                {
                    if (TheGameState == GameState.LobbyPage)
                    {
                        EnemyId = FindEnemyPlayer(aPlayer);
                        // A known name refreshes that player from the message fields.
                        if (EnemyId > -1)            //If an already known player reprocess ids and notch flags
                        {
                            EnemyPlayerList[EnemyId].ProcessLobbyMessage(packets);
                        }
                        else if (EnemyPlayerList.Count < 3)       //Else a new player and also limited to 3 enemy players
                        {
                            EnemyPlayer NewEnemyPlayer = new EnemyPlayer(aPlayer);
                            NewEnemyPlayer.Load(GameContentManager);
                            // A new list is swapped in, so the game thread's current enumeration
                            // of the old list is not invalidated.
                            EnemyPlayerList = new List<EnemyPlayer>(EnemyPlayerList) { NewEnemyPlayer };    //A new list, as the game thread may be going through the old one
                        }
                    }
                }
                //Can process general game postional info as long as this is indeed an incoming transmission from another player
                if ((packets[0] == "Pos") && (aPlayer != DogFightGame.OwnName))
                {
                    if (TheGameState == GameState.Playing)
                    {
                        EnemyId = FindEnemyPlayer(aPlayer);
                        if (EnemyId > -1)            //If not an already known player ignore message cos this should never happen
                        {
                            EnemyPlayerList[EnemyId].UpdateMotionParameters(packets);
                        }
                    }
                }
                //And also damage taken from any other player
                if ((packets[0] == "Fire") && (aPlayer != DogFightGame.OwnName) && (packets[2] == DogFightGame.OwnName))     ///Must be from one palyer onto us
                {
                    if (TheGameState == GameState.Playing)
                    {
                        // The same lock guards the game loop while it reads and clears
                        // JustTakenHit, so a hit is not lost between that read and the reset.
                        lock (ThePlayer)                         //Not while the game loop shows and resets the last hit
                        {
                            if (packets[3] == "Gun")  ThePlayer.TakeHit(WeaponType.MachineGun);         //Take the hit and process the weapon hit
                            if (packets[3] == "Rocket")  ThePlayer.TakeHit(WeaponType.Rocket);
                        }
                        // The reply lets the shooter update its copy of this player. For example,
                        // after a hit leaves 30 health the reply is "Event,<name>,Health,30,". At
                        // zero or below it is "Event,<name>,Killed,".
                        ChildMessage = "Event";                  //Need to post the event back to the shooter
                        if (ThePlayer.Health > 0)               //Post health state back to shooter who will animate as appropriate
                        {
                            ChildMessage = "Event," + DogFightGame.OwnName + ",Health," + ThePlayer.Health + ",";
                        }
                        else                                         //Post killed health state back to shooter who will animate as appropriate
                        {
                            ChildMessage = "Event," + DogFightGame.OwnName + ",Killed,";
                        }
                        ChildMessage.Trim();
                        SendMessage(ChildMessage);
                    }
                }
                //And also damage info from health posting by the other player for me as a shooter
                if ((packets[0] == "Event") && (aPlayer != DogFightGame.OwnName))
                {
                    if (TheGameState == GameState.Playing)
                    {
                        EnemyId = FindEnemyPlayer(aPlayer);
                        if (EnemyId > -1)
                        {
                            if (packets[2] == "Health")
                            {
                                // Health replies update the shooter's copy and draw a small hit
                                // explosion at the screen centre.
                                EnemyPlayerList[EnemyId].Health = int.Parse(packets[3]);         //Update that aircraft target stuff
                                TheExplosion.CreateSmallExplosion(ScreenCentre);
                                TheSmoke.CreateSmallExplosion(ScreenCentre);
                            }                                            //Process explosions for the kills
                            // The IsAlive test makes the kill count only once, even when both a
                            // Killed reply and a later Killed broadcast arrive for the same
                            // player.
                            if (((packets[2] == "Killed") || (packets[2] == "Crash")) && EnemyPlayerList[EnemyId].IsAlive)    //Counted once, though the kill is posted twice
                            {
                                EnemyPlayerList[EnemyId].IsAlive = false;
                                DogFightGame.NbrTargetsLeft--;
                                EnemyPlayerList[EnemyId].Speed = 0.0;
                                // Keeps the score manager's target count in step with
                                // NbrTargetsLeft for network kills.
                                TheScoreManager.UpdateTargetCount();      //This redundancy for MP mode for the above count quite important
                                // Projects the killed player's engagement-sphere centre to screen
                                // space. The 20-pixel offset matches the one used for tracker
                                // markers.
                                TrackerPos3D = GraphicsDevice.Viewport.Project(EnemyPlayerList[EnemyId].EngagementSphere.Center, TheCamera.TheViewProjection, TheCamera.TheCameraView, Matrix.Identity);
                                TrackerPos2D.X = TrackerPos3D.X - 20;        //Same hash for tracker position as well
                                TrackerPos2D.Y = TrackerPos3D.Y - 20; 
                                TheExplosion.CreateLargeExplosion(TrackerPos2D);
                                TheSmoke.CreateLargeExplosion(TrackerPos2D);
                                if (SoundsEnabled)
                                {
                                    ExplosionSound.Play();
                                }
                            }                               
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                DogFightGame.DebugString = "Exception " + e.Message;
            }
        }
        /// <summary>
        /// Linear search by name. Because it keeps scanning, it returns the index of the last
        /// match, or -1 when the name is absent or the list is empty.
        /// </summary>
        public int FindEnemyPlayer(String PlayerName)
        {
            int Outcome = -1;
            int Ctr1;
            for(Ctr1 = 0; Ctr1 < EnemyPlayerList.Count; Ctr1++)
            {
                if (EnemyPlayerList[Ctr1].Name == PlayerName) Outcome = Ctr1;
            }
            return Outcome;
        }
        /// <summary>
        /// Encodes the text as UTF-8 and sends one datagram to the multicast group, which includes
        /// this instance. Nothing is sent when setup failed and ClientTx is null. Send failures are
        /// reported through DebugString.
        /// </summary>
        private void SendMessage(String TransmitMessage)
        {
            if (ClientTx != null)
            {
                try
                {
                    TxUDPPacket = Encoding.UTF8.GetBytes(string.Format(TransmitMessage));
                    ClientTx.Send(TxUDPPacket, TxUDPPacket.Length, LocalTxEndPoint);
                }
                catch (System.Exception e)
                {
                    DogFightGame.DebugString = "Network Send Exception: " + e.Message;
                }
            }
        }
        /// <summary>
        /// Rebuilds the mission from the selected map, difficulty and multiplayer mode. Each map
        /// section adds a base set, then more for Medium and Hard. Each later block overwrites
        /// NbrTargetsLeft, so the highest block reached decides the count. For example, MapA at
        /// Medium in multiplayer with two enemy players sets 2 and then 2 + 2 = 4. Models load only
        /// after all lists are filled, and the play state is reset last.
        /// </summary>
        private void ReLoadMissionObjects()
        {
            DebugString = "Debug";
            // Lists are cleared rather than replaced, so other code that holds these list
            // references sees the new contents.
            EnemyAircraftList.Clear();
            EnemySiteList.Clear();
            AirBaseList.Clear();
            TrackerBlobList.Clear();
            Cheated = false;
            // Map sections are separate ifs, and MapSelector values are mutually exclusive, so
            // only one section runs.
            if (TheMapSelection == MapSelector.MapA)
            {
                TheTerrainGrid.ReLoadTerrain(MapID.MapA);
                //Easy Level Missions - Three Attacks Level
                if (TheMultiPlayerMode == MutliplayerState.Single)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(116f, 0f, 108f), 0.0, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(530f, 0f, 395f), 0.85, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(310f, 0f, 485f), 0.0, EnemySiteType.SAMSite));
                    NbrTargetsLeft = 4;
                }
                else
                {
                    NbrTargetsLeft = EnemyPlayerList.Count;
                }
                //Medium Level Missions - Four Attacks Level
                if ((TheGameDifficulty == GameDifficulty.Medium) || (TheGameDifficulty == GameDifficulty.Hard))
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(360f, 0f, 155f), 1.85, EnemySiteType.SAMSite));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    {
                        EnemySiteList.Add(new EnemySite(new Vector3(395f, 0f, 532f), -0.85, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(185f, 0f, 200f), 0.85, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 7;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 2;
                    }
                }
                //Hard Level Missions - Five Attacks Level
                if (TheGameDifficulty == GameDifficulty.Hard)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(198f, 0f, 552f), 0.85, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(30f, 0f, 400f), 1.85, EnemySiteType.SAMSite));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    {
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                        EnemySiteList.Add(new EnemySite(new Vector3(202f, 0f, 180f), -1.85, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(130f, 0f, 370f), -0.85, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 10;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 5;
                    }
                }
                //Add Airbases
                AirBaseList.Add(new AirBase(new Vector3(150f, 0f, 400f), 0.0));
                AirBaseList.Add(new AirBase(new Vector3(405f, 0f, 180f), -Math.PI / 2));
            }
            // MapB follows the same layering. Its Medium single-player count is 8 and Hard is 10.
            if (TheMapSelection == MapSelector.MapB)
            {
                TheTerrainGrid.ReLoadTerrain(MapID.MapB);
                //Easy Level Missions - Three Attacks Level
                if (TheMultiPlayerMode == MutliplayerState.Single)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(208f, 0f, 193f), 0.0, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(182f, 0f, 480f), 0.45, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(145f, 0f, 320f), 0.0, EnemySiteType.SAMSite));
                    NbrTargetsLeft = 4;
                }
                else
                {
                    NbrTargetsLeft = EnemyPlayerList.Count;
                }
                //Medium Level Missions - Four Attacks Level
                if ((TheGameDifficulty == GameDifficulty.Medium) || (TheGameDifficulty == GameDifficulty.Hard))
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(275f, 0f, 400f), 1.5, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(570f, 0f, 200f), 0.4, EnemySiteType.SAMSite));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    { 
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                        EnemySiteList.Add(new EnemySite(new Vector3(56f, 0f, 560f), -0.25, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(120f, 0f, 150f), 1.5, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 8;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 3;
                    }
                }
                //Hard Level Missions - Five Attacks Level
                if (TheGameDifficulty == GameDifficulty.Hard)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(400f, 0f, 560f), -1.25, EnemySiteType.Building));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    {
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                        EnemySiteList.Add(new EnemySite(new Vector3(575f, 0f, 65f), 1.5, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(540f, 0f, 380f), -0.4, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 10;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 5;
                    }
                }
                //Add Airbases
                AirBaseList.Add(new AirBase(new Vector3(95f, 0f, 36f), -Math.PI / 2));
                AirBaseList.Add(new AirBase(new Vector3(560f, 0f, 430f), 0.0));
            }
            //Map C has three airbases
            if (TheMapSelection == MapSelector.MapC)
            {
                TheTerrainGrid.ReLoadTerrain(MapID.MapC);
                //Easy Level Missions - Three Attacks Level
                if (TheMultiPlayerMode == MutliplayerState.Single)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemySiteList.Add(new EnemySite(new Vector3(104f, 0f, 120f), 0.0, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(78f, 0f, 535f), 0.45, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(120f, 0f, 330f), 1.45, EnemySiteType.SAMSite));
                    NbrTargetsLeft = 4;
                }
                else
                {
                    NbrTargetsLeft = EnemyPlayerList.Count;
                }
                //Medium Level Missions - Four Attacks Level
                if ((TheGameDifficulty == GameDifficulty.Medium) || (TheGameDifficulty == GameDifficulty.Hard))
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(175f, 0f, 50f), -0.45, EnemySiteType.SAMSite));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    { 
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                        EnemySiteList.Add(new EnemySite(new Vector3(580f, 0f, 320f), 0.45, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(40f, 0f, 80f), 0.45, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 8;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 2;
                    }
                }
                //Hard Level Missions - Five Attacks Level
                if (TheGameDifficulty == GameDifficulty.Hard)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemySiteList.Add(new EnemySite(new Vector3(320f, 0f, 530f), -1.25, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(425f, 0f, 575f), -0.45, EnemySiteType.SAMSite));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    {
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                        EnemySiteList.Add(new EnemySite(new Vector3(220f, 0f, 184f), -1.25, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(500f, 0f, 242f), 1.25, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(450f, 0f, 350f), 1.45, EnemySiteType.SAMSite));
                        EnemySiteList.Add(new EnemySite(new Vector3(200f, 0f, 405f), -1.45, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 10;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 5;
                    }
                }
                //Add Airbases
                AirBaseList.Add(new AirBase(new Vector3(50f, 0f, 20f), -Math.PI / 2));
                AirBaseList.Add(new AirBase(new Vector3(450f, 0f, 410f), 0.0));
                AirBaseList.Add(new AirBase(new Vector3(580f, 0f, 570f), -Math.PI / 2));
            }
            //Map D has three airbases and then more enemies
            if (TheMapSelection == MapSelector.MapD)
            {
                TheTerrainGrid.ReLoadTerrain(MapID.MapD);
                //Easy Level Missions - Three Attacks Level
                EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                if (TheMultiPlayerMode == MutliplayerState.Single)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(525f, 0f, 469f), 0.0, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(390f, 0f, 108f), 1.15, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(15f, 0f, 600f), 0.25, EnemySiteType.SAMSite));
                    NbrTargetsLeft = 5;
                }
                else
                {
                    NbrTargetsLeft = EnemyPlayerList.Count + 2;
                }
                //Medium Level Missions - Four Attacks Level
                if ((TheGameDifficulty == GameDifficulty.Medium) || (TheGameDifficulty == GameDifficulty.Hard))
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(32f, 0f, 299f), -1.25, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(605f, 0f, 170f), 0.85, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(560f, 0f, 265f), 0.25, EnemySiteType.SAMSite));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    {
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                        EnemySiteList.Add(new EnemySite(new Vector3(215f, 0f, 580f), 0.25, EnemySiteType.SAMSite));
                        EnemySiteList.Add(new EnemySite(new Vector3(170f, 0f, 420f), 0.25, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 10;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 4;
                    }
                }
                //Hard Level Missions - Five Attacks Level
                if (TheGameDifficulty == GameDifficulty.Hard)
                {
                    EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                    EnemySiteList.Add(new EnemySite(new Vector3(316f, 0f, 342f), -1.25, EnemySiteType.Building));
                    EnemySiteList.Add(new EnemySite(new Vector3(160f, 0f, 62f), 0.25, EnemySiteType.SAMSite));
                    if (TheMultiPlayerMode == MutliplayerState.Single)
                    {
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.Bomber));
                        EnemyAircraftList.Add(new EnemyAircraft(AircraftType.ModernFighter));
                        EnemySiteList.Add(new EnemySite(new Vector3(460f, 0f, 115f), 1.25, EnemySiteType.Building));
                        EnemySiteList.Add(new EnemySite(new Vector3(562f, 0f, 50f), 0.25, EnemySiteType.SAMSite));
                        EnemySiteList.Add(new EnemySite(new Vector3(460f, 0f, 495f), 0.25, EnemySiteType.SAMSite));
                        NbrTargetsLeft = 10;
                    }
                    else
                    {
                        NbrTargetsLeft = EnemyPlayerList.Count + 4;
                    }
                }
                //Add Airbases
                AirBaseList.Add(new AirBase(new Vector3(95f, 0f, 520f),0.0));
                AirBaseList.Add(new AirBase(new Vector3(595f, 0f, 60f), 0.0));
                AirBaseList.Add(new AirBase(new Vector3(450f, 0f, 220f), -Math.PI / 2));
            }
            // Models are loaded after every list is complete, through the shared
            // GameContentManager.
            foreach (EnemyAircraft aCraft in EnemyAircraftList)
            {
                aCraft.Load(GameContentManager);
            }
            foreach (EnemySite aSite in EnemySiteList)
            {
                aSite.Load(GameContentManager);
            }
            foreach (AirBase airBase in AirBaseList)
            {
                airBase.Load(GameContentManager);
            }
            // Each reload ends by resetting the player, weapons and enemy health for a fresh game.
            InitialiseGamePlay();
        }   
        /// <summary>
        /// Puts the player on a grounded airbase and resets health, engagement, rockets, throttle
        /// and the cheat flag. Every scripted enemy is restored to 50 health and alive. Only the
        /// current score is cleared, not the stored scores.
        /// </summary>
        private void InitialiseGamePlay()
        {
            //Set initial conditions each time a new game is to be played
            TheScoreManager.ClearCurrentScore();    //Dont clear the actual score information as there are more games to be played until the players all die
            ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded;
            int Indx = 0;
            // RandomInteger(0, Count) returns 0 to Count - 1. With three airbases it picks index
            // 0, 1 or 2. With a single base the index stays 0.
            if (AirBaseList.Count > 1)
            {
                Indx = RandomInteger(0, AirBaseList.Count);   //Just selects one randomly - Problem is multiplayer start position interference
            }
            // The heading is the base orientation plus π. For example, a base at -π/2 gives π/2.
            ThePlayer.ReInitialisePosition(AirBaseList[Indx].Position, AirBaseList[Indx].Orientation + Math.PI);
            // The player and every enemy start at 50 health, the same value the in-game health
            // cheat restores.
            ThePlayer.Health = 50;
            InitialCount = 0;
            UpdateSchedule = 0;
            TheCurrentlyEngagedSiteId = - 1;
            TheCurrentlyEngagedAircraftId = -1;   //No player engagements anyway at the start of the game when player is on the ground 
            TheCurrentlyEngagedPlayerId = -1;
            TheWeaponSystem.ReplenishRockets();
            TheThrottleControl.ResetThrottle();
            Cheated = false;
            foreach (EnemyAircraft enemy in EnemyAircraftList)
            {
                enemy.Health = 50;
                enemy.IsAlive = true;
            }
            foreach (EnemySite enemy in EnemySiteList)
            {
                enemy.Health = 50;
                enemy.IsAlive = true;
            }
        }
        /// <summary>
        /// Pushes the static TheEnvironment into the three world renderers. The options page calls
        /// it every frame, so a new setting takes effect at once.
        /// </summary>
        public void ReviseEnvironment()
        {
            TheTerrainGrid.SetEnvironment(TheEnvironment);
            TheRockTerrain.SetEnvironment(TheEnvironment);
            TheGroundPlane.SetEnvironment(TheEnvironment);
        }
        /// <summary>
        /// The back button is handled first, then each state's handler. The state checks are
        /// separate ifs, so a handler that changes the state can let a later handler run in the
        /// same frame. For example, pressing Play on the main page sets Calibrating, and
        /// ProcessCalibration runs straight after.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            //This game has a number of states we need to manage - they are in the enumerator list
            BackButtonPressCheck();
            if (TheGameState == GameState.MainPage)
            {
                CheckMainPageControls();
            }
            if (TheGameState == GameState.Playing)
            {
                CheckInGameControls();
                // InitialCount stops at 26, so the tests for 10 and 25 each happen once per game.
                if (InitialCount < 26)
                {
                    InitialCount++;
                }
                // A single collection on the tenth frame of play.
                if (InitialCount == 10)
                {
                    GC.Collect();
                }
                // Controls are read before the loop, so a fire tap in this frame resolves against
                // the engagement ids from an earlier frame.
                ProcessMainGameLoop();
            }
            if (TheGameState == GameState.OptionsPage)
            {
                CheckGameOptionsSelections();
            }
            if (TheGameState == GameState.HelpPage)
            {
                CheckHelpPageScroll();
            }
            if (TheGameState == GameState.Calibrating)
            {
                ProcessCalibration();
            }
            if (TheGameState == GameState.LobbyPage)
            {
                ProcessLobbyPage();
            }
            // Both result screens time out after ScreenCountdown frames, which the game loop sets
            // to 75.
            if ((TheGameState == GameState.MissionFailedScreen)
                || (TheGameState == GameState.MissionSuccessScreen))
            {
                ScreenCountdown--;
                if (ScreenCountdown <= 0)
                {
                    TheGameState = GameState.MainPage;
                }
            }
            if (TheGameState == GameState.ScoresPage)
            {
                CheckGameScoresTaps();
            }
            base.Update(gameTime);
        }
        /// <summary>
        /// One frame of play. Tilt controls attitude, the player and camera move, the position is
        /// broadcast, and enemies advance. Heavier work then runs on the slots of the ten-frame
        /// cycle: terrain on 0 and 5, HUD and radar on 2, 6 and 9, line of sight on 3 and 7, and
        /// targeting on 1, 4 and 8. Weapons, hits and win or loss checks run every frame.
        /// </summary>
        private void ProcessMainGameLoop()
        {
            //This game does whatever the player tells it to do every animation frame
            //Update the motion conditions of the player - attitude etc
            NewSensedAccelVector = GameAccelerometer.GetState();
            ThePlayerGyro.SmoothRawOrientation(NewSensedAccelVector.Acceleration);
            // Pitch is taken relative to InitialPitch and both angles are halved. For example, a
            // gyro pitch 0.4 above the initial pitch gives 0.2.
            ThePlayer.UpdatePitchandRoll(0.5 * (ThePlayerGyro.Pitch - ThePlayerGyro.InitialPitch), 0.5 * ThePlayerGyro.Roll);
            ThePlayer.UpdatePlayerPosition();
            //Update the postion of the camera based on what the player has done to the motion parameters
            TheCamera.Update(ThePlayer.Position, ThePlayer.ReturnCameraTarget(), ThePlayer.ReturnCameraUp());
            //Check other player stuff to send to other players in this game
            if (ThePlayer.ThePlayerStatus == PlayerStatus.InFlight)
            {
                String TransmitMessage;
                //Going to transmit all the main motion parameters - using ',' separated string
                TransmitMessage = "Pos," + DogFightGame.OwnName + "," + ThePlayer.Position.X +
                                    "," + ThePlayer.Position.Y + "," + ThePlayer.Position.Z +
                                     "," + ThePlayer.Pitch + "," + ThePlayer.Roll + "," + ThePlayer.Heading;
                TransmitMessage.Trim();
                SendMessage(TransmitMessage);
           }
            // After more than 250 frames of crash countdown the player respawns grounded at the
            // first airbase, with engagement and throttle cleared.
            if (ThePlayer.CrashCountdown > 250)
            {
                ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded;
                ThePlayer.ReInitialisePosition(AirBaseList[0].Position, AirBaseList[0].Orientation + Math.PI);
                TheHUDDisplay.SetGrounded();
                TheCurrentlyEngagedSiteId = -1;
                TheCurrentlyEngagedAircraftId = -1;
                TheCurrentlyEngagedPlayerId = -1;
                TheThrottleControl.ResetThrottle();
                ThePlayer.CrashCountdown = 0;
            }
            //Now update the air and ground vehicles in the game
            for (int Ctr = 0; Ctr < EnemyAircraftList.Count; Ctr++)
            {
                if (EnemyAircraftList[Ctr].IsAlive)
                {
                    EnemyAircraftList[Ctr].UpdateMotion();
                }
            }
            // Enemy players move every frame, whether or not they are alive.
            foreach (EnemyPlayer enemy in EnemyPlayerList)
            {
                enemy.UpdateMotion();
            }
            //Then decide what things are most important to updtae in this frame
            if (ThePlayer.ThePlayerStatus == PlayerStatus.InFlight)
            {
                //Check for landing
                for (int Ctr = 0; Ctr < AirBaseList.Count; Ctr++)
                {
                    AirBaseList[Ctr].ReviewLandingConditions();
                }
            }
            else if (ThePlayer.ThePlayerStatus == PlayerStatus.AirstripGrounded)
            {
                //Check for takeoff
                for (int Ctr = 0; Ctr < AirBaseList.Count; Ctr++)
                {
                    AirBaseList[Ctr].ReviewTakeOffConditions();
                }
            }
            //Terrain stuff is stable unless player turns big - check also not too many triangles
            if ((UpdateSchedule == 0) || (UpdateSchedule == 5) | (InitialCount < 25))
            {
                DeltaPlayerHeading = ThePlayer.Heading - PrevPlayerHeading;
                // The rebuild runs when the visible triangle count is under 750, when the player
                // has left the update sphere, when the heading has changed by more than 0.3 rad
                // since the last rebuild, or during the first frames. For example, a turn from 1.0
                // to 1.4 rad qualifies.
                if ((TerrainGrid.TotalNumberTriangles < 750) ||
                    (TerrainUpdateSphere.Contains(ThePlayer.Position) == ContainmentType.Disjoint) ||
                    (Math.Abs(DeltaPlayerHeading) > 0.3) || (InitialCount < 25))
                {
                    WorldViewProjectionMatrix = Matrix.Identity * TheCamera.TheCameraView * TheCamera.TheViewProjection;
                    // TrackerReview also tests against this frustum, so its markers use the view
                    // from the last rebuild.
                    TheCameraFrustum = new BoundingFrustum(WorldViewProjectionMatrix); //This stuff rebuilt each game loop
                    TheTerrainGrid.UpdateFull(ref WorldViewProjectionMatrix, ref TheCameraFrustum);
                    // The sphere is recentred only when the player is outside it, so small drifts
                    // do not move it.
                    if (TerrainUpdateSphere.Contains(ThePlayer.Position) == ContainmentType.Disjoint)
                    {
                        TerrainUpdateSphere.Center = ThePlayer.Position;
                    }
                    // Storing the heading here makes later turns measure from this rebuild.
                    PrevPlayerHeading = ThePlayer.Heading;
                    TheRockTerrain.UpdateRockTerrain();
                }
            }
            //HUD Display and Radar Display
            if ((UpdateSchedule == 2) || (UpdateSchedule == 6) || (UpdateSchedule == 9))
            {
                TheHUDDisplay.Update(ThePlayer.Pitch, ThePlayer.Roll, ThePlayer.Heading);
                if ((TheCurrentlyEngagedSiteId == -1) && (TheCurrentlyEngagedAircraftId == -1) && (TheCurrentlyEngagedPlayerId == -1))
                {
                    if (ThePlayer.ThePlayerStatus == PlayerStatus.InFlight)  TheHUDDisplay.SetFlying();
                    else TheHUDDisplay.SetGrounded();
                }
                //Radar needs the viewing angle - which is yaw or heading
                TheRadarDisplay.Update_Radar(ThePlayer.Heading);
            }
            //LOS Processing
            if ((UpdateSchedule == 3) || (UpdateSchedule == 7))
            {
                for (int Ctr = 0; Ctr < EnemyAircraftList.Count; Ctr++)
                {
                    EnemyAircraftList[Ctr].ReviewLOS();
                }
                for (int Ctr = 0; Ctr < EnemySiteList.Count; Ctr++)
                {
                    EnemySiteList[Ctr].CheckVisibility();
                }
                for (int Ctr = 0; Ctr < AirBaseList.Count; Ctr++)
                {
                    AirBaseList[Ctr].CheckVisibility();
                }
                foreach (EnemyPlayer enemy in EnemyPlayerList)
                {
                    enemy.ReviewLOS();
                }
            }
            //Player Player and Enemy Aircraft Engagement
            if ((UpdateSchedule == 1) || (UpdateSchedule == 4) || (UpdateSchedule == 8))
            {
                if (ThePlayer.ThePlayerStatus == PlayerStatus.InFlight)
                {
                    TheCurrentlyEngagedAircraftId = -1;    //No aircraft will have been engaged so the actual ids are set to -1
                    TheCurrentlyEngagedSiteId = -1;
                    TheCurrentlyEngagedPlayerId = -1;
                    for (int Ctr = 0; Ctr < EnemyAircraftList.Count; Ctr++)
                    {
                        if (EnemyAircraftList[Ctr].LOSInView && EnemyAircraftList[Ctr].IsAlive)
                        {
                            if (ThePlayer.CheckEnemyInSights(EnemyAircraftList[Ctr].EngagementSphere))
                            {
                                TheCurrentlyEngagedAircraftId = Ctr;
                            }
                            //Test to see if this is an imminent crash
                            if ((EnemyAircraftList[Ctr].EngagementSphere.Contains(ThePlayer.Position) != ContainmentType.Disjoint) && (EnemyAircraftList[Ctr].TheAircraftType == AircraftType.Bomber))
                            {
                                ThePlayer.SetCrashed();
                            }
                        }
                    }
                    for (int Ctr = 0; Ctr < EnemySiteList.Count; Ctr++)
                    {
                        if (EnemySiteList[Ctr].LOSInView && EnemySiteList[Ctr].IsAlive)
                        {
                            if (ThePlayer.CheckEnemyInSights(EnemySiteList[Ctr].EngagementSphere))
                            {
                                TheCurrentlyEngagedSiteId = Ctr;
                            }
                            if (EnemySiteList[Ctr].EngagementSphere.Contains(ThePlayer.Position) != ContainmentType.Disjoint)
                            {
                                ThePlayer.SetCrashed();
                            }

                        }
                        
                    }
                    for (int Ctr = 0; Ctr < EnemyPlayerList.Count; Ctr++)
                    {
                        if (EnemyPlayerList[Ctr].LOSInView && EnemyPlayerList[Ctr].IsAlive)
                        {
                            if (ThePlayer.CheckEnemyInSights(EnemyPlayerList[Ctr].EngagementSphere))
                            {
                                TheCurrentlyEngagedPlayerId = Ctr;
                            }
                            if (EnemyPlayerList[Ctr].EngagementSphere.Contains(ThePlayer.Position) != ContainmentType.Disjoint)
                            {
                                ThePlayer.SetCrashed();
                            }
                        }
                    }
                    //Update the HUD Display Engagement Status or otherwise
                    if ((TheCurrentlyEngagedSiteId == -1) && (TheCurrentlyEngagedAircraftId == -1) && (TheCurrentlyEngagedPlayerId == -1))
                    {
                        TheHUDDisplay.SetFlying();
                    }
                    else
                    {
                        TheHUDDisplay.SetEngage();
                        if (TheCurrentlyEngagedAircraftId != -1) TheHUDDisplay.UpdateEnemyHealthBar(EnemyAircraftList[TheCurrentlyEngagedAircraftId].Health);
                        if (TheCurrentlyEngagedPlayerId != -1) TheHUDDisplay.UpdateEnemyHealthBar(EnemyPlayerList[TheCurrentlyEngagedPlayerId].Health);
                        if (TheCurrentlyEngagedSiteId != -1) TheHUDDisplay.UpdateEnemyHealthBar(EnemySiteList[TheCurrentlyEngagedSiteId].Health);
                    }
                    TheWeaponSystem.ReviewTargetCount();
                }
            }
            //Now do tracker process if required
            if (HUDTrackerOn)
            {
                TrackerReview();
            }
            //Now review Weapons
            TheWeaponSystem.UpdateWeaponsSystem();
            if ((TheWeaponSystem.RocketFireCount == 0) && (TheWeaponSystem.TheCurrentWeapon == WeaponType.Rocket))
            {
                EnemyTakeHit(WeaponType.Rocket);
                TheWeaponSystem.UpdateWeaponsSystem();
            }
            //Did we just take a nasty hit
            lock (ThePlayer)
            {
                if (ThePlayer.JustTakenHit != WeaponType.None)
                {
                    DisplayPlayerExplosion(false, ThePlayer.JustTakenHit);
                    ThePlayer.JustTakenHit = WeaponType.None;
                }
            }
            //See if something in my airplane has crashed
            if (ThePlayer.Health <= 0)
            {
                DisplayPlayerExplosion(true, ThePlayer.JustTakenHit);
                TheScoreManager.ReviewFinalScore(false);
                if (TheMultiPlayerMode == MutliplayerState.PlayingMultiPlayer)
                {
                    String ChildMessage = "Event," + DogFightGame.OwnName + ",Killed,";     //Signify we are dead
                    ChildMessage.Trim();
                    SendMessage(ChildMessage);
                }
                ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded; //So that we can display the I am dead screen
                TheMultiPlayerMode = MutliplayerState.Single;           //Reset from multiplayer!!
                TheGameState = GameState.MissionFailedScreen;
                if (SoundsEnabled)
                {
                    MissionFailedSound.Play();
                }
                ScreenCountdown = 75;     //Display IMDead screen for 75 frames
            }
            //Have I won ? 
            else if ((NbrTargetsLeft <= 0) && (ThePlayer.ThePlayerStatus == PlayerStatus.AirstripGrounded))
            {
                TheScoreManager.ReviewFinalScore(true);
                TheGameState = GameState.MissionSuccessScreen;
                TheMultiPlayerMode = MutliplayerState.Single;           //Reset from multiplayer!!
                if (SoundsEnabled)
                {
                    MissionSuccessSound.Play();
                }
                ScreenCountdown = 75;     //Display ImWon screen for 75 frames
            }
            // The schedule wraps from 9 to 0, so each slot recurs every ten frames.
            UpdateSchedule++;
            if (UpdateSchedule == 10) UpdateSchedule = 0;
        }
        /// <summary>
        /// Reads the gamepad Back button, which is how the platform reports the device's back key.
        /// The exit test runs first, so a state moved back to MainPage later in this same call does
        /// not also exit.
        /// </summary>
        private void BackButtonPressCheck()
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                if ((TheGameState == GameState.LoadingGame) || (TheGameState == GameState.MainPage))
                {
                    Exit();
                }
                if ((TheGameState == GameState.HelpPage) || (TheGameState == GameState.Calibrating)
                    || (TheGameState == GameState.OptionsPage) || (TheGameState == GameState.ScoresPage)
                    || (TheGameState == GameState.AppsPage) || (TheGameState == GameState.MissionFailedScreen)
                    || (TheGameState == GameState.MissionSuccessScreen))
                {
                    // Leaving calibration also drops any pending multiplayer start.
                    if (TheGameState == GameState.Calibrating) TheMultiPlayerMode = MutliplayerState.Single;   //Reset from multiplayer!!
                    TheGameState = GameState.MainPage;
                }
                if (TheGameState == GameState.LobbyPage)
                {
                    TheMultiPlayerMode = MutliplayerState.Single;
                    TheGameState = GameState.MainPage;
                }
                // Quitting mid-game records a failed score and returns to the menu.
                if (TheGameState == GameState.Playing)
                {
                    TheScoreManager.ReviewFinalScore(false);
                    TheMultiPlayerMode = MutliplayerState.Single;           //Reset from multiplayer!!
                    TheGameState = GameState.MainPage;
                }
            }
         }
        /// <summary>
        /// Drains every queued gesture and acts only on taps inside a button rectangle. Play
        /// rebuilds the mission with the current settings before calibration starts. Lobby enters
        /// waiting mode, and ProcessLobbyPage then begins broadcasting.
        /// </summary>
        public void CheckMainPageControls()
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.Tap && TheGameState == GameState.MainPage)
                {
                    XTouch = (int)gesture.Position.X;
                    YTouch = (int)gesture.Position.Y;
                    if (PlayButtonRect.Contains(XTouch, YTouch))
                    {
                        ReLoadMissionObjects();  
                        TheGameState = GameState.Calibrating;
                    }
                    if (LobbyButtonRect.Contains(XTouch, YTouch))
                    {
                        TheGameState = GameState.LobbyPage;
                        TheMultiPlayerMode = MutliplayerState.LobbyWaiting;
                        TheLobbyPage.EnterLobbyPage();
                    }
                    if (OptionsButtonRect.Contains(XTouch, YTouch))
                    {
                        TheGameState = GameState.OptionsPage;
                    }
                    if (ScoresButtonRect.Contains(XTouch, YTouch))
                    {
                        TheGameState = GameState.ScoresPage;
                    }
                    if (HelpButtonRect.Contains(XTouch, YTouch))
                    {
                        TheGameState = GameState.HelpPage;
                    }
                } 
            }  
        }
        /// <summary>
        /// Drags scroll the options and taps select items. ReviseEnvironment runs every frame on
        /// this page, even when no gesture arrived.
        /// </summary>
        public void CheckGameOptionsSelections()
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.FreeDrag)
                {
                    TheGameOptionsPage.ScrollPage(gesture.Delta.Y);
                 }
                if (gesture.GestureType == GestureType.Tap)
                {
                    XTouch = (int)gesture.Position.X;
                    YTouch = (int)gesture.Position.Y;
                    TheGameOptionsPage.CheckUserTapSelections(XTouch, YTouch);
                }
            }
            ReviseEnvironment();
        }
        /// <summary>
        /// Lobby taps are passed to the lobby page. ProcessLobbyPage calls this only while in
        /// LobbyWaiting mode.
        /// </summary>
        public void CheckLobbyPageOptions()
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.Tap)
                {
                    XTouch = (int)gesture.Position.X;
                    YTouch = (int)gesture.Position.Y;
                    TheLobbyPage.CheckUserTapSelections(XTouch, YTouch);
                } 
            }
        }
        public void CheckGameScoresTaps()
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.Tap)
                {
                    XTouch = (int)gesture.Position.X;
                    YTouch = (int)gesture.Position.Y;
                    TheScoreManager.TapSelection(XTouch, YTouch);
                }
            }
        }
        /// <summary>
        /// Only drags matter here. Other gestures are read and dropped.
        /// </summary>
        public void CheckHelpPageScroll()
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.FreeDrag)
                {
                    TheHelpPage.ScrollPage(gesture.Delta.Y);
                }    
            }
        }
        /// <summary>
        /// Every tap is offered to the throttle, and a tap on the fire button fires only when some
        /// target is engaged. A drag moves the throttle only when the last touch lies beyond x 975
        /// and below y 200. Double taps in two screen bands act as cheats.
        /// </summary>
        public void CheckInGameControls()
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.Tap)
                {
                    int TapX = (int)gesture.Position.X;
                    int TapY = (int)gesture.Position.Y;
                    // The throttle's return value becomes the player's reference speed for any
                    // tap, including one on the fire button.
                    ThePlayer.SetReferenceSpeed(TheThrottleControl.UpdateThrottle(TapX, TapY));
                    if (CommandButtonRect.Contains(TapX, TapY))
                    {
                        if ((TheCurrentlyEngagedAircraftId != -1) || (TheCurrentlyEngagedSiteId != -1) || (TheCurrentlyEngagedPlayerId != -1))
                        {
                            TheWeaponSystem.FireButton();
                            // Machine-gun hits apply at once. Rocket hits wait for the game loop
                            // to see RocketFireCount reach 0.
                            if (TheWeaponSystem.TheCurrentWeapon == WeaponType.MachineGun)
                            {
                                EnemyTakeHit(WeaponType.MachineGun);
                            }
                            //Dont hit rockets down here as things go wrong in game trigger on timer for this and dont release key - happens sometimes
                        }
                    }
                }
                if (gesture.GestureType == GestureType.FreeDrag)
                {
                    XTouch = (int)gesture.Position.X;
                    YTouch = (int)gesture.Position.Y;
                    DeltaX = (int)gesture.Delta.X;
                    DeltaY = (int)gesture.Delta.Y;
                    TC = TouchPanel.GetState();
                    LastTouchPos = Vector2.Zero;
                    if (TC.Count > 0)
                    {
                        LastTouchPos = TC[TC.Count - 1].Position;
                    }
                    if ((LastTouchPos.X > 975) && (LastTouchPos.Y > 200))
                    {
                        ThePlayer.SetReferenceSpeed(TheThrottleControl.UpdateThrottle(XTouch, YTouch));
                    }
                }
                if (gesture.GestureType == GestureType.DoubleTap)
                {
                    int SelectX = (int)gesture.Position.X;
                    int SelectY = (int)gesture.Position.Y;
                    // A double tap in the top band between x 200 and 800 restores health to 50.
                    // One in the bottom band between x 200 and 500 refills rockets. Both set
                    // Cheated.
                    if ((SelectX < 800) && (SelectX > 200) && (SelectY < 125))
                    {
                        ThePlayer.Health = 50;
                        Cheated = true;
                    }
                    if ((SelectX < 500) && (SelectX > 200) && (SelectY > 600))
                    {
                        TheWeaponSystem.ReplenishRockets();
                        Cheated = true;
                    }
                }       
            }
        }
        /// <summary>
        /// Each frame keeps 97.5% of the old value and blends in a scaled, negated reading. A
        /// steady reading A settles where 0.025·P = -0.0025·A, which is P = -0.1·A. The blob's X
        /// moves with P.Y, and its Y follows (1 - P.Z²) times the height, so Y sits at centre when
        /// P.Z² is 0.5.
        /// </summary>
        private void ProcessCalibration()
        {
            AccelerometerState NewAccelState;
            NewAccelState = GameAccelerometer.GetState();
            PhoneAcceleration = (0.975f * PhoneAcceleration) - (0.025f * NewAccelState.Acceleration * 0.1f);
            // For example, a width of 1280 and P.Y of 0.05 give 640 - 32 = 608. That is more than
            // 20 pixels from 640, so the sensor is not calibrated.
            XCalBlob = (DisplayWidth / 2) - (int)(PhoneAcceleration.Y * DisplayWidth / 2f);
            YCalBlob = (int)(((-PhoneAcceleration.Z * PhoneAcceleration.Z) + 1.0f) * DisplayHeight);  
            // The window excludes its edges, so the blob must be within 19 pixels of the centre on
            // both axes.
            if ((XCalBlob > ((DisplayWidth / 2) - 20)) && (XCalBlob < ((DisplayWidth / 2) + 20)) &&
                    (YCalBlob > ((DisplayHeight / 2) - 20)) && (YCalBlob < ((DisplayHeight / 2) + 20)))
            {
                SensorCalibrated = true;
            }
            else
            {
                SensorCalibrated = false;
            }
            // While uncalibrated, gestures stay queued. They are read on the first calibrated
            // frame, when a tap on Continue starts play.
            if (SensorCalibrated)
            {
                 //Now need to process posssible calibrated selection - button appears on phone
               while (TouchPanel.IsGestureAvailable)
               {
                    GestureSample gesture = TouchPanel.ReadGesture();
                    if (gesture.GestureType == GestureType.Tap)
                    {
                      XTouch = (int)gesture.Position.X;
                      YTouch = (int)gesture.Position.Y;
                      if (CalibratedButtonRect.Contains(XTouch, YTouch))
                      {
                            TheGameState = GameState.Playing;
                      }
                    }
               }
            }
        }
        /// <summary>
        /// In waiting mode this broadcasts a Lobby message every frame: "Lobby,name,map," followed
        /// by four slots holding accepted player names, with "Plr00" marking an empty slot. In
        /// starting mode it rebuilds the mission for multiplayer, revives accepted and ready
        /// players, and moves on to calibration.
        /// </summary>
        private void ProcessLobbyPage()
        {  
            if (TheMultiPlayerMode == MutliplayerState.LobbyWaiting)
            {
                CheckLobbyPageOptions();
                //Build my update and transmit this to everyone 
                String Map = "Mapooo";
                if (TheMapSelection == MapSelector.MapA) Map = "MapA";
                if (TheMapSelection == MapSelector.MapB) Map = "MapB";
                if (TheMapSelection == MapSelector.MapC) Map = "MapC";
                if (TheMapSelection == MapSelector.MapD) Map = "MapD";
                String A = "Plr00";
                String B = "Plr00";
                String C = "Plr00";
                String D = "Plr00";
                if ((EnemyPlayerList.Count > 0) && (EnemyPlayerList[0].OwnPlayerAccepted)) A = EnemyPlayerList[0].Name;
                if ((EnemyPlayerList.Count > 1) && (EnemyPlayerList[1].OwnPlayerAccepted)) B = EnemyPlayerList[1].Name;
                if ((EnemyPlayerList.Count > 2) && (EnemyPlayerList[2].OwnPlayerAccepted)) C = EnemyPlayerList[2].Name;
                if ((EnemyPlayerList.Count > 3) && (EnemyPlayerList[3].OwnPlayerAccepted)) D = EnemyPlayerList[3].Name;
                String LobbyMessage = "Lobby," + DogFightGame.OwnName + "," + Map + "," +
                                      A + "," + B + "," + C + "," + D;
                LobbyMessage.Trim();
                SendMessage(LobbyMessage);
            }
            if (TheMultiPlayerMode == MutliplayerState.StartingMultiPlayer)
            {
                  // ReLoadMissionObjects runs while the mode is still StartingMultiPlayer, so its
                  // target counts are based on EnemyPlayerList.Count.
                  ReLoadMissionObjects();
                  foreach(EnemyPlayer enemy in EnemyPlayerList)
                  {
                     if (enemy.EnemyReady && enemy.OwnPlayerAccepted) enemy.SetAlive();
                  }
                  TheGameState = GameState.Calibrating;
                  // The playing mode is set after the reload, and it enables the Killed broadcast
                  // when the player dies.
                  TheMultiPlayerMode = MutliplayerState.PlayingMultiPlayer;
            }
        }
         /// <summary>
         /// Applies one hit to each engaged target kind. For scripted enemies the explosion size
         /// shows the result: tiny for a gun hit, small for a rocket hit, and large with a sound
         /// for a kill. An engaged enemy player is not damaged locally. A Fire message is sent, and
         /// that player's Event reply updates its health here.
         /// </summary>
         private void EnemyTakeHit(WeaponType PlayerWeapon)
        {
            //Process taking a hit against an enemy aircraft
            if ((TheCurrentlyEngagedAircraftId > -1) )
            {
                EnemyAircraftList[TheCurrentlyEngagedAircraftId].TakeHit();
                if (EnemyAircraftList[TheCurrentlyEngagedAircraftId].Health > 0)
                {
                    if (PlayerWeapon == WeaponType.Rocket)
                    {
                        TheExplosion.CreateSmallExplosion(ScreenCentre);
                        TheSmoke.CreateSmallExplosion(ScreenCentre);
                    }
                    else
                    {
                        TheExplosion.CreateTinyExplosion(ScreenCentre);
                        TheSmoke.CreateTinyExplosion(ScreenCentre);
                    }
                }
                else
                {
                    TheExplosion.CreateLargeExplosion(ScreenCentre);
                    TheSmoke.CreateLargeExplosion(ScreenCentre);
                    if (SoundsEnabled)
                    {
                        ExplosionSound.Play();
                    }
                }
            }
            if ((TheCurrentlyEngagedSiteId > -1) )
            {
                EnemySiteList[TheCurrentlyEngagedSiteId].TakeHit();
                if (EnemySiteList[TheCurrentlyEngagedSiteId].Health > 0)
                {
                    if (PlayerWeapon == WeaponType.Rocket)
                    {
                        TheExplosion.CreateSmallExplosion(ScreenCentre);
                        TheSmoke.CreateSmallExplosion(ScreenCentre);
                    }
                    else
                    {
                        TheExplosion.CreateTinyExplosion(ScreenCentre);
                        TheSmoke.CreateTinyExplosion(ScreenCentre);
                    }
                }
                else
                {
                    TheExplosion.CreateLargeExplosion(ScreenCentre);
                    TheSmoke.CreateLargeExplosion(ScreenCentre);
                    if (SoundsEnabled)
                    {
                        ExplosionSound.Play();
                    }
                }
            }
            // The weapon field reads "Gun", "Rocket" or "None", which the target matches in its
            // Fire handling.
            if (TheCurrentlyEngagedPlayerId > -1)   //This seems to be a multiplayer game
            {
                String WeaponName = "None";
                if (PlayerWeapon == WeaponType.MachineGun) WeaponName = "Gun";
                if (PlayerWeapon == WeaponType.Rocket) WeaponName = "Rocket";
                String TransmitMessage = "Fire," + DogFightGame.OwnName + "," + EnemyPlayerList[TheCurrentlyEngagedPlayerId].Name +
                                                   "," + WeaponName + ",";
                TransmitMessage.Trim();
                SendMessage(TransmitMessage);
            }
        }
        /// <summary>
        /// A death shows a very large explosion at the screen centre and returns. Other hits appear
        /// at a random point in fixed pixel bands, x from 100 to 1100 and y from 500 to 690.
        /// Rockets draw a large explosion and guns a small one. Any other weapon type draws
        /// nothing.
        /// </summary>
        public void DisplayPlayerExplosion(bool Death, WeaponType HitBy)
        {
            if (Death)
            {
                TheExplosion.CreateVeryLargeExplosion(ScreenCentre);
                TheSmoke.CreateVeryLargeExplosion(ScreenCentre);
                return;
            }
            float XHit = RandomBetween(100f, 1100f);     //Provides a random hit position on screen based on the weapon that hit me
            float YHit = RandomBetween(500f, 690f);
            if (HitBy == WeaponType.Rocket)
            {
                TheExplosion.CreateLargeExplosion(new Vector2(XHit, YHit));
                TheSmoke.CreateLargeExplosion(new Vector2(XHit, YHit));
            }
            if (HitBy == WeaponType.MachineGun)
            {
                TheExplosion.CreateSmallExplosion(new Vector2(XHit, YHit));
                TheSmoke.CreateSmallExplosion(new Vector2(XHit, YHit));
            }
        }
        /// <summary>
        /// Rebuilds the marker list from scratch each call, using the frustum stored at the last
        /// terrain rebuild. Each marker sits 20 pixels up and left of the projected centre.
        /// Airbases use their approach sphere and are shown whenever visible.
        /// </summary>
        private void TrackerReview()
        {
            //We only track:
            //the enemy aircraft that are in the camera frustum - and are engaged
            //the enemy sites that are in the frustum and engaged
            //the enemy airbases that are in the frustum and in view - engaged doesnt make sense like the other two above
            TrackerBlobList.Clear();
            for (int Ctr = 0; Ctr < EnemyAircraftList.Count; Ctr++)
            {
                if ((TheCameraFrustum.Contains(EnemyAircraftList[Ctr].EngagementSphere.Center) == ContainmentType.Contains) 
                    && EnemyAircraftList[Ctr].LOSInView && EnemyAircraftList[Ctr].IsAlive)
                {
                    TrackerPos3D = GraphicsDevice.Viewport.Project(EnemyAircraftList[Ctr].EngagementSphere.Center, TheCamera.TheViewProjection,
                                                               TheCamera.TheCameraView, Matrix.Identity);
                    TrackerPos2D.X = TrackerPos3D.X - 20;
                    TrackerPos2D.Y = TrackerPos3D.Y - 20; 
                    if (EnemyAircraftList[Ctr].TheAircraftType == AircraftType.Bomber)
                    TrackerBlobList.Add(new TrackerBlob(TrackerPos2D, BomberTBlob));
                    else
                    TrackerBlobList.Add(new TrackerBlob(TrackerPos2D, FighterTBlob));
                }
            }
            for (int Ctr = 0; Ctr < EnemySiteList.Count; Ctr++)
            {
                if ((TheCameraFrustum.Contains(EnemySiteList[Ctr].EngagementSphere.Center) == ContainmentType.Contains)
                     && EnemySiteList[Ctr].LOSInView && EnemySiteList[Ctr].IsAlive)
                {
                    TrackerPos3D = GraphicsDevice.Viewport.Project(EnemySiteList[Ctr].EngagementSphere.Center,
                                                                TheCamera.TheViewProjection, TheCamera.TheCameraView, Matrix.Identity);
                    TrackerPos2D.X = TrackerPos3D.X - 20;
                    TrackerPos2D.Y = TrackerPos3D.Y - 20; 
                    TrackerBlobList.Add(new TrackerBlob(TrackerPos2D, SiteTBlob));
                }
            }
            for (int Ctr = 0; Ctr < EnemyPlayerList.Count; Ctr++)
            {
                if ((TheCameraFrustum.Contains(EnemyPlayerList[Ctr].EngagementSphere.Center) == ContainmentType.Contains)
                     && EnemyPlayerList[Ctr].LOSInView && EnemyPlayerList[Ctr].IsAlive)
                {
                    TrackerPos3D = GraphicsDevice.Viewport.Project(EnemyPlayerList[Ctr].EngagementSphere.Center,
                                                                TheCamera.TheViewProjection, TheCamera.TheCameraView, Matrix.Identity);
                    TrackerPos2D.X = TrackerPos3D.X - 20;
                    TrackerPos2D.Y = TrackerPos3D.Y - 20; 
                    TrackerBlobList.Add(new TrackerBlob(TrackerPos2D, EPlayerTBlob));
                }
            }
            for (int Ctr = 0; Ctr < AirBaseList.Count; Ctr++)
            {
                if ((TheCameraFrustum.Contains(AirBaseList[Ctr].ApproachSphere.Center) == ContainmentType.Contains)
                     && (AirBaseList[Ctr].LOSInView))
                {
                    TrackerPos3D = GraphicsDevice.Viewport.Project(AirBaseList[Ctr].ApproachSphere.Center,
                                                                TheCamera.TheViewProjection, TheCamera.TheCameraView, Matrix.Identity);
                    TrackerPos2D.X = TrackerPos3D.X - 20;
                    TrackerPos2D.Y = TrackerPos3D.Y - 20; 
                    TrackerBlobList.Add(new TrackerBlob(TrackerPos2D, AirBaseTBlob));
                }
            }
        }
        /// <summary>
        /// Clear colours are applied in order and the last match wins. A crashed player forces red
        /// even during play, which takes precedence over the sky colour. The 3D scene and overlay
        /// draw only after the start-up frames and when not crashed. Every other case, including
        /// the crash screen, goes through one SpriteBatch pass.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            //Will have a set of states this game goes through - need to paint these screens in a top down fashion
            GraphicsDevice.Clear(Color.LightGray);  
            if (TheGameState == GameState.Playing)
            {
                if (TheEnvironment == EnvironmentalConditions.Daylight) GraphicsDevice.Clear(Color.CornflowerBlue);
                if (TheEnvironment == EnvironmentalConditions.Foggy) GraphicsDevice.Clear(new Color(new Vector3(0.9f, 0.9f, 0.9f)));
                if ((TheEnvironment == EnvironmentalConditions.Twilight) || (TheEnvironment == EnvironmentalConditions.Night)) GraphicsDevice.Clear(Color.Black);
            }
            if ((TheGameState == GameState.MissionFailedScreen) || (ThePlayer.ThePlayerStatus == PlayerStatus.Crashed))
            {
                GraphicsDevice.Clear(Color.Red);
            }
            if (TheGameState == GameState.MissionSuccessScreen)
            {
                GraphicsDevice.Clear(Color.Green);
            }
            if (TheGameState == GameState.Calibrating)
            {
                GraphicsDevice.Clear(Color.Black);
            }
            RasterizerState RasterizerState1 = new RasterizerState();
            RasterizerState1.CullMode = CullMode.None;     
            //Draws all these based on game state
            if ((TheGameState == GameState.Playing) && (InitialCount > 25) && (ThePlayer.ThePlayerStatus != PlayerStatus.Crashed))
            {
                // In wireframe mode the ground plane is skipped.
                if (!ShowWire)
                {
                    TheGroundPlane.Draw(TheGraphicsDevice, TheCamera.TheCameraView, TheCamera.TheViewProjection);
                }
                TheTerrainGrid.DrawTerrain(TheCamera.TheCameraView, TheCamera.TheViewProjection, ShowWire);
                TheRockTerrain.DrawRockTerrain(TheCamera.TheCameraView, TheCamera.TheViewProjection, ShowWire);
                for (int Ctr = 0; Ctr < EnemyAircraftList.Count; Ctr++)
                {
                    if (EnemyAircraftList[Ctr].IsAlive)
                    {
                        EnemyAircraftList[Ctr].DrawVehicle(TheCamera.TheCameraView, TheCamera.TheCameraPosition, TheCamera.TheViewProjection);
                    }
                }
                for (int Ctr = 0; Ctr < EnemySiteList.Count; Ctr++)
                {
                    if (EnemySiteList[Ctr].IsAlive)
                    {
                        EnemySiteList[Ctr].DrawSite(TheCamera.TheCameraView, TheCamera.TheCameraPosition, TheCamera.TheViewProjection);
                    }
                }
                for (int Ctr = 0; Ctr < AirBaseList.Count; Ctr++)
                {
                    AirBaseList[Ctr].DrawAirBase(TheCamera.TheCameraView, TheCamera.TheCameraPosition, TheCamera.TheViewProjection);
                } 
                foreach (EnemyPlayer enemy in EnemyPlayerList)
                {
                    enemy.DrawVehicle(TheCamera.TheCameraView, TheCamera.TheCameraPosition, TheCamera.TheViewProjection);
                }
                // Clears the index buffer set by the 3D draws before sprite drawing starts.
                TheGraphicsDevice.Indices = null;
                Reset3DGraphics();
                DrawGame2DGraphicsAndControls(gameTime);
            }
            else   //Just draw the main menu options on the screen
            {
                spriteBatch.Begin();        //Start the draw loop for a none game state    
                if (TheGameState == GameState.LoadingGame)
                {
                    spriteBatch.Draw(LoadScreen, new Rectangle(0, 0, DisplayWidth, DisplayHeight), Color.White);
                }
                if (TheGameState == GameState.MainPage)
                {
                    DrawMainPageScreen();
                 }
                if (TheGameState == GameState.Calibrating)
                {
                    DrawCalibratingScreen();
                }
                if (TheGameState == GameState.LobbyPage)
                {
                    TheLobbyPage.Display(spriteBatch);
                }
                // Reached during play only while the player is crashed, because the 3D branch
                // excludes that case.
                if ((ThePlayer.ThePlayerStatus == PlayerStatus.Crashed) && (TheGameState == GameState.Playing))
                {
                    spriteBatch.Draw(CrashScreen, new Rectangle(0, 0, DisplayWidth, DisplayHeight), Color.White);
                }
                if (TheGameState == GameState.MissionFailedScreen)
                {
                    spriteBatch.Draw(MissionFailedScreen, new Rectangle(0, 0, DisplayWidth, DisplayHeight), Color.White);
                }
                if (TheGameState == GameState.MissionSuccessScreen)
                {
                    spriteBatch.Draw(MissionSuccessScreen, new Rectangle(0, 0, DisplayWidth, DisplayHeight), Color.White);
                }
                if (TheGameState == GameState.OptionsPage)
                {
                    TheGameOptionsPage.Display(spriteBatch); 
                }
                if (TheGameState == GameState.ScoresPage)
                {
                    TheScoreManager.Display_ScoresList(spriteBatch);
                }
                if (TheGameState == GameState.HelpPage)
                {
                    TheHelpPage.Display(spriteBatch);
                }
                if (TheGameState == GameState.AppsPage)
                {
                    spriteBatch.Draw(AppsScreen, new Rectangle(0, 0, DisplayWidth, DisplayHeight), Color.White);
                }
                spriteBatch.End();      //Stop this draw loop for a none game state 
                Reset3DGraphics();
            }
            base.Draw(gameTime);
        }
        /// <summary>
        /// The background is drawn first so the buttons appear over it. The buttons use the same
        /// rectangles that CheckMainPageControls tests.
        /// </summary>
        private void DrawMainPageScreen()
        {
            spriteBatch.Draw(MainPageScreen, new Rectangle(0, 0, DisplayWidth, DisplayHeight), Color.White);
            spriteBatch.Draw(PlayButtonTXT, PlayButtonRect, Color.White);
            spriteBatch.Draw(OptionsButtonTXT, OptionsButtonRect, Color.White);
            spriteBatch.Draw(ScoresButtonTXT, ScoresButtonRect, Color.White);
            spriteBatch.Draw(LobbyButtonTXT, LobbyButtonRect, Color.White);
            spriteBatch.Draw(HelpButtonTXT, HelpButtonRect, Color.White);
        }
        /// <summary>
        /// Draws the overlay in layers, with later draws on top. The fire button appears under the
        /// same engagement test that CheckInGameControls uses to allow firing.
        /// </summary>
        private void DrawGame2DGraphicsAndControls(GameTime gameTime)
        {
            spriteBatch.Begin();        //Start the draw loop for the in game 2D overlay  
            if (DebugMode)
            {
                spriteBatch.DrawString(DebugStringFont, DebugString, new Vector2(175f, 105f), Color.Red);
            }
            TheThrottleControl.Display(spriteBatch); 
            TheHUDDisplay.Display(spriteBatch);
            TheRadarDisplay.Display_Radar(spriteBatch);
            if (HUDTrackerOn)
            {
                foreach (TrackerBlob blob in TrackerBlobList)
                {
                    spriteBatch.Draw(blob.BlobTexture, blob.BlobPosition, Color.White); 
                }
            }
            ThePlayer.DisplayPlayerStuff(spriteBatch);
            TheWeaponSystem.DrawRocketsAndCount(spriteBatch);
            if ((TheCurrentlyEngagedAircraftId != -1) || (TheCurrentlyEngagedSiteId != -1) || (TheCurrentlyEngagedPlayerId != -1))
            {
                spriteBatch.Draw(FireButtonTXT, CommandButtonRect, Color.White);
            } 
            spriteBatch.End();      //Stop this draw loop for the in game 2D overlay 
            Reset3DGraphics();
        } 
        /// <summary>
        /// The Continue button appears only while SensorCalibrated is true, matching the condition
        /// under which ProcessCalibration reads taps.
        /// </summary>
        private void DrawCalibratingScreen()
        {
             spriteBatch.Draw(CalibratingScreen, new Rectangle(0, 0, DisplayWidth, DisplayHeight), Color.White);
             spriteBatch.Draw(CalBlobTXT, new Vector2(XCalBlob, YCalBlob), Color.White);
             if (SensorCalibrated)
             {
                 spriteBatch.Draw(CalibratedButtonTXT, CalibratedButtonRect, Color.White);
             }
        }
        /// <summary>
        /// SpriteBatch leaves its own blend, depth and sampler states on the device. This restores
        /// opaque blending, default depth testing and wrapped linear sampling before the next 3D
        /// draw.
        /// </summary>
        private void Reset3DGraphics()
        {
            // XNA stuff - apparently we need to do this after drawing 2D graphics
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
        }
 
    }
}
