using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AirCombat3D.Explosions;

namespace AirCombat3D
{
    //The player's weapons: a few rockets that hit after a short flight, then the machine gun that hits at once
    public class WeaponSystem
    {
        public const int MaxRockets = 6;
        public const int RocketFlightTime = 30;      //Frames from launch to hit
        public WeaponType TheCurrentWeapon;
        public int RocketFireCount;                  //Counts down while a rocket flies, 0 when it hits, -1 when none flies
        public int NbrRockets;
        Texture2D RocketTXT;
        SpriteFont CountFont;
        SoundEffect MachineGunSound;
        SoundEffect RocketSound;

        public WeaponSystem()
        {
            NbrRockets = 0;
            RocketFireCount = -1;
            TheCurrentWeapon = WeaponType.MachineGun;
        }

        public void Load(ContentManager TheContentMgr)
        {
            RocketTXT = TheContentMgr.Load<Texture2D>("Textures\\RocketIcon");
            CountFont = TheContentMgr.Load<SpriteFont>("Fonts\\PlayerHUDFont");
            MachineGunSound = TheContentMgr.Load<SoundEffect>("Sounds\\MachineGun");
            RocketSound = TheContentMgr.Load<SoundEffect>("Sounds\\Rocket");
        }

        public void ReplenishRockets()
        {
            NbrRockets = MaxRockets;
            // The weapon switches to Rocket at once unless a rocket is still flying.
            ReviewTargetCount();
        }

        //The Fire button: launch a rocket while any are left, else fire the gun; nothing while a rocket is still flying
        public void FireButton()
        {
            if (RocketFireCount > 0)
            {
                return;
            }
            if (NbrRockets > 0)
            {
                NbrRockets--;
                TheCurrentWeapon = WeaponType.Rocket;
                // The rocket hits when this counts down to 0, RocketFlightTime frames later.
                RocketFireCount = RocketFlightTime;
                if (DogFightGame.SoundsEnabled) RocketSound.Play();
            }
            else
            {
                TheCurrentWeapon = WeaponType.MachineGun;
                if (DogFightGame.SoundsEnabled) MachineGunSound.Play();
            }
        }

        //Every frame: the flying rocket counts down to its hit; the frame after the hit it is gone
        public void UpdateWeaponsSystem()
        {
            // Going from 30 to 0 takes 30 frames; the next frame sets -1. While the count is at 0,
            // FireButton already accepts a new shot.
            if (RocketFireCount > 0)
            {
                RocketFireCount--;
            }
            else if (RocketFireCount == 0)
            {
                RocketFireCount = -1;
                ReviewTargetCount();
            }
        }

        //While no rocket flies, the weapon for the next target is a rocket if any are left (longer range), else the gun
        public void ReviewTargetCount()
        {
            // While a rocket flies, TheCurrentWeapon stays Rocket until its hit is handled.
            if (RocketFireCount < 0)
            {
                TheCurrentWeapon = (NbrRockets > 0) ? WeaponType.Rocket : WeaponType.MachineGun;
            }
        }

        public void DrawRocketsAndCount(SpriteBatch ThespriteBatch)
        {
            for (int Ctr = 0; Ctr < NbrRockets; Ctr++)
            {
                // Icons go in a row from x = 210, each spaced its width plus 8 pixels.
                ThespriteBatch.Draw(RocketTXT, new Vector2(210 + Ctr * (RocketTXT.Width + 8), 650), Color.White);
            }
            ThespriteBatch.DrawString(CountFont, NbrRockets.ToString(), new Vector2(170, 660), Color.OrangeRed);
        }
    }
}
