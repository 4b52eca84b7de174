/*
 * Models the local aircraft: its position, attitude, speed and health, along with its health bar
 * and hit and crash sounds. Input arrives through UpdatePitchandRoll and SetReferenceSpeed. Each
 * call to UpdatePlayerPosition advances one step: it moves the aircraft along its heading, follows
 * or clamps to the TerrainGrid height, turns it, periodically eases the speed toward the reference
 * speed, and detects ground crashes. ReturnCameraTarget returns the look point and also refreshes
 * the sight ray used by CheckEnemyInSights, so it must run before a sight check for that check to
 * reflect the current attitude. TakeHit and SetCrashed lower health by amounts scaled by
 * DogFightGame.PlayerCompetency.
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
using Microsoft.Xna.Framework.Media;

namespace AirCombat3D
{
    public class Player
    {
        /// <summary>
        /// Starts at 50. The health bar is Health * 5 pixels wide, so full health draws 250 pixels.
        /// </summary>
        public int Health;
        public PlayerStatus ThePlayerStatus;
        public bool OnFinalApproach;
        /// <summary>
        /// Minimum clearance above the terrain while in flight; dropping below it snaps the
        /// aircraft up and may count as a crash.
        /// </summary>
        private float MinAltitude;
        /// <summary>
        /// World Z is the negation of the TerrainGrid Z, which is why every height lookup passes
        /// -Position.Z.
        /// </summary>
        public Vector3 Position;
        public double Pitch;
        public double Roll;
        public double Heading;
        public double ControlRoll;
        public double Speed;
        public double Altitude;
        /// <summary>
        /// Counts UpdatePlayerPosition calls so that speed and the health bar width are updated
        /// only every 51st call.
        /// </summary>
        private int Speed_Integrator_Count;
        /// <summary>
        /// The target speed set by input. Speed moves toward it gradually in UpdateSpeed, and the
        /// crash test reads this value rather than Speed.
        /// </summary>
        public double ReferenceSpeed;
        /// <summary>
        /// A point three movement steps ahead of the aircraft, used for the map edge test.
        /// </summary>
        public Vector3 ForwardVector;
        private float CurrentTerrainHeight;
        public int CrashCountdown;
        /// <summary>
        /// Refreshed only by ReturnCameraTarget: it starts at the aircraft position and points
        /// along the camera look direction.
        /// </summary>
        private Ray DirectionRay;
        public double RocketRange;
        public double MachineGunRange;
        private Texture2D HealthBorderTXT;
        private Texture2D WhiteTXT;
        private Rectangle HealthBorderR;
        private Rectangle HealthBarRect;
        public WeaponType JustTakenHit;
        private SoundEffect MachineGunSound;
        private SoundEffect RocketSound;
        private SoundEffect CrashSound;

        public Player(Vector3 StartPosition, bool RocketCapable)
        {
            Position = StartPosition;
            // Starts equal to the start position until the first in-flight update computes a point
            // ahead.
            ForwardVector = StartPosition;
            Health = 50;
            ThePlayerStatus = PlayerStatus.AirstripGrounded;
            OnFinalApproach = false;
            Speed = 0.0;
            ReferenceSpeed = 0.0;
            Pitch = 0.0; //initially horizonatal
            Roll = 0.0; //initially horizonatal
            ControlRoll = 0.0;
            Heading = 2.5; //initially an arbitrary value for North
            MinAltitude = 1.0f;
            CurrentTerrainHeight = 10.0f;
            CrashCountdown = 0;
            DirectionRay = new Ray();
            RocketRange = 90.0; 
            MachineGunRange = 50.0; 
            JustTakenHit = WeaponType.None;
        }

        public void Load(ContentManager TheContentMgr)
        {
            WhiteTXT = TheContentMgr.Load<Texture2D>("Textures\\White");
            HealthBorderTXT = TheContentMgr.Load<Texture2D>("Textures\\PlayerHealthBar");
            HealthBorderR = new Rectangle(500, 10, HealthBorderTXT.Width, HealthBorderTXT.Height);
            HealthBarRect = new Rectangle(501, 11, HealthBorderTXT.Width - 2, HealthBorderTXT.Height - 2);
            MachineGunSound = TheContentMgr.Load<SoundEffect>("Sounds\\MachineGun");
            CrashSound = TheContentMgr.Load<SoundEffect>("Sounds\\Crash");
            RocketSound = TheContentMgr.Load<SoundEffect>("Sounds\\Rocket");
        }


        public void ReInitialisePosition(Vector3 NewPosition, double Orientation)
        {
            Position.X = NewPosition.X;
            // Height comes from the grid using the un-negated Z, and the stored Z is then negated
            // into world space.
            Position.Y = TerrainGrid.GetExactHeightAt(NewPosition.X, NewPosition.Z);
            Position.Z = -NewPosition.Z;
            Heading = Orientation;

            // A single wrap of one full turn brings any heading within one extra turn back into
            // the range -PI to PI.
            if (Heading > System.Math.PI)
            {
                Heading -= 2 * System.Math.PI;
            }
            if (Heading < -System.Math.PI)
            {
                Heading += 2 * System.Math.PI;
            }

            // Clears speed, attitude, the speed integrator and the last hit, so the aircraft
            // restarts stationary and level at the new spot.
            Speed = 0.0;
            ReferenceSpeed = 0.0;
            Pitch = 0.0;
            Roll = 0.0;
            ControlRoll = 0.0;
            Speed_Integrator_Count = 0;
            JustTakenHit = WeaponType.None;
        }

        public void UpdatePlayerPosition()
        {
            // Horizontal step per call is 0.065 * Speed along the heading. For example, Speed 10
            // at Heading 0 moves Z by 0.65 and X by 0.
            double Increment_X = 0.065 * Speed * System.Math.Sin(Heading);
            double Increment_Z = 0.065 * Speed * System.Math.Cos(Heading);

            Position.X = Position.X + (float)Increment_X;
            Position.Z = Position.Z + (float)Increment_Z;

            if (ThePlayerStatus == PlayerStatus.InFlight)
            {
                // Altitude is measured before this call's vertical step, so it reflects the height
                // left by the previous call.
                CurrentTerrainHeight = TerrainGrid.GetExactHeightAt(Position.X, -1.0f * Position.Z);
                Altitude = Position.Y - CurrentTerrainHeight;

                //Calculate XNA range change in height y direction
                double Increment_Y = 0.175 * Speed * System.Math.Sin(Pitch);

                // Climb per call is 0.175 * Speed * sin(Pitch). At the largest pitch, PI/6, sin is
                // 0.5, so Speed 10 climbs 0.875.
                Position.Y = Position.Y + (float)Increment_Y;

                //Calculate point to front of player for display module
                ForwardVector.X = Position.X + (float)Increment_X * 3.0f;
                // Each axis of the look-ahead point is three steps ahead, so at higher speed the
                // edge test reacts earlier.
                ForwardVector.Y = Position.Y  + (float)Increment_Y * 3.0f;
                ForwardVector.Z = Position.Z + (float)Increment_Z * 3.0f;

                //Check that player is within maximum altitude
                if (Position.Y > 45.0f)
                {
                    // Clamps the height into the band 0.6 to 45 before the terrain check, which
                    // may still lift it higher.
                    Position.Y = 45.0f;
                }
                if (Position.Y < 0.6f)
                {
                    Position.Y = 0.6f;
                }
                //Check NOTTOO close to map ends
                
                if (ForwardVector.X > 750.0f || ForwardVector.X < -125.0f ||
                    -ForwardVector.Z > 750.0f || -ForwardVector.Z < -125.0f)
                {
                    // If the point ahead leaves the band -125 to 750 on X or on grid Z, both
                    // speeds are zeroed, so the aircraft halts instead of crossing the map edge.
                    ReferenceSpeed = 0.0f;
                    Speed = 0.0f;
                }
                if (Altitude < MinAltitude)
                {
                    // Below minimum altitude the aircraft is placed exactly MinAltitude above the
                    // terrain. It counts as a crash only if the commanded speed exceeds 0.25 and
                    // it is not on final approach, so a slow or approaching aircraft just rides
                    // the ground.
                    Position.Y = CurrentTerrainHeight + MinAltitude;
                    if(ReferenceSpeed > 0.25 && !OnFinalApproach)
                    {
                        SetCrashed();
                    }
                }

            }
            if(ThePlayerStatus == PlayerStatus.AirstripGrounded)
            {
                // On the airstrip the aircraft sits 2 units above the terrain wherever it rolls.
                Position.Y = TerrainGrid.GetExactHeightAt(Position.X, -1.0f * Position.Z) + 2.0f;
            }

 
                // Heading is updated in every state, including on the ground, because it follows
                // ControlRoll rather than the clamped Roll.
                UpdateHeading();

                Speed_Integrator_Count++;
                // The counter must exceed 50, so the first speed update happens on the 51st call
                // and then every 51 calls after that.
                if (Speed_Integrator_Count > 50)
                {
                    UpdateSpeed();
                    Speed_Integrator_Count = 0;
                    // Refreshes the bar width from Health, which also picks up health changes made
                    // elsewhere.
                    HealthBarRect.Width = Health * 5;
                }

            if ( ThePlayerStatus == PlayerStatus.Crashed )
            {
                // Counts calls spent in the Crashed state; nothing in this class resets it.
                CrashCountdown++;
            }
        }

        private void UpdateHeading()
        {
            // Turn rate is ControlRoll * 0.06 radians per call, so ControlRoll 0.5 turns 0.03
            // radians each step. It is followed by the same one-turn wrap as in
            // ReInitialisePosition.
            Heading += ControlRoll * 0.06;
            if (Heading > System.Math.PI)
            {
                Heading -= 2 * System.Math.PI;
            }
            if (Heading < -System.Math.PI)
            {
                Heading += 2 * System.Math.PI;
            }
        }


        public void SetCrashed()
        {
            if (DogFightGame.SoundsEnabled)
            {
                CrashSound.Play();
            }
            // Crash damage is 35 times PlayerCompetency, truncated to an integer. For example, at
            // competency 1.0 a health of 50 drops to 15.
            Health -= (int)(35.0f * DogFightGame.PlayerCompetency);
            if (Health <= 0)
            {
                Health = 0;
            }
            ThePlayerStatus = PlayerStatus.Crashed;
            HealthBarRect.Width = Health * 5;
            ReferenceSpeed = 0.0;
            Speed = 0.0;
            // Puts the wreck MinAltitude above the terrain at its current spot.
            Position.Y = TerrainGrid.GetExactHeightAt(Position.X, -1.0f * Position.Z) + MinAltitude;
            if(DogFightGame.TheMultiPlayerMode == MutliplayerState.PlayingMultiPlayer)
            {
                // In multiplayer play a crash always leaves Health at zero, whatever damage was
                // computed above.
                Health = 0;
            }
        }

        private void UpdateSpeed()
        {
            if (ThePlayerStatus == PlayerStatus.InFlight)
            {
               // A first-order lag: each update closes a fixed fraction of the gap. With a
               // reference of 8 from rest, flight speed goes 2, then 3.5; off flight it goes 6,
               // then 7.5.
               Speed += 0.25 * (ReferenceSpeed - Speed);
            }
            else
            {
               Speed += 0.75 * (ReferenceSpeed - Speed);
            }
        }

        public void SetReferenceSpeed(double SetSpeed)
        {
            ReferenceSpeed = SetSpeed;
        }

        public void UpdatePitchandRoll(double NewPitch, double NewRoll)
        {
            Pitch = NewPitch;
            // Pitch is clamped to ±PI/6 (30 degrees) in every state.
            if (Pitch > (Math.PI / 6.0))
            { Pitch = (Math.PI / 6.0); }
            if (Pitch < -1.0 *(Math.PI / 6.0))
            { Pitch = -1.0 * (Math.PI / 6.0); }

            // ControlRoll keeps the raw, unclamped input, and it drives turning even on the
            // ground.
            ControlRoll = NewRoll;

            if (ThePlayerStatus == PlayerStatus.InFlight)
            {
                // The visual Roll follows input only in flight; otherwise it keeps its last value.
                // It is then limited to ±PI/4.
                Roll = NewRoll;
            }

            if (Roll > (Math.PI / 4.0))
            { Roll = (Math.PI / 4.0); }
            if (Roll < -1.0 * (Math.PI / 4.0))
            { Roll = -1.0 * (Math.PI / 4.0); }
        }

        public Vector3 ReturnCameraTarget()
        {
            // The look point is Position plus RtnDelta. For example, at Pitch 0 and Heading 0 it
            // lies 15 units ahead along +Z.
            Vector3 DeltaTo = RtnDelta();

            Vector3 CameraTarget;

            CameraTarget.X = Position.X + DeltaTo.X;
            CameraTarget.Y = Position.Y + DeltaTo.Y;
            CameraTarget.Z = Position.Z + DeltaTo.Z;

            // This side effect sets the ray that CheckEnemyInSights reads. The delta always has a
            // horizontal length of 15, so the vector being normalized is never zero.
            DirectionRay.Position = Position;
            DirectionRay.Direction = Vector3.Normalize(DeltaTo);

            return CameraTarget;
            
        }

        private Vector3 RtnDelta()
        {
            // The vertical reach uses a scale of 25 while the horizontal reach uses 15, and the
            // horizontal part is not shortened by pitch.
            double DY = 25.0 * Math.Sin(Pitch);
            double DX = 15.0 * Math.Sin(Heading);
            double DZ = 15.0 * Math.Cos(Heading);

            return new Vector3((float)DX, (float)DY, (float)DZ);
        }

        public Vector3 ReturnCameraUp()
        {
            Vector3 CameraUp;
            if (ThePlayerStatus == PlayerStatus.InFlight)
            {
                // In flight the up vector is tilted by heading, pitch and negated roll, so the
                // camera banks with the aircraft; on the ground it stays world up.
                CameraUp = Vector3.Transform(Vector3.Up, Matrix.CreateFromYawPitchRoll((float)Heading, (float)Pitch, -(float)Roll));
            }
            else
            {
                CameraUp = Vector3.Up;
            }
            return CameraUp;
        }

        public bool CheckEnemyInSights(BoundingSphere AnObjectBoundingSphere)
        {
            bool EnemyInSights = false;
            // Intersects returns the distance along the ray to the sphere, or null when the ray
            // misses it.
            float? Result = DirectionRay.Intersects(AnObjectBoundingSphere);
            if (Result != null)
            {
                // Rockets reach 90 units; any other current weapon uses the 50-unit machine gun
                // range.
                if (DogFightGame.TheWeaponSystem.TheCurrentWeapon == WeaponType.Rocket)
                {
                    if (Result < RocketRange && Result != null)
                    {
                        EnemyInSights = true;
                    }
                }
                else
                {
                    if (Result < MachineGunRange && Result != null)
                    {
                        EnemyInSights = true;
                    }
                }

            }
            return EnemyInSights;
        }

        public void TakeHit(WeaponType HitByWeapon)
        {
            // Hits count only while in flight and only for a real weapon, so a grounded or crashed
            // aircraft takes no damage here.
            if (HitByWeapon != WeaponType.None && ThePlayerStatus == PlayerStatus.InFlight)
            {
                // Base damage times PlayerCompetency, truncated. For example, a multiplayer rocket
                // hit (12) at competency 1.5 takes 18, leaving a health of 50 at 32.
                int DamageInflicted = (int)(CheckOwnDamage(HitByWeapon) * DogFightGame.PlayerCompetency);

                Health = Health - DamageInflicted;
                if (Health <= 0)
                {
                    Health = 0;
                }
                HealthBarRect.Width = Health * 5;

                if (DogFightGame.SoundsEnabled)
                {
                    if (HitByWeapon == WeaponType.MachineGun)
                    {
                        MachineGunSound.Play();
                    }
                    if (HitByWeapon == WeaponType.Rocket)
                    {
                        RocketSound.Play();
                    }
                }

                // Records the weapon for readers of JustTakenHit; ReInitialisePosition clears it
                // back to None.
                JustTakenHit = HitByWeapon;
            }
        }

        private int CheckOwnDamage(WeaponType HitByWeapon)
        {
            int DamageReceived = 0;

            if (HitByWeapon == WeaponType.MachineGun)
            {
                DamageReceived = 4;
            }

            if (HitByWeapon == WeaponType.Rocket)
            {
                DamageReceived = 8;
            }

            // Multiplayer play overrides the base values of 4 and 8 with 6 and 12; other weapon
            // types stay at 0.
            if (DogFightGame.TheMultiPlayerMode == MutliplayerState.PlayingMultiPlayer)
            {
                if (HitByWeapon == WeaponType.MachineGun)
                {
                    DamageReceived = 6;
                }

                if (HitByWeapon == WeaponType.Rocket)
                {
                    DamageReceived = 12;
                }
            }
            return DamageReceived;
        }

        public void DisplayPlayerStuff(SpriteBatch ThespriteBatch)
        {
            // The bar sits inside the border drawn at (500, 10), inset by one pixel on each side.
            ThespriteBatch.Draw(HealthBorderTXT, HealthBorderR, Color.White);

            // The three tests cover every health value exactly once: green from 25 up, orange from
            // 13 to 24, and red at 12 or below.
            if (Health >= 25)
            {
                ThespriteBatch.Draw(WhiteTXT, HealthBarRect, Color.Green);
            }

            if (Health > 12 && Health < 25)
            {
                ThespriteBatch.Draw(WhiteTXT, HealthBarRect, Color.Orange);
            }

            if (Health <= 12)
            {
                ThespriteBatch.Draw(WhiteTXT, HealthBarRect, Color.Red);
            }
        }

    }

}
