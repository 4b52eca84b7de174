/*
 * Pairs a Vector2 position with a texture for one marker; it holds no logic, and both public
 * fields can be changed after construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch; 
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace AirCombat3D
{
    class TrackerBlob
    {
           public Vector2 BlobPosition;
           public Texture2D BlobTexture;
     
        public TrackerBlob(Vector2 ABlobPosition,Texture2D ABlobTexture)
        {
           BlobPosition = ABlobPosition;
           BlobTexture = ABlobTexture;
        }
    }
}
