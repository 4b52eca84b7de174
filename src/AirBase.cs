/*
 * Places one airbase model on the terrain, decides whether the player can see it, and watches the
 * player inside a 75-unit sphere around it to count landing and take-off calls. Load must run
 * first, because it sets the height, the draw translation and the sphere centre that every later
 * method reads. ReviewLandingConditions and ReviewTakeOffConditions share the scratch fields Sx,
 * Sy and DeltaHeading. They hand over through FlyingDelay: a take-off sets it, and landing cannot
 * register until it runs down. Position keeps its Z with the opposite sign to the frame that the
 * player and the drawn model use.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace AirCombat3D
{
    public class AirBase
    {
        #region Fields / Variables

        public Vector3 Position;
        /// <summary>
        /// Runway heading in radians. It turns the drawn model about Y and turns the approach
        /// offsets into Sx and Sy.
        /// </summary>
        public Double Orientation;

        Model AirBaseModel;
        Model RunwayLights;
        /// <summary>
        /// Absolute bone transforms of AirBaseModel, filled once by Load. Draw also indexes them
        /// for the runway-light meshes, so those meshes' bone indices must fit this array.
        /// </summary>
        Matrix[] AirBaseTransforms;

        /// <summary>
        /// Position with Z negated. This is the translation used to draw the model.
        /// </summary>
        Vector3 LocalAirbaseTranslation;

        /// <summary>
        /// A limit on squared horizontal distance: 50000 gives a view radius of about 223.6 units.
        /// </summary>
        double ViewDistanceS;
        public bool Visible;
        /// <summary>
        /// True only when Visible holds and the terrain line-of-sight test passed. It alone gates
        /// drawing.
        /// </summary>
        public bool LOSInView;
        
        /// <summary>
        /// The constructor sets the radius to 75 and Load sets the centre. A player counts only
        /// when the sphere reports Contains.
        /// </summary>
        public BoundingSphere ApproachSphere;

        Vector2 ABaseHVector;
        Vector2 PlayerHVector;
        Vector2 ApproachVector;
        /// <summary>
        /// The player's offset turned into runway axes. The checks keep Sx within a few units but
        /// let Sy run tens of units, so Sx is the narrow band.
        /// </summary>
        double Sx, Sy;
        /// <summary>
        /// Absolute heading error from 0 to π, measured against the runway direction reversed by π.
        /// </summary>
        double DeltaHeading;
        /// <summary>
        /// Number of consecutive qualifying calls. Any failed check resets it to 0.
        /// </summary>
        int LandingCount;
        int TakeOffCount;
        /// <summary>
        /// Calls left before landing can be checked again. A take-off sets it to 250.
        /// </summary>
        int FlyingDelay;

        SoundEffect LaunchSound;

        #endregion

        #region Construction

        public AirBase(Vector3 APosition, Double AOrientation)
        {
            Position = APosition;
            Orientation = AOrientation; 
            Visible = true;
            LOSInView = true;
            ViewDistanceS = 50000;

            ApproachSphere = new BoundingSphere();
            ApproachSphere.Radius = 75;

            LandingCount = 0;
            TakeOffCount = 0;
            FlyingDelay = 0;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads both models and the sound and caches the bone transforms. It then sets Position.Y
        /// from TerrainGrid.GetExactHeightAt at the base's X and Z.
        /// </summary>
        public void Load(ContentManager TheContentMgr)
        {
            AirBaseModel = TheContentMgr.Load<Model>("Models\\AirbaseF");
            RunwayLights = TheContentMgr.Load<Model>("Models\\RunWayLights");

            LaunchSound = TheContentMgr.Load<SoundEffect>("Sounds\\JetTakoff");

            AirBaseTransforms = new Matrix[AirBaseModel.Bones.Count];
            AirBaseModel.CopyAbsoluteBoneTransformsTo(AirBaseTransforms);          

            Position.Y = TerrainGrid.GetExactHeightAt(Position.X, Position.Z);
            // The draw translation and the sphere centre both use -Z, matching the frame in which
            // the player's position is tested.
            LocalAirbaseTranslation = new Vector3(Position.X, Position.Y, -Position.Z);
            ApproachSphere.Center = new Vector3(Position.X, Position.Y, -Position.Z);
        }

        /// <summary>
        /// Sets Visible from squared horizontal distance, then sets LOSInView from a terrain check.
        /// The Z term adds the two values because the player's Z has the opposite sign to
        /// Position.Z.
        /// </summary>
        public void CheckVisibility()
        {
         
            // Example: dx 100 and a Z sum of 200 give 10000 + 40000 = 50000. That is not below
            // 50000, so the base counts as out of view.
            float D = (Position.X - DogFightGame.ThePlayer.Position.X) * (Position.X - DogFightGame.ThePlayer.Position.X)
                      + (Position.Z + DogFightGame.ThePlayer.Position.Z) * (Position.Z + DogFightGame.ThePlayer.Position.Z);

            if (D < ViewDistanceS)
            {
                Visible = true;
            }
            else
            {
                Visible = false;
            }


            if (Visible)
            {
                Vector3 TestPosition = Position;
                // The line-of-sight test ends one unit above the base rather than at its ground
                // height.
                TestPosition.Y = TestPosition.Y + 1;

                LOSInView = TerrainGrid.CheckLOSWithPlayer(DogFightGame.ThePlayer.Position, TestPosition);
            }
            else
            {
                // Out of range also counts as out of sight, so Draw skips the base.
                LOSInView = false;
            }
        }

        /// <summary>
        /// Each call that meets the difficulty's height, speed, heading and position window adds
        /// one to LandingCount. Enough consecutive calls ground the player and restock the
        /// aircraft.
        /// </summary>
        public void ReviewLandingConditions()
        {
            // FlyingDelay counts down only here, so after a take-off this method must run 250
            // times before a landing can start.
            if (FlyingDelay > 0)
            {
                FlyingDelay--;
            }

            // Besides being inside the sphere, the player must be below altitude 7.5, and the
            // post-take-off delay must have run out.
            if (ApproachSphere.Contains(DogFightGame.ThePlayer.Position) == ContainmentType.Contains
                && DogFightGame.ThePlayer.Altitude < 7.5 && FlyingDelay == 0)
            {
                ABaseHVector = new Vector2(Position.X, Position.Z);
                // The player's Z is negated into the base's frame before the base-minus-player
                // offset is taken.
                PlayerHVector = new Vector2(DogFightGame.ThePlayer.Position.X, -DogFightGame.ThePlayer.Position.Z);

                ApproachVector = Vector2.Subtract(ABaseHVector, PlayerHVector);

                // Rotates the offset by Orientation. With Orientation 0, Sx = offset.X and Sy =
                // -offset.Y; with π/2, Sx = offset.Y and Sy = offset.X.
                Sx = ApproachVector.X * Math.Cos(Orientation) + ApproachVector.Y * Math.Sin(Orientation);
                Sy = ApproachVector.X * Math.Sin(Orientation) - ApproachVector.Y * Math.Cos(Orientation);

                // Adding π makes a heading opposite to Orientation score 0. Example: Orientation 0
                // and Heading 3.0 give 6.14, which wraps to -0.14 with absolute value 0.14 and
                // passes Easy's 0.325 limit. A heading equal to Orientation scores π.
                DeltaHeading = DogFightGame.ThePlayer.Heading - Orientation + Math.PI;

                // Each bound is corrected once, which lands the value in -π..π only when Heading -
                // Orientation lies between -4π and 2π.
                if (DeltaHeading < -Math.PI)
                {
                    DeltaHeading = DeltaHeading + (2 * Math.PI);
                }

                if (DeltaHeading > Math.PI)
                {
                    DeltaHeading = DeltaHeading - (2 * Math.PI);
                }

                DeltaHeading = Math.Abs(DeltaHeading);

                // The three difficulty blocks are separate ifs but test the same value, so at most
                // one runs. They differ only in their numbers; Easy sets final approach after 10
                // calls and lands after 90.
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Easy)
                {
                    // All three conditions must hold on this call or the count drops to 0, so the
                    // streak must be unbroken.
                    if (DogFightGame.ThePlayer.Altitude < 5 && DogFightGame.ThePlayer.Speed < 2
                        && DeltaHeading < 0.325)
                    {
                        // Example on Easy: Sx 1.0 with Sy 20 counts, while Sx 3.0 resets the count
                        // even if speed and heading are right.
                        if (Sx > -2.5 && Sx < 2.5 && Sy > -5 && Sy < 35)
                        {
                            LandingCount++;
                        }
                        else
                        {
                            LandingCount = 0;
                        }
                    }
                    else
                    {
                        LandingCount = 0;
                    }

                    // A low player in the band Sx -10 to -5.25, Sy 0 to 25 crashes whatever the
                    // landing count is. This test ignores speed and heading.
                    if (DogFightGame.ThePlayer.Altitude < 4 &&  Sx < -5.25 && Sx> -10 && Sy > 0 && Sy < 25)
                    {
                        DogFightGame.ThePlayer.SetCrashed();
                    }

                    // OnFinalApproach is rewritten on every call that passes the sphere check, so
                    // it follows the count and becomes true from the 11th consecutive qualifying
                    // call.
                    if (LandingCount > 10)
                    {
                        DogFightGame.ThePlayer.OnFinalApproach = true;
                    }
                    else
                    {
                        DogFightGame.ThePlayer.OnFinalApproach = false;
                    }

                    // On the 91st consecutive call the player is grounded with reference speed
                    // 0.05 and health 50, and rockets and throttle are reset. The count is cleared
                    // so this fires once.
                    if (LandingCount > 90)
                    {
                        DogFightGame.ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded;
                        DogFightGame.ThePlayer.SetReferenceSpeed(0.05);
                        DogFightGame.ThePlayer.Health = 50;
                        DogFightGame.ThePlayer.OnFinalApproach = false;
                        DogFightGame.TheWeaponSystem.ReplenishRockets();
                        DogFightGame.TheThrottleControl.ResetThrottle();
                       
                        GC.Collect();

                        LandingCount = 0;
                    }

                }
                
               
                // Medium uses a tighter window, sets final approach after 15 calls and lands after
                // 100. Its crash band starts at Sx -5 below altitude 5.
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Medium)
                {
                    if (DogFightGame.ThePlayer.Altitude < 4.5 && DogFightGame.ThePlayer.Speed < 1.75
                        && DeltaHeading < 0.30)
                    {
                        if (Sx > -2.25 && Sx < 2.25 && Sy > -5 && Sy < 30)
                        {
                            LandingCount++;
                        }
                        else
                        {
                            LandingCount = 0;
                        }
                    }
                    else
                    {
                        LandingCount = 0;
                    }

                    if (DogFightGame.ThePlayer.Altitude < 5 && Sx < -5 && Sx > -10 && Sy > 0 && Sy < 25)
                    {
                        DogFightGame.ThePlayer.SetCrashed();
                    }

                    if (LandingCount > 15)
                    {
                        DogFightGame.ThePlayer.OnFinalApproach = true;
                    }
                    else
                    {
                        DogFightGame.ThePlayer.OnFinalApproach = false;
                    }

                    if (LandingCount > 100)
                    {
                        DogFightGame.ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded;
                        DogFightGame.ThePlayer.SetReferenceSpeed(0.05);
                        DogFightGame.ThePlayer.Health = 50;
                        DogFightGame.ThePlayer.OnFinalApproach = false;
                        DogFightGame.TheWeaponSystem.ReplenishRockets();
                        DogFightGame.TheThrottleControl.ResetThrottle();
                        
                        GC.Collect();

                        LandingCount = 0;
                    }
                }


                // Hard has the narrowest window and the lowest speed limit. It sets final approach
                // after 15 calls and lands after 130.
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard)
                {
                    if (DogFightGame.ThePlayer.Altitude < 4.25 && DogFightGame.ThePlayer.Speed < 1.25
                        && DeltaHeading < 0.275)
                    {
                        if (Sx > -2 && Sx < 2 && Sy > -5 && Sy < 25)
                        {
                            LandingCount++;
                        }
                        else
                        {
                            LandingCount = 0;
                        }
                    }
                    else
                    {
                        LandingCount = 0;
                    }

                    if (DogFightGame.ThePlayer.Altitude < 5 && Sx < -5 && Sx > -10 && Sy > 0 && Sy < 25)
                    {
                        DogFightGame.ThePlayer.SetCrashed();
                    }

                    if (LandingCount > 15)
                    {
                        DogFightGame.ThePlayer.OnFinalApproach = true;
                    }
                    else
                    {
                        DogFightGame.ThePlayer.OnFinalApproach = false;
                    }

                    if (LandingCount > 130)
                    {
                        DogFightGame.ThePlayer.ThePlayerStatus = PlayerStatus.AirstripGrounded;
                        DogFightGame.ThePlayer.SetReferenceSpeed(0.05);
                        DogFightGame.ThePlayer.Health = 50;
                        DogFightGame.ThePlayer.OnFinalApproach = false;
                        DogFightGame.TheWeaponSystem.ReplenishRockets();
                        DogFightGame.TheThrottleControl.ResetThrottle();
                        
                        GC.Collect();

                        LandingCount = 0;
                    }
                }


                
            }
            else if (LandingCount > 0)
            {
                //Climbed away or left the approach: the next approach starts afresh
                LandingCount = 0;
                DogFightGame.ThePlayer.OnFinalApproach = false;
            }
        }


        /// <summary>
        /// No altitude or delay condition applies here. Inside the sphere, each call that has the
        /// nose up, enough speed, a small heading error and a position on the strip adds to
        /// TakeOffCount. Outside the sphere nothing changes, the count included.
        /// </summary>
        public void ReviewTakeOffConditions()
        {           

            if (ApproachSphere.Contains(DogFightGame.ThePlayer.Position) == ContainmentType.Contains)
            {
                // Uses the same offset rotation and heading error as ReviewLandingConditions and
                // overwrites the same shared fields.
                ABaseHVector = new Vector2(Position.X, Position.Z);
                PlayerHVector = new Vector2(DogFightGame.ThePlayer.Position.X, -DogFightGame.ThePlayer.Position.Z);

                ApproachVector = Vector2.Subtract(ABaseHVector, PlayerHVector);

                Sx = ApproachVector.X * Math.Cos(Orientation) + ApproachVector.Y * Math.Sin(Orientation);
                Sy = ApproachVector.X * Math.Sin(Orientation) - ApproachVector.Y * Math.Cos(Orientation);

                DeltaHeading = DogFightGame.ThePlayer.Heading - Orientation + Math.PI;

                if (DeltaHeading < -Math.PI)
                {
                    DeltaHeading = DeltaHeading + (2 * Math.PI);
                }

                if (DeltaHeading > Math.PI)
                {
                    DeltaHeading = DeltaHeading - (2 * Math.PI);
                }

                DeltaHeading = Math.Abs(DeltaHeading);


                if (DogFightGame.TheGameDifficulty == GameDifficulty.Easy)
                {
                    // Easy requires pitch above 0, speed above 0.25, heading error below 0.325,
                    // |Sx| below 3 and Sy from 0 to 40, with an unbroken streak.
                    if(DogFightGame.ThePlayer.Pitch > 0 && DogFightGame.ThePlayer.Speed > 0.25
                        && DeltaHeading < 0.325)
                    {

                        if (Sx > -3 && Sx < 3 && Sy > 0 && Sy < 40)
                        {
                            TakeOffCount++;
                        }
                        else
                        {
                            TakeOffCount = 0;
                        }
                        
                    }
                    else
                    {
                        TakeOffCount = 0;
                    }

                    // Leaving the strip crashes the player on any call inside the sphere, whatever
                    // the count. On Easy that means Sx below -3.25 or above 3, or Sy below -2 or
                    // above 40; for example, Sx 3.1 crashes.
                    if (Sx < -3.25 || Sx > 3 || Sy < -2 || Sy > 40)
                    {
                        DogFightGame.ThePlayer.SetCrashed();
                    }

                        // After 51 consecutive qualifying calls the player is airborne at
                        // reference speed 5.0 and the launch sound plays if sounds are on.
                        // FlyingDelay 250 then keeps ReviewLandingConditions from grounding the
                        // player at once.
                        if (TakeOffCount > 50)
                        {
                            DogFightGame.ThePlayer.ThePlayerStatus = PlayerStatus.InFlight;
                            DogFightGame.ThePlayer.OnFinalApproach = false;
                            if (DogFightGame.SoundsEnabled) LaunchSound.Play();

                            DogFightGame.ThePlayer.SetReferenceSpeed(5.0);

                            TakeOffCount = 0;
                            FlyingDelay = 250;
                        }

                }
               
                // Medium requires pitch above 0.075, speed above 0.5, heading error below 0.275,
                // |Sx| below 2.25 and Sy from 0 to 30, and goes airborne after 61 calls. It
                // crashes outside Sx -3 to 2.5 or Sy 0 to 30.
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Medium)
                {
                    if (DogFightGame.ThePlayer.Pitch > 0.075 && DogFightGame.ThePlayer.Speed > 0.5
                        && DeltaHeading < 0.275)
                    {

                        if (Sx > -2.25 && Sx < 2.25 && Sy > 0 && Sy < 30)
                        {
                            TakeOffCount++;
                        }
                        else
                        {
                            TakeOffCount = 0;
                        }

                    }
                    else
                    {
                        TakeOffCount = 0;
                    }

                    if (Sx < -3 || Sx > 2.5 || Sy < 0 || Sy > 30)
                    {
                        DogFightGame.ThePlayer.SetCrashed();
                    }

                        if (TakeOffCount > 60)
                        {
                            DogFightGame.ThePlayer.ThePlayerStatus = PlayerStatus.InFlight;
                            DogFightGame.ThePlayer.OnFinalApproach = false;
                            if (DogFightGame.SoundsEnabled) LaunchSound.Play();

                            DogFightGame.ThePlayer.SetReferenceSpeed(5.0);

                            TakeOffCount = 0;
                            FlyingDelay = 250;
                        }

                }


                // Hard requires pitch above 0.1, speed above 0.75, heading error below 0.25, |Sx|
                // below 2 and Sy from 0 to 25, and goes airborne after 76 calls. It crashes
                // outside Sx -3 to 2 or Sy 0 to 25.
                if (DogFightGame.TheGameDifficulty == GameDifficulty.Hard)
                {
                    if (DogFightGame.ThePlayer.Pitch > 0.1 && DogFightGame.ThePlayer.Speed > 0.75
                        && DeltaHeading < 0.25)
                    {

                        if (Sx > -2 && Sx < 2 && Sy > 0 && Sy < 25)
                        {
                            TakeOffCount++;
                        }
                        else
                        {
                            TakeOffCount = 0;
                        }

                    }
                    else
                    {
                        TakeOffCount = 0;
                    }

                    if (Sx < -3 || Sx > 2 || Sy < 0 || Sy > 25)
                    {
                        DogFightGame.ThePlayer.SetCrashed();
                    }

                        if (TakeOffCount > 75)
                        {
                            DogFightGame.ThePlayer.ThePlayerStatus = PlayerStatus.InFlight;
                            DogFightGame.ThePlayer.OnFinalApproach = false;
                            if (DogFightGame.SoundsEnabled) LaunchSound.Play();

                            DogFightGame.ThePlayer.SetReferenceSpeed(5.0);

                            TakeOffCount = 0;
                            FlyingDelay = 250;
                        }

                }

            }
        }

        /// <summary>
        /// LOSInView holds whatever the last CheckVisibility left, so drawing follows that call's
        /// result.
        /// </summary>
        public void DrawAirBase(Matrix CameraViewMatrix, Vector3 TheCameraPosition, Matrix TheViewProjection)
        {
            if (LOSInView)
            {
                Matrix TheWorldScaleMatrix;


                // Each vertex goes through its bone transform, the x20 scale, the turn by
                // Orientation about Y and then the translation. XNA applies the product from left
                // to right; the X and Z rotations of 0 are identity.
                TheWorldScaleMatrix = Matrix.Identity * Matrix.CreateScale(20f);

                Matrix BaseRtMatrix =  Matrix.CreateRotationX(0f) * Matrix.CreateRotationY((float)Orientation)
                                        * Matrix.CreateRotationZ(0f);

                foreach (ModelMesh Mesh in AirBaseModel.Meshes)
                {

                    foreach (BasicEffect effect in Mesh.Effects)
                    {
                        effect.World = AirBaseTransforms[Mesh.ParentBone.Index] * TheWorldScaleMatrix * BaseRtMatrix * Matrix.CreateTranslation(LocalAirbaseTranslation);
                        effect.View = CameraViewMatrix;
                        effect.Projection = TheViewProjection;
                        effect.FogEnabled = false;

                        // The environment checks are separate ifs. Any setting a branch does not
                        // assign keeps what the effect held from earlier draws, because
                        // BasicEffect keeps its state.
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Daylight)
                        {
                            effect.EnableDefaultLighting();
                        }

                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Twilight)
                        {
                            effect.DiffuseColor = new Vector3(0.125f, 0.125f, 0.125f);
                        }

                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Night)
                        {
                            effect.DiffuseColor = new Vector3(0.08f, 0.08f, 0.08f);
                        }

                        // Fog starts at 20 units from the camera and is complete at 22.5, so
                        // beyond that the base shows only the fog colour.
                        if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
                        {
                            effect.EnableDefaultLighting();
                            effect.FogEnabled = true;
                            effect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);
                            effect.FogStart = 20.0f;
                            effect.FogEnd = 22.5f;
                        }

                    }

                    Mesh.Draw();
                }

                //the runway lights

                if (DogFightGame.TheEnvironment != EnvironmentalConditions.Daylight)
                {
                    // Lights are drawn only when it is not Daylight, with the base's world matrix
                    // and default lighting. Their bone indices look up AirBaseTransforms, not
                    // their own transforms.
                    foreach (ModelMesh Mesh in RunwayLights.Meshes)
                    {

                        foreach (BasicEffect effect in Mesh.Effects)
                        {
                            effect.World = AirBaseTransforms[Mesh.ParentBone.Index] * TheWorldScaleMatrix * BaseRtMatrix * Matrix.CreateTranslation(LocalAirbaseTranslation);
                            effect.View = CameraViewMatrix;
                            effect.Projection = TheViewProjection;
                            effect.FogEnabled = false;
                            effect.EnableDefaultLighting();

                            if (DogFightGame.TheEnvironment == EnvironmentalConditions.Foggy)
                            {
                                effect.FogEnabled = true;
                                effect.FogColor = new Vector3(0.9f, 0.9f, 0.9f);
                                // Fog for the lights runs from 90 to 92.5, so they stay visible
                                // well past the 22.5 at which the base fades out.
                                effect.FogStart = 90.0f;
                                effect.FogEnd = 92.5f;
                            }

                        }

                        Mesh.Draw();
                    }
                }
            }
        }
        #endregion

    }
}
