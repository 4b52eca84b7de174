using System.Collections.Generic;
using System.Linq;
using System.Text;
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
    /// <summary>
    /// Draws the centre cursor, horizon marker, altitude, speed and enemy health bar for the
    /// current CursorState.
    /// </summary>
    public class HUD_Display
    {
        // Centre of the display.
        int YCenter = DogFightGame.DisplayHeight / 2;
        /// <summary>
        /// Read when the HUD is constructed, so the display size must be set before that.
        /// </summary>
        int XCenter = DogFightGame.DisplayWidth / 2;

        // Rectangle for the Aircraft HUD Cursor. Centered. A Constant Aircraft Image is also located here.
        Rectangle HUDCursorRect;
        Rectangle HUDACIconRect;

        // Rectangle for the Enemy Health HUD Cursor. This one is displayed above the Aircrafts.
        Rectangle HUDHealthBorderRect;
        Rectangle HealthBarRect;

        // Flying HUD set. Cursor and Horizon Marker.
        Texture2D FlyingCursorTXT;
        Texture2D FlyingIconTXT;

        // Engage HUD set. Cursor and enemy health bar.
        Texture2D EngageCursorTXT;
        Texture2D HUDHealthBorderTXT;
        Texture2D WhiteTXT;

        // Surface/Ground HUD.
        Texture2D GroundedCursorTXT;
        Texture2D GroundIconTXT; // Horizon Marker

        // Font used for the HUD text.
        SpriteFont HUDFont;

        // Strings for Altitude and Velocity.
        StringBuilder AltString;
        StringBuilder SpeedString;
        Vector2 AltStrLocation;
        Vector2 SpdStrLocation;

        // Horizon Marker(moving Aircraft icon) location.
        int PitchDisplOffset;
        float IConRot;
        Vector2 IConCentre;
        Vector2 IConOrigin;

        // What displaying at this time.
        CursorState TheCursorState;

        int HUDEnemyHealth;

        public HUD_Display()
        {
            // Starts in Grounded. Only a Set call changes the state.
            TheCursorState = CursorState.Grounded;

            // Pixel offsets from the centre: altitude 65 below, speed 120 above.
            AltStrLocation = new Vector2(XCenter-25, YCenter + 65); 
            AltString = new StringBuilder(10);
            // Placeholder until the first Update rebuilds both strings.
            AltString.Append(" ft");

            SpdStrLocation = new Vector2(XCenter-25, YCenter - 120); 
            SpeedString = new StringBuilder(6);
            SpeedString.Append(" kts");       
        }

        public void Load(ContentManager TheContentMgr)
        {  
            // Load
            FlyingCursorTXT = TheContentMgr.Load<Texture2D>(@"Textures\FlyingCursor");
            FlyingIconTXT = TheContentMgr.Load<Texture2D>(@"Textures\AC_Icon");
            EngageCursorTXT = TheContentMgr.Load<Texture2D>(@"Textures\EngageCursors");
            HUDHealthBorderTXT = TheContentMgr.Load<Texture2D>(@"Textures\HUDHealth");
            WhiteTXT = TheContentMgr.Load<Texture2D>(@"Textures\White");
            GroundedCursorTXT = TheContentMgr.Load<Texture2D>(@"Textures\GroundCursor");
            GroundIconTXT = TheContentMgr.Load<Texture2D>(@"Textures\GroundIcon");

            // Aircraft cursor canter Centre of DIsplay
            // Centred
            HUDCursorRect = new Rectangle((XCenter - (FlyingCursorTXT.Width / 2)), (YCenter - (FlyingCursorTXT.Height / 2)), FlyingCursorTXT.Width, FlyingCursorTXT.Height);

            // Horizon indicator rectangle
            PitchDisplOffset = YCenter - (FlyingIconTXT.Height / 2);
            HUDACIconRect = new Rectangle((XCenter - (FlyingIconTXT.Width / 2)), PitchDisplOffset, FlyingIconTXT.Width, FlyingIconTXT.Height);
            IConRot = 0.0f;
            IConCentre = new Vector2(XCenter, YCenter);
            // Centre origin, so the marker rotates about its middle at IConCentre.
            IConOrigin = new Vector2(FlyingIconTXT.Width / 2, FlyingIconTXT.Height / 2);

            // healthbar position relative to screen dimensions.
            HUDHealthBorderRect = new Rectangle((DogFightGame.DisplayWidth /2 )+50, (DogFightGame.DisplayHeight / 2) - 75, 52, 12); // HUD backdrop
            // The bar sits 1 pixel inside the 52x12 border. Its 50-pixel width equals full health
            // of 50, one pixel per point.
            HealthBarRect = new Rectangle((DogFightGame.DisplayWidth /2 )+51, (DogFightGame.DisplayHeight / 2) - 74, 50, 10); // the bar
            // Matches a site's starting Health.
            HUDEnemyHealth = 50;

            HUDFont = TheContentMgr.Load<SpriteFont>(@"Fonts\PlayerHUDFont");
        }

        /////////////////////////////////////////
        // Update/progress the Pitch roll and heading,
        /////////////////////////////////////////
        public void Update(double UpPitch, double UpRoll, double UpHeading)
        {

            // calc rotation of horizon marker and pitch.
            IConCentre.Y = YCenter - (int)(250 * UpPitch);
            // Negated so the marker counter-rotates against the roll, as a horizon does.
            IConRot = -(float)UpRoll;

            // Update altitude and velocity
            AltString.Remove(0, AltString.Length); // Load AltString.
            // Altitude scaled by 25 and truncated. For example, 40.3 shows "1007 ft".
            AltString.Append((int)(DogFightGame.ThePlayer.Altitude * 25));
            AltString.Append(" ft");

            SpeedString.Remove(0, SpeedString.Length); // But a convert to int on it first and clean.
            // Speed scaled by 50 and truncated. For example, 3.02 shows "151 kts".
            int ThisSpeed = (int)(DogFightGame.ThePlayer.Speed * 50);
            SpeedString.Append(ThisSpeed);
            SpeedString.Append(" kts");
        }

        /// <summary>
        /// Expects 0 to 50. A larger value draws past the border, and a negative one gives a
        /// negative width.
        /// </summary>
        public void UpdateEnemyHealthBar(int EnemyHealth)
        {
            HUDEnemyHealth = EnemyHealth;
            HealthBarRect.Width = HUDEnemyHealth;
        }

   
       //////////////////////////////
       // Change the HUD display.
       //////////////////////////////
        public void SetFriend()
        {
            // Display has no Friend branch, so in this state only the speed text is drawn.
            TheCursorState = CursorState.Friend;
        }
           
        
        public void SetEngage()
        {
            TheCursorState = CursorState.Engage;
        }

        public void SetFlying()
        {
            TheCursorState = CursorState.Flying;
        }

        public void SetGrounded()
        {
            TheCursorState = CursorState.Grounded;
        }


        // Dislay the HUD based on the Cursor type
        public void Display(SpriteBatch ThespriteBatch)
        {
            //HUD for engaging an enemy
            if (TheCursorState == CursorState.Engage)
            {
                ThespriteBatch.Draw(EngageCursorTXT, HUDCursorRect, Color.White); // HUD Cursor 
                ThespriteBatch.Draw(HUDHealthBorderTXT, HUDHealthBorderRect, Color.White); // HUD helth backdrop 
                // 25 or more is green, 13 to 24 orange, 12 or less red: about half and a quarter
                // of full health.
                if (HUDEnemyHealth >= 25)
                {
                    ThespriteBatch.Draw(WhiteTXT, HealthBarRect, Color.Green); // HUD Green health
                }
                if ((HUDEnemyHealth > 12) && (HUDEnemyHealth < 25))
                {
                    ThespriteBatch.Draw(WhiteTXT, HealthBarRect, Color.Orange); // HUD orange health
                }
                if (HUDEnemyHealth <= 12)
                {
                    ThespriteBatch.Draw(WhiteTXT, HealthBarRect, Color.Red); // HUD Red health
                }
            }
            //HUD for flying craft
            if (TheCursorState == CursorState.Flying)
            {
                ThespriteBatch.Draw(FlyingCursorTXT, HUDCursorRect, Color.White); // HUD Cursor 
                // Pitch moves the marker 250 pixels per unit. For example, 0.1 raises it 25
                // pixels.
                ThespriteBatch.Draw(FlyingIconTXT, IConCentre, null, Color.White, IConRot, IConOrigin, 1.0f, SpriteEffects.None,0.0f); //  Aircraft image on HUD.
                ThespriteBatch.DrawString(HUDFont, AltString, AltStrLocation, Color.OrangeRed); // HUD:font line
            }
            //HUD for hitting the deck
            if (TheCursorState == CursorState.Grounded)
            {
                ThespriteBatch.Draw(GroundedCursorTXT, HUDCursorRect, Color.White); // HUD Ground cursor 
                ThespriteBatch.Draw(GroundIconTXT, IConCentre, null, Color.White, 0.0f, IConOrigin, 1.0f, SpriteEffects.None,0.0f);
            }

            // Drawn in every state. Altitude shows only while Flying.
            ThespriteBatch.DrawString(HUDFont, SpeedString, SpdStrLocation, Color.OrangeRed); // HUD:font line
        }
    }
}
