/*
 * Shows a help screen: a background stretched over the display and a text overlay drawn at a
 * vertical offset that ScrollPage keeps between -1250 and 0.
 */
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
    class HelpPage
    {
        // ************BackGround textures**********************
        Texture2D HelpPageBackGround;
        Texture2D HelpPageOverlay;
        float ListPagePosition;    


        public HelpPage()
        {
            ListPagePosition = 0.0f;
        }

        public void Load( ContentManager TheContentMgr)
        {
            HelpPageBackGround = TheContentMgr.Load<Texture2D>(@"Screens\BackGround");
            HelpPageOverlay = TheContentMgr.Load<Texture2D>(@"Screens\HelpText3");
        }

        public void ScrollPage(float DeltaVert)
        {
            // A step that would pass either limit snaps the offset to that limit, so the offset
            // never leaves the range; a sum exactly at a limit takes the normal branch.
            if (ListPagePosition + DeltaVert < -1250.0f)
            {
                ListPagePosition = -1250.0f;
            }
            else
            {
                if (ListPagePosition + DeltaVert > 0.0f)
                {
                    ListPagePosition = 0.0f;
                }
                else	// not reached the start or the end so scroll normally.
                {
                    ListPagePosition = ListPagePosition + DeltaVert;
                }
            }
         }

        public void Display(SpriteBatch ThespriteBatch)
        {
            ThespriteBatch.Draw(HelpPageBackGround, new Rectangle(0, 0, DogFightGame.DisplayWidth,DogFightGame.DisplayHeight), Color.White); 
            // The overlay's top-left corner moves up by the offset, so 0 puts its top edge at the
            // top of the display.
            ThespriteBatch.Draw(HelpPageOverlay, new Vector2(0, ListPagePosition), Color.White); 
        }
    }
}
