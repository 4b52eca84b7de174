using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AirCombat3D // Version January 11, 2012
{
    /// <summary>
    /// One computer-controlled vehicle. It follows six random route points, and only a
    /// ModernFighter pursues and fires on the player.
    /// </summary>
    public class EnemyAircraft
    {
        // This class implements the AI behaviour of the enemies

        public AircraftType TheAircraftType;                       // Just Bomber or Fighter

        private Model AircraftModel;                               // The notion of aircraft in our game is something of an exageration....
        private Model AircraftLights;

        // Matrix to store bone aircraft model
        private Matrix[] AircraftModelTransforms;

        // Visualization data positions
        private Vector3 LocalAircraftTranslation;

        // General motion data
        public Vector3 Position;
        public double Pitch;
        public double Roll;
        public double Heading;
        public double BaseSpeed;
        public double Speed;

        public int Health;
        public bool IsAlive;                      // We need this to not fire on dead targets

        public double DeltaDistance;              // Distance from this enemy aircraft to our player
        public MotionBehaviour CurrentMotion;

        // Behaviour states and sensors
        public BoundingSphere EngagementSphere;   // This sphere encloses the enemy aircraft to detect potential hits...

        // Weapon systems
        public WeaponType TheWeaponType;
        private int WeaponDelay;                  // In count updates

        // Route path following variables
        private List<Point> RoutePoints;          // Points to follow and index to the next point on the list
        public int NextRoutePoint;

        // Local stuff for movement and steering
        private double SteerAngle;                // As in due West, due Norte...
        private double DeltaHeight;

        // Local stuff for AI sensors

        private double SensorRangeS;              // Squared onceonly
        private double VisibleRange;              // Maximum range to visually muster a target
        private double EngageRangeS;              // Squared for speed of later calcs

        public bool AircraftInView;               // Player can be in view and not in LOS, for NPC this may not be the case...
        public bool LOSInView;                    // Must be True in order to engage the player
        public bool PointingAtPlayer;             // If yes and distance correct in engagement then fire!

        private int DistractionCount;             // Give the player a (better) chance at times

        // Manoeuvre variables
        private int ManoeuverCounter;


        // The default constructor is Nothing...

        public EnemyAircraft(AircraftType AnAircraftType)
        {
            // Default constructor: on creation an aircraft is "alive" with "good" health...
            IsAlive = true;
            LOSInView = false;
            Health = 50;

            TheAircraftType = AnAircraftType;
            CurrentMotion = MotionBehaviour.NormalMotion;

            // Options: weapons and vehicles: only vehicles that carry a weapon will pose a threat...

            if (AnAircraftType == AircraftType.Bomber) { TheWeaponType = WeaponType.None; BaseSpeed = 2.75; }
            // BaseSpeed 0: every Speed assignment scales BaseSpeed, so this type never moves.
            if (AnAircraftType == AircraftType.OldFighter) { TheWeaponType = WeaponType.MachineGun; BaseSpeed = 0; }
            if (AnAircraftType == AircraftType.ModernFighter) { TheWeaponType = WeaponType.Rocket; BaseSpeed = 3.5; }

            WeaponDelay = 0;

            // Start dilly dally for a while after arriving at a way point...
            DistractionCount = 6;
            Speed = BaseSpeed;        // We don't fight! At least not yet...

            // Parameters for aircraft sensor system
            DeltaDistance = 100000;   // Never null to avoid division by zero exceptions

            // Create many way points, but only the first few will be used...
            RoutePoints = new List<Point>();
            // Route points are in the unmirrored game frame, each Point's Y being Z. The aircraft
            // starts on the first one.
            RoutePoints.Add(new Point(DogFightGame.RandomInteger(20, 600), DogFightGame.RandomInteger(20, 600)));
            RoutePoints.Add(new Point(DogFightGame.RandomInteger(20, 600), DogFightGame.RandomInteger(20, 600)));
            RoutePoints.Add(new Point(DogFightGame.RandomInteger(20, 600), DogFightGame.RandomInteger(20, 600)));
            RoutePoints.Add(new Point(DogFightGame.RandomInteger(20, 600), DogFightGame.RandomInteger(20, 600)));
            RoutePoints.Add(new Point(DogFightGame.RandomInteger(20, 600), DogFightGame.RandomInteger(20, 600)));
            RoutePoints.Add(new Point(DogFightGame.RandomInteger(20, 600), DogFightGame.RandomInteger(20, 600)));

            // Assign resources for physics parameters
            Position.X = RoutePoints[0].X;
            Position.Y = 35;
            Position.Z = RoutePoints[0].Y;
            LocalAircraftTranslation = Position;
            LocalAircraftTranslation.Z = -Position.Z;

            // Rest of the physics and steering parameters are set
            Pitch = 0;
            Roll = 0;
            // Heading pi/2 moves along +X, since motion adds sin(Heading) to X and subtracts
            // cos(Heading) from Z.
            Heading = Math.PI / 2;                 // Typically head West at start
            SteerAngle = 0;
            DeltaHeight = 0;

            // Parameters for engagement
            VisibleRange = 175000;
            // All three ranges are squared distances: 175000 is about 418 units, SensorRangeS
            // about 95 and EngageRangeS about 63.
            SensorRangeS = 9000;
            EngageRangeS = 4000;

            // Engagement sphere...
            EngagementSphere = new BoundingSphere(); EngagementSphere.Radius = 5;
            // Load overrides this radius for Bomber and ModernFighter, so only OldFighter keeps 5
            // or 4.25.
            if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard) { EngagementSphere.Radius = 4.25f; }
            EngagementSphere.Center = new Vector3(Position.X, Position.Y, -Position.Z);

            ManoeuverCounter = 0;
        }

        // Before starting any aircraft we need to load it

        public void Load(ContentManager TheContentMgr)
        {
            // Modified for the TurboInsignia prize, updated aircraft and armoured car...

            if (TheAircraftType == AircraftType.Bomber)
            {
                AircraftModel = TheContentMgr.Load<Model>("Models\\U2Bomber2");
                AircraftLights = TheContentMgr.Load<Model>("Models\\BomberLights");
                EngagementSphere.Radius = 3.25f;
            }
            if (TheAircraftType == AircraftType.OldFighter)
            {
                AircraftModel = TheContentMgr.Load<Model>("Models\\Humvee");
                AircraftLights = TheContentMgr.Load<Model>("Models\\FighterLights");
            }
            if (TheAircraftType == AircraftType.ModernFighter)
            {
                AircraftModel = TheContentMgr.Load<Model>("Models\\CheapF18b");
                AircraftLights = TheContentMgr.Load<Model>("Models\\FighterLights");
                EngagementSphere.Radius = 2.75f;
            }

            // Copy belongings
            AircraftModelTransforms = new Matrix[AircraftModel.Bones.Count];
            AircraftModel.CopyAbsoluteBoneTransformsTo(AircraftModelTransforms);
        }

        // ======================= AI behaviour  MOTION  FUNCTIONS =======================

        public void UpdateMotion()
        {
            // Squared horizontal distance, compared only against the squared ranges.
            DeltaDistance = DistanceSToPlayer();       // We need this for terrain sensing as well as for LOS checks...

            if (DeltaDistance > VisibleRange) { AircraftInView = false; }
            else { AircraftInView = true; }            // View range check

            if (AircraftInView && IsAlive)
            {
                // Behaviour and steering are reviewed every third update.
                ManoeuverCounter++;
                if (ManoeuverCounter > 2)
                {
                    ReviewBehaviour();
                    ManoeuverCounter = 0;
                }

                // Obviously we must be fit for fight to continue with the simulation
                Position.X = Position.X + (float)(Speed * 0.1 * Math.Sin(Heading));
                // Each update moves Speed * 0.1 along Heading. A ModernFighter at 3.5 covers 0.35
                // units, and 0.2275 at the 65% pursuit speed.
                Position.Z = Position.Z - (float)(Speed * 0.1 * Math.Cos(Heading));

                // Compute height above local terrain (expensive!) and correct for optimal terrain following different aircraft...
                float TerrainAltitude = TerrainGrid.GetExactHeightAt(Position.X, Position.Z);
                // Height eases toward terrain + 14 for fighters (4% per update) or terrain + 17.5
                // for bombers (2.5%). From Y 35 over terrain 10, a fighter goes to 0.96*35 +
                // 0.04*24 = 34.56.
                if (CurrentMotion == MotionBehaviour.NormalMotion)
                {
                    float NewHeight;
                    if ((TheAircraftType == AircraftType.ModernFighter) || (TheAircraftType == AircraftType.OldFighter))
                    { NewHeight = 0.96f * Position.Y + 0.04f * (TerrainAltitude + 14); }
                    else { NewHeight = 0.975f * Position.Y + 0.025f * (TerrainAltitude + 17.5f); }      // Bombers need more height!
                    DeltaHeight = NewHeight - Position.Y;
                    Position.Y = NewHeight;
                }
                else
                {
                    // We are engaging... don't strive for ideal terrain following height but to get about par with our
                    // target, but without crashing...
                    float NewHeight = 0.98f * Position.Y + 0.02f * (DogFightGame.ThePlayer.Position.Y + 2.5f);
                    // Pursuit and Engaging both take this branch. DeltaHeight is taken before the
                    // terrain clamp, so Pitch follows the blend and not the clamp.
                    DeltaHeight = NewHeight - Position.Y;
                    Position.Y = NewHeight;
                    // ...unless we run an impact risk!
                    if (Position.Y < TerrainAltitude + 2.5f) { Position.Y = TerrainAltitude + 2.5f; }
                }

                // Finally update local vehicle dynamics for optical realism...
                Pitch = -1.5f * DeltaHeight;
                // A climb of 0.2 per update gives Pitch -0.3. The limits keep it within ±0.5.
                if (Pitch > +0.5f) { Pitch = +0.5f; }             // Limit in pitch up
                if (Pitch < -0.5f) { Pitch = -0.5f; }             // Limit in pitch down
                // SteerAngle can approach pi, so without the clamp -0.4 * SteerAngle could exceed
                // 1.2.
                Roll = -0.4 * SteerAngle;
                if (Roll > +0.8) { Roll = 0.8; }                  // Limit in steering left
                if (Roll < -0.8) { Roll = -0.8; }                 // Limit in steering right

                // Re-compute the engagement sphere: exclusively for NPCs (implemented as a test for collision detection...)...
                EngagementSphere.Center = new Vector3(Position.X, Position.Y, -Position.Z);
            }

            // Weapon delay management
            WeaponDelay--;
            // WeaponDelay counts down on every update, in view or not, and is held at 0. Firing is
            // checked on each update once it reaches 0.
            if (WeaponDelay <= 0)
            {
                WeaponDelay = 0;
                CheckFireUponPlayer();
            }
        }

        // ======================= AI behaviour MANOEUVRE FUNCTIONS =======================

        private void ReviewBehaviour()
        {
            // Only a ModernFighter with line of sight and DistractionCount at 0 pursues or
            // engages. Engaging also needs PointingAtPlayer, which SteerToPlayer sets, so a
            // fighter pursues first and can engage on a later review.
            if ((DeltaDistance < EngageRangeS) && (LOSInView) && (TheAircraftType == AircraftType.ModernFighter) &&
                (PointingAtPlayer) && (DistractionCount <= 0))
            {
                // Target locked on NPC! This is the key parameter for engagement...
                CurrentMotion = MotionBehaviour.Engaging; Speed = BaseSpeed * 0.65;
            }
            else if ((DeltaDistance < SensorRangeS) && (LOSInView) && (TheAircraftType == AircraftType.ModernFighter) && (DistractionCount <= 0))
            {
                // NPC shifts into pursuit mode - will try to engage if the opportunity presents...
                CurrentMotion = MotionBehaviour.Pursuit; Speed = BaseSpeed * 0.65;
            }
            else
            { CurrentMotion = MotionBehaviour.NormalMotion; PointingAtPlayer = false; Speed = BaseSpeed * 1.0f; }

            // 30-12-2012
            if (CurrentMotion == MotionBehaviour.NormalMotion)
            {
                PointingAtPlayer = false;             // Not anymore...

                // Check for next route point
                if (DistanceSToPoint(new Vector3(RoutePoints[NextRoutePoint].X, 0.0f, RoutePoints[NextRoutePoint].Y)) < 500.0f)
                {
                    // Within 500 squared (about 22 units) of the target point it moves on to the
                    // next one, wrapping after the last.
                    NextRoutePoint++;
                    if (NextRoutePoint == RoutePoints.Count) { NextRoutePoint = 0; }
                    CurrentMotion = MotionBehaviour.NormalMotion;
                    Speed = BaseSpeed;
                    // 27-11-2012: No take overs after 6-8 routes...
                    DistractionCount = DistractionCount + DogFightGame.RandomInteger(-8, 3);
                    // DistractionCount changes by RandomInteger(-8, 3) per point reached, one more
                    // down on Hard, floored at 0. Only at 0 can the fighter pursue again.
                    if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard) { DistractionCount--; }
                    if (DistractionCount < 0) { DistractionCount = 0; }
                }
                // Steering comes after the possible index change, so it aims at the new point.
                SteerToPoint(RoutePoints[NextRoutePoint]);
            }

            // Update steering direction based on behaviour
            if ((CurrentMotion == MotionBehaviour.Pursuit) || (CurrentMotion == MotionBehaviour.Engaging)) { SteerToPlayer(); }
        }

        // ======================= AI behaviour LOS FUNCTION =======================

        public void ReviewLOS()
        {
            // 5-12-2012: This is an expensive function but it was needed to de-clutter the rest of the NPC code...
            if (AircraftInView)
            {
                // Outside VisibleRange LOSInView is false, which blocks pursuit, engagement and
                // firing.
                Vector3 TestPosition = Position; TestPosition.Y = TestPosition.Y + 1.0f;   // Height of NPC seen from player...
                LOSInView = TerrainGrid.CheckLOSWithPlayer(DogFightGame.ThePlayer.Position, TestPosition);
            }
            else { LOSInView = false; }
        }

        // ======================= FLIGHT DYNAMICS AND STEERING FUNCTIONS =======================

        private void SteerToPoint(Point TheNextPoint)
        {
            // Verified 11-8-2011
            double DesiredHeading = Heading;
            // Same sign convention as the motion update: Atan2(DeltaX, DeltaZ) gives the heading
            // whose sine runs along X and whose cosine runs along -Z.
            double DeltaX = TheNextPoint.X - Position.X;
            double DeltaZ = -TheNextPoint.Y + Position.Z;
            // If the point is within 1 unit on either axis, the current heading is kept.
            if ((Math.Abs(DeltaX) > 1) && (Math.Abs(DeltaZ) > 1))
            { DesiredHeading = Math.Atan2(DeltaX, DeltaZ); }

            // Compute actual steering
            if (TheAircraftType == AircraftType.ModernFighter)
            {
                // SteerAngle low-pass filters the heading error, and Heading moves by a fraction
                // of it. From rest with a 1 rad error: SteerAngle 0.15, Heading +0.009 rad.
                SteerAngle = 0.85 * SteerAngle + 0.15 * LimitAngleRange(DesiredHeading - Heading);
                Heading = LimitAngleRange(Heading + 0.06 * SteerAngle);
            }
            else
            {
                // Bombers turn slower...
                SteerAngle = 0.925 * SteerAngle + 0.075 * LimitAngleRange(DesiredHeading - Heading);
                Heading = LimitAngleRange(Heading + 0.04 * SteerAngle);
            }
        }

        /// <summary>
        /// Like SteerToPoint with slower gains, and also sets PointingAtPlayer.
        /// </summary>
        private void SteerToPlayer()
        {
            // Verified 11-8-2012
            double DesiredHeading = Heading;          // No drastic turn if never in active mode
            double DeltaX = DogFightGame.ThePlayer.Position.X - Position.X;
            // The player's Z is mirrored, so adding gives the same own-minus-target Z as in
            // SteerToPoint.
            double DeltaZ = DogFightGame.ThePlayer.Position.Z + Position.Z;

            if ((Math.Abs(DeltaX) > 1) && (Math.Abs(DeltaZ) > 1))     // No div by zero exception later... these are tiny numbers anyway and we're not turning either!
            { DesiredHeading = Math.Atan2(DeltaX, DeltaZ); }          // Compute angle between NPC and target player...

            // Compute actual steering - modern fighter first
            if (TheAircraftType == AircraftType.ModernFighter)
            {
                SteerAngle = 0.9 * SteerAngle + 0.1 * LimitAngleRange(DesiredHeading - Heading);
                Heading = LimitAngleRange(Heading + 0.05 * SteerAngle);
            }
            else
            {
                // Bombers turn slower...
                SteerAngle = 0.95 * SteerAngle + 0.05 * LimitAngleRange(DesiredHeading - Heading);
                Heading = LimitAngleRange(Heading + 0.04 * SteerAngle);
            }

            // This is used by the modern fighters...
            PointingAtPlayer = false;
            // Tests the filtered SteerAngle, not the heading error itself.
            if ((SteerAngle > -0.300) && (SteerAngle < +0.300)) { PointingAtPlayer = true; };
        }

        // ======================= VISIBILITY/MOTION UTILITIES =======================

        public float DistanceSToPlayer()
        {
            // Z is added because the player's Z is mirrored. With no square root, compare only
            // against squared ranges.
            return (Position.X - DogFightGame.ThePlayer.Position.X) * (Position.X - DogFightGame.ThePlayer.Position.X) +
                   (Position.Z + DogFightGame.ThePlayer.Position.Z) * (Position.Z + DogFightGame.ThePlayer.Position.Z);
        }

        public float DistanceSToPoint(Vector3 Vector1)
        {
            // Both points are in the same frame here, so Z is subtracted.
            return (Position.X - Vector1.X) * (Position.X - Vector1.X) +
                   (Position.Z - Vector1.Z) * (Position.Z - Vector1.Z);
        }

        /// <summary>
        /// One wrap each way, so the result is in [-pi, pi] only for inputs within [-3pi, 3pi]. The
        /// difference or sum of two in-range angles always qualifies.
        /// </summary>
        public double LimitAngleRange(double Angle)
        {
            // We limit angles to the range -PI to PI
            if (Angle > Math.PI) { Angle = Angle - 2 * Math.PI; }
            if (Angle < -Math.PI) { Angle = Angle + 2 * Math.PI; }
            return (Angle);
        }

        // ======================= HIT AND SHIELD SYSTEM =======================

        public void TakeHit()
        {
            // Damage depends on the player's current weapon. From 50, three rocket hits (30, 10,
            // -10) or 25 machine-gun hits kill. Each call that leaves Health below 1 decrements
            // NbrTargetsLeft, so it must not be called once IsAlive is false.
            if (DogFightGame.TheWeaponSystem.TheCurrentWeapon == WeaponType.Rocket) { Health = Health - 20; DistractionCount = 0; }
            if (DogFightGame.TheWeaponSystem.TheCurrentWeapon == WeaponType.MachineGun)
            {
                Health = Health - 2; DistractionCount = DistractionCount - 2;
                // Limit for player friendly fire...
                if (DistractionCount < 0) { DistractionCount = 0; }
            }

            // Stop ME
            if (Health < 1) { Health = 0; IsAlive = false; Speed = 0; DogFightGame.NbrTargetsLeft--; DogFightGame.TheScoreManager.UpdateTargetCount(); }   // For Legacy proper total...
        }

        // ======================= WEAPON SYSTEM FUNCTION =======================

        private void CheckFireUponPlayer()
        {
            // Version 11-8-2012. This function establishes if the NPC is Engaging and has confirmed LOS with
            // the player it is engaging - plus it has to be pointing at it... and the player is in view...
            if ((CurrentMotion == MotionBehaviour.Engaging) && (PointingAtPlayer) && (LOSInView))
            {
                // Hit decrements DistractionCount & gets reset if NPC does not shift back to normal motion
                // after player hit (50/50 chance) - see player HitByEnemy...
                DogFightGame.ThePlayer.TakeHit(WeaponType.Rocket);
                // The hit lands on the player at once, and the next shot waits 75 updates.
                WeaponDelay = 75;
                // If the new count is at least another random draw, the aircraft breaks off. Any
                // nonzero count also blocks pursuit until route points wear it down.
                DistractionCount = DogFightGame.RandomInteger(0, 5);
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard) { DistractionCount = DogFightGame.RandomInteger(0, 3); }
                if (DistractionCount >= DogFightGame.RandomInteger(0, 10))
                { CurrentMotion = MotionBehaviour.NormalMotion; Speed = BaseSpeed * 1.0f; }
            }
        }

        // ======================= DRAW AIRCRAFT =======================

        public void DrawVehicle(Matrix CameraViewMatrix, Vector3 TheCameraPosition, Matrix TheViewProjection)
        {
            // Notice: position must ALWAYS be de-transformed BEFORE drawing (v2.0)
            if (AircraftInView & IsAlive)
            {
                LocalAircraftTranslation = Position;
                LocalAircraftTranslation.Z = -Position.Z;
                // Scale 3, then yaw, pitch and roll, then translation to the mirrored-Z position.
                // The leftmost matrix applies first.
                Matrix ModelPosition = Matrix.Identity * Matrix.CreateScale(3.0f) *
                    Matrix.CreateFromYawPitchRoll((float)Heading, (float)Pitch, (float)Roll) * Matrix.CreateTranslation(LocalAircraftTranslation);
                foreach (ModelMesh DrawModelMesh in AircraftModel.Meshes)
                {
                    foreach (BasicEffect DrawEffect in DrawModelMesh.Effects)
                    {
                        DrawEffect.World = AircraftModelTransforms[DrawModelMesh.ParentBone.Index] * ModelPosition;
                        DrawEffect.View = CameraViewMatrix;
                        DrawEffect.Projection = TheViewProjection;
                        DrawEffect.FogEnabled = false;
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Daylight) { DrawEffect.EnableDefaultLighting(); }
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Twilight) { DrawEffect.DiffuseColor = new Vector3(0.125f, 0.125f, 0.125f); }
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Night) { DrawEffect.DiffuseColor = new Vector3(0.1f, 0.1f, 0.1f); }
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
                        {
                            // New 2013: fog... use a slightly higher diffuse factor in daytime than the rest
                            DrawEffect.EnableDefaultLighting();
                            DrawEffect.FogEnabled = true;
                            DrawEffect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);      // This is arbitrary...
                            DrawEffect.FogStart = 50.0f;       // Start fog effects
                            DrawEffect.FogEnd = 90.0f;         // Full fog effects
                        }
                    }
                    DrawModelMesh.Draw();
                }
                // Add the lights on the underside of the vessels - gives a tremendous impression of turbo charge!
                if (DogFightGame.TheEnvironment != EnvironmentalConditions.Daylight)
                {
                    foreach (ModelMesh DrawModelMesh in AircraftLights.Meshes)
                    {
                        foreach (BasicEffect DrawEffect in DrawModelMesh.Effects)
                        {
                            DrawEffect.World = AircraftModelTransforms[DrawModelMesh.ParentBone.Index] * ModelPosition;
                            DrawEffect.View = CameraViewMatrix;
                            DrawEffect.Projection = TheViewProjection;
                            DrawEffect.FogEnabled = false;
                            DrawEffect.EnableDefaultLighting();
                            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
                            {
                                // New 2013: fog...
                                DrawEffect.EnableDefaultLighting();
                                DrawEffect.FogEnabled = true;
                                DrawEffect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);  // This is arbitrary...
                                DrawEffect.FogStart = 65.0f;       // Start fog effects
                                DrawEffect.FogEnd = 100.0f;        // Full fog effects
                            }
                        }
                        DrawModelMesh.Draw();
                    }
                }
            }
        }
    }

    // ======================= remote authority enemy player =======================

    public class EnemyPlayer
    {
        // Model for visualisation of remote players... this is the multi player version...
        // Obviously the players can be many and have many Z limit behaviours...

        private Model AircraftModel;
        private Model AircraftLights;

        // Matrix to store bone aircraft model
        private Matrix[] AircraftModelTransforms;

        // Visualization data positions
        private Vector3 LocalAircraftTranslation;

        // General motion data
        public Vector3 Position;
        public double Pitch;
        public double Roll;
        public double Heading;
        public double Speed;
        private PlayerStatus EnemyStatus;                  // Winning scenarii...

        public int Health;                                 // Implementation of a modified scorekeeper would require that we know the health... 
        public bool IsAlive;                               // Dead players disappear...

        public double DeltaDistance;                       // One again, we need this parameter on a multiplayer setting

        public MotionBehaviour CurrentMotion;              // Current behaviour

        // Behaviour states and sensors
        public BoundingSphere EngagementSphere;            // This sphere encloses the enemy aircraft to detect potential hits...
        public bool AircraftInView;                        // Player can be in view and not in LOS, for NPC this may not be the case...
        public bool LOSInView;                             // Must be True in order to engage the player
        public bool PointingAtPlayer;                      // If yes and distance correct in engagement then fire!

        // Local stuff for AI sensors
        private double VisibleRange;                       // Maximum range to visually muster a target

        // Online session status...
        public bool OwnPlayerAccepted;                     // This check implements key handshakes - if false we're ignored...
        public bool EnemyReady;                            // We have shifted state and are ready for battle (on same map as us)
        private MapSelector EnemyMap;                      // The map selected by the opponent - only modify if we are ready to play...

        // Some of the players have names  - add the map selection as well...
        public string Name;

        // Prevent updates with no new position...
        private int SpeedIntervalCount;

        // For speed computation...

        private float PrevRepX;
        private float PrevRepZ;

        // A single constructor

        public EnemyPlayer(string EnemyName)
        {
            // Remote presence: default constructor

            IsAlive = false;
            // The player starts not alive, so it is neither moved nor drawn until SetAlive.
            LOSInView = false;
            Health = 50;
            CurrentMotion = MotionBehaviour.NormalMotion;
            Speed = 0.1;
            EnemyStatus = PlayerStatus.AirstripGrounded;

            // Parameters for aircraft sensor system
            DeltaDistance = 100000;               // Never Null or Negative

            // Squared range: 25,000,000 is 5000 units.
            VisibleRange = 25000000;

            // Assign resources for physics parameters: (Z is mirror to account for world <=> game coords...)
            Position.X = 300;
            Position.Y = 40;
            Position.Z = 300;

            // The first speed estimate measures from the spawn point (300, 300).
            PrevRepX = 300;
            PrevRepZ = 300;
            SpeedIntervalCount = 0;

            LocalAircraftTranslation = Position;
            LocalAircraftTranslation.Z = -Position.Z;

            // Rest of the physics and steering parameters are set
            Pitch = 0;
            Roll = 0;
            Heading = Math.PI / 2;                 // Typically head West at start

            // Online session status...
            OwnPlayerAccepted = false;
            EnemyReady = false;

            // Enemy identification
            Name = EnemyName;

            // Lots of map selections
            EnemyMap = MapSelector.MapA;

            // Engagement sphere...
            EngagementSphere = new BoundingSphere(); EngagementSphere.Radius = 5;
            // Load sets the radius to 2.5 for every difficulty, so these values hold only until
            // Load.
            if (DogFightGame.TheGameDifficulty == GameDifficulty.Medium) { EngagementSphere.Radius = 4.25f; }
            if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard) { EngagementSphere.Radius = 3.75f; }
            EngagementSphere.Center = new Vector3(Position.X, Position.Y, -Position.Z);
        }

        // Before starting a remote enemy aircraft we need to load it

        public void Load(ContentManager TheContentMgr)
        {
            if (DogFightGame.TheGameDifficulty != GameDifficulty.Hard) { AircraftModel = TheContentMgr.Load<Model>("Models\\EnemyPlayer"); }
            else { AircraftModel = TheContentMgr.Load<Model>("Models\\CheapF18b"); }
            AircraftLights = TheContentMgr.Load<Model>("Models\\FighterLights");
            EngagementSphere.Radius = 2.5f;

            // Copy belongings
            AircraftModelTransforms = new Matrix[AircraftModel.Bones.Count];
            AircraftModel.CopyAbsoluteBoneTransformsTo(AircraftModelTransforms);
        }

        // ======================= AI behaviour LOBBY MESSAGE FUNCTIONS =======================

        public void ProcessLobbyMessage(String[] LobbyMessage)
        {
            // (0): "EnemyStatus", (1): enemy name, (2): enemy map selection, (3-6): war party (up to 3 friends...)
            // Friendly fire is not monitored...

            String CMap = LobbyMessage[2];
            // Needs at least 7 entries, or indexing throws. An unknown map name leaves the
            // previous map.
            if (CMap == "MapA") { EnemyMap = MapSelector.MapA; }
            if (CMap == "MapB") { EnemyMap = MapSelector.MapB; }
            if (CMap == "MapC") { EnemyMap = MapSelector.MapC; }
            if (CMap == "MapD") { EnemyMap = MapSelector.MapD; }

            bool ImInThere = false;
            if ((LobbyMessage[3] == DogFightGame.OwnName) || (LobbyMessage[4] == DogFightGame.OwnName) ||
                 (LobbyMessage[5] == DogFightGame.OwnName) || (LobbyMessage[6] == DogFightGame.OwnName))
            { ImInThere = true; }
            else { ImInThere = false; }   // We must wait for system to update status if they are first in lobby then no effect...

            // On same map? (and we are in the enemy player's war party)
            EnemyReady = false;
            // Recomputed on every message: ready only on the same map and with our own name in one
            // of slots 3 to 6.
            if (EnemyMap == DogFightGame.TheMapSelection)
            { if (ImInThere == true) { EnemyReady = true; } }
        }

        public void SetAlive()
        {
            IsAlive = true;
            Health = 50;
        }

        // ======================= AI behaviour UPDATES MESSAGE =======================

        public void UpdateMotionParameters(String[] PositionMessage)
        {
            // Needs at least 8 entries. float.Parse follows the current culture and throws on text
            // it cannot read.
            float NewX = float.Parse(PositionMessage[2]);
            float NewY = float.Parse(PositionMessage[3]);
            float NewZ = -float.Parse(PositionMessage[4]);      // Mirror for relative player! (otherwise steering is not intuitive...)

            // Reports are ignored while not alive.
            if (IsAlive)
            {
                // Implement speed control
                if (SpeedIntervalCount > 0)
                {
                    // New speed estimate...
                    double DistanceMoved = Math.Sqrt((NewX - PrevRepX) * (NewX - PrevRepX) + (NewZ - PrevRepZ) * (NewZ - PrevRepZ));
                    // Speed is the distance since the last used report divided by the UpdateMotion
                    // ticks since then. Moving 3 units in 4 ticks gives 0.75, taking Speed from
                    // 0.1 to 0.295. Estimates of 1.25 or more are dropped. With no tick since the
                    // last report, no estimate is made and the older report stays the reference.
                    float NewSpeed = (float)DistanceMoved / SpeedIntervalCount;
                    if (NewSpeed < 1.25f) { Speed = 0.7f * Speed + 0.3f * NewSpeed; }

                    // Copy old coordinates
                    PrevRepX = NewX;
                    PrevRepZ = NewZ;
                    SpeedIntervalCount = 0;
                }
                // Height updated directly from reports
                Position.X = NewX; Position.Y = NewY; Position.Z = NewZ;
                // Pitch and roll move a quarter of the way toward the negated, scaled report:
                // -0.75 times pitch, -1.25 times roll.
                Pitch = 0.75 * Pitch + 0.25 * (-0.75 * float.Parse(PositionMessage[5]));
                Roll = 0.75 * Roll + 0.25 * (-1.25 * float.Parse(PositionMessage[6]));

                // Angle drift with limits as we are under the assumption of delayed input
                double DeltaHeading = 1.0 * float.Parse(PositionMessage[7]) - Heading;
                if (DeltaHeading < Math.PI) { DeltaHeading += 2 * Math.PI; }
                if (DeltaHeading > Math.PI) { DeltaHeading -= 2 * Math.PI; }
                // Heading moves a tenth of the difference per report, and dead reckoning carries
                // it between reports.
                Heading = Heading + 0.1 * DeltaHeading;       // This smoothing is all important for our dead reckoning technique

                // Re-compute the engagement sphere
                EngagementSphere.Center = new Vector3(Position.X, Position.Y, -Position.Z);
            }
        }

        // ======================= AI behaviour MOTION  FUNCTIONS =======================

        public void UpdateMotion()
        {
            DeltaDistance = DistanceSToPlayer();       // We need this for terrain sensing as well as for LOS checks...

            if (DeltaDistance > VisibleRange) { AircraftInView = false; }
            else { AircraftInView = true; }            // View range check

            // Dead men don't move!
            if (AircraftInView && IsAlive)
            {
                // Obviously we must be fit for fight to continue with the simulation
                Position.X = Position.X + (float)(Speed * Math.Sin(Heading));
                // Dead reckoning moves a full Speed per tick, since Speed is estimated in units
                // per tick. The climb follows sin(Pitch).
                Position.Z = Position.Z - (float)(Speed * Math.Cos(Heading));

                // We only need simple dead reckoning as long as UPDATES arrive within certain time intervals
                Position.Y = Position.Y + 1.0f * (float)(Speed * Math.Sin(Pitch));
                // Ticks since the last used report, the divisor of the next speed estimate.
                SpeedIntervalCount++;
            }
        }

        // ======================= VISIBILITY/MOTION UTILITIES =======================

        public float DistanceSToPlayer()
        {
            return (Position.X - DogFightGame.ThePlayer.Position.X) * (Position.X - DogFightGame.ThePlayer.Position.X) +
                   (Position.Z + DogFightGame.ThePlayer.Position.Z) * (Position.Z + DogFightGame.ThePlayer.Position.Z);
        }

        // ======================= AI behaviour LOS FUNCTION =======================

        public void ReviewLOS()
        {
            // 5-12-2012: This is an expensive function but it was needed to de-clutter the rest of the NPC code...
            if (AircraftInView)
            {
                Vector3 TestPosition = Position; TestPosition.Y = TestPosition.Y + 1.0f;   // Height of NPC seen from player...
                LOSInView = TerrainGrid.CheckLOSWithPlayer(DogFightGame.ThePlayer.Position, TestPosition);
            }
            else { LOSInView = false; }
        }

        // ======================= DRAW AIRCRAFT =======================

        public void DrawVehicle(Matrix CameraViewMatrix, Vector3 TheCameraPosition, Matrix TheViewProjection)
        {
            // Notice: position must ALWAYS be de-transformed BEFORE drawing (v2.0)
            if (AircraftInView & IsAlive)
            {
                LocalAircraftTranslation = Position;
                LocalAircraftTranslation.Z = -Position.Z;
                Matrix ModelPosition = Matrix.Identity * Matrix.CreateScale(3.0f) *
                    Matrix.CreateFromYawPitchRoll((float)Heading, (float)Pitch, (float)Roll) * Matrix.CreateTranslation(LocalAircraftTranslation);
                foreach (ModelMesh DrawModelMesh in AircraftModel.Meshes)
                {
                    foreach (BasicEffect DrawEffect in DrawModelMesh.Effects)
                    {
                        DrawEffect.World = AircraftModelTransforms[DrawModelMesh.ParentBone.Index] * ModelPosition;
                        DrawEffect.View = CameraViewMatrix;
                        DrawEffect.Projection = TheViewProjection;
                        DrawEffect.FogEnabled = false;
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Daylight) { DrawEffect.EnableDefaultLighting(); }
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Twilight) { DrawEffect.DiffuseColor = new Vector3(0.125f, 0.125f, 0.125f); }
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Night) { DrawEffect.DiffuseColor = new Vector3(0.1f, 0.1f, 0.1f); }
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
                        {
                            // Use a slightly higher diffuse factor in daytime than the rest
                            DrawEffect.EnableDefaultLighting();
                            DrawEffect.FogEnabled = true;
                            DrawEffect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);      // This is arbitrary...
                            DrawEffect.FogStart = 50.0f;       // Start fog effects
                            DrawEffect.FogEnd = 90.0f;         // Full fog effects
                        }
                    }
                    DrawModelMesh.Draw();
                }
                // Add the lights on the underside of the vessels - gives a tremendous impression of turbo charge!
                if (DogFightGame.TheEnvironment != EnvironmentalConditions.Daylight)
                {
                    foreach (ModelMesh DrawModelMesh in AircraftLights.Meshes)
                    {
                        foreach (BasicEffect DrawEffect in DrawModelMesh.Effects)
                        {
                            DrawEffect.World = AircraftModelTransforms[DrawModelMesh.ParentBone.Index] * ModelPosition;
                            DrawEffect.View = CameraViewMatrix;
                            DrawEffect.Projection = TheViewProjection;
                            DrawEffect.FogEnabled = false;
                            DrawEffect.EnableDefaultLighting();
                            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
                            {
                                DrawEffect.EnableDefaultLighting();
                                DrawEffect.FogEnabled = true;
                                DrawEffect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);  // This is arbitrary...
                                DrawEffect.FogStart = 65.0f;       // Start fog effects
                                DrawEffect.FogEnd = 100.0f;        // Full fog effects
                            }
                        }
                        DrawModelMesh.Draw();
                    }
                }
            }
        }
    }
}
