/*
 * Turns raw accelerometer readings into pitch and roll angles. SmoothRawOrientation low-pass
 * filters each reading, derives pitch and then roll from the filtered vector, and clamps both
 * angles. It records the pitch of the first ten samples into InitialPitch. ReSettle clears the
 * filter and that counter so the next ten samples capture InitialPitch again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AirCombat3D
{
    class PlayerGyro
    {     
        private Vector3 SmoothAccelVector;
        private Vector3 PitchAdjustedXYZ;
        private int AccelIntCount;
        public double Pitch;
        public double Roll;
        public double InitialPitch;


        public PlayerGyro()
        {
            SmoothAccelVector = Vector3.Zero;
            AccelIntCount = 0;
            InitialPitch = 0.7853;  //45 Degrees
        }


        public void SmoothRawOrientation(Vector3 RawSensorValues)
        {
            // The smoothed vector settles at -0.1 times a steady reading, because 0.005 / (1 -
            // 0.95) = 0.1. The scale does not matter, since only Atan2 ratios are used.
            SmoothAccelVector = (-0.0050000004f * RawSensorValues) + (0.95f * SmoothAccelVector);

            Pitch = -Math.Atan2(SmoothAccelVector.X, -SmoothAccelVector.Z);

            if (Pitch > 1.40)
            {
                Pitch = 1.40;
            }

            if (Pitch < 0.20)
            {
                Pitch = 0.20;
            }

            // InitialPitch ends up holding the pitch of the tenth sample after construction or
            // ReSettle.
            if (AccelIntCount < 10)
            {
                InitialPitch = Pitch;
                AccelIntCount++;
            }

            // Roll is computed from the vector rotated about Y by the clamped pitch, and then
            // limited to ±0.75 radians.
            PitchAdjustedXYZ = Vector3.Transform(SmoothAccelVector, Matrix.CreateRotationY((float)Pitch));

            Roll = Math.Atan2(PitchAdjustedXYZ.Y, -PitchAdjustedXYZ.X);

            if (Roll > 0.75)
            {
                Roll = 0.75;
            }

            if (Roll < -0.75)
            {
                Roll = -0.75;
            }
        }

        public void ReSettle()
       {
            SmoothAccelVector = Vector3.Zero;
            AccelIntCount = 0;
       }

    }
}
