/*
 * Turns touches on an on-screen slider into a speed setting. UpdateThrottle derives Throttle from
 * the touch's Y and moves the slider image, Display draws both textures, and Load must run before
 * either.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch; 
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace AirCombat3D
{
    public class ThrottleControl
    {

        public double SetSpeed;
        public double Throttle;

        private Rectangle ThrottleBaseRect;
        private Texture2D ThrottleBaseTXT;
        private Texture2D ThrottleBaseSlide;
        private Vector2 ThrottlePos;      


        public ThrottleControl()
        {
            SetSpeed = 0;
            Throttle = 0;
        }
                
        public void ResetThrottle()
        {
            SetSpeed = 0;
            Throttle = 0;
        }
        
        public void Load(ContentManager TheContentMgr, GraphicsDevice TheGraphicsDevice)
        {
            ThrottleBaseTXT = TheContentMgr.Load<Texture2D>("Textures\\ThrottleBase");
            ThrottleBaseSlide = TheContentMgr.Load<Texture2D>("Textures\\ThrottleSlider");
            // The base sits at (1100, 200) at its texture's size, and touches are tested against
            // this rectangle.
            ThrottleBaseRect = new Rectangle(1100, 200, ThrottleBaseTXT.Width, ThrottleBaseTXT.Height);
            ThrottlePos = new Vector2(1075, 475);
        }

        public double UpdateThrottle(int TouchX, int TouchY)
        {
              if (ThrottleBaseRect.Contains(TouchX, TouchY))
                 {
                     // Draws the slider image 25 pixels above the touch point.
                     ThrottlePos.Y = TouchY - 25;

                     // Example: TouchY 300 gives (500-300)*0.02 = 4.0, and TouchY 449 gives 1.02.
                     // A touch exactly at 200 or 450 leaves Throttle unchanged.
                     if ((TouchY > 200) && (TouchY < 450))
                         Throttle = (500 - TouchY) * 0.02;
                      if (TouchY > 450)
                         Throttle = 1;
                 }
              
              // Runs even for touches outside the base, so the clamp to 1..6 and the grounded
              // factor of 0.2, which gives 0.2..1.2, apply on every call.
              SetSpeed = Throttle * 1.0;
              if (SetSpeed > 6)
                  SetSpeed = 6;

              if (SetSpeed < 1)
                  SetSpeed = 1;
              if (DogFightGame.ThePlayer.ThePlayerStatus == PlayerStatus.AirstripGrounded)
                  SetSpeed *= 0.2;
              
              return SetSpeed;
        }
       
        public void Display(SpriteBatch ThespriteBatch)
        {
           ThespriteBatch.Draw(ThrottleBaseTXT, ThrottleBaseRect, Color.White);
           ThespriteBatch.Draw(ThrottleBaseSlide, ThrottlePos, Color.White);
        }
    
    }
}
