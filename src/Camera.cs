/*
 * Holds the camera's view and a fixed perspective projection for rendering, and rebuilds only the
 * view on each Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AirCombat3D
{
    class Camera
    {
        #region Fields / Variables
        
        public Vector3 TheCameraPosition;
        public Matrix TheViewProjection;
        public Matrix TheCameraView;
        public Vector3 CameraUp;

        #endregion

        #region Construction
        public Camera(float TheAspectRatio)
        {
            
            TheCameraPosition = new Vector3(0f, 0f, 0f);
            // 45° vertical field of view, near plane 1 and far plane 10000. Anything closer than 1
            // or beyond 10000 units is clipped.
            TheViewProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), TheAspectRatio, 1f, 10000f);
            TheCameraView = Matrix.CreateLookAt(TheCameraPosition, Vector3.Zero, Vector3.Up);
            CameraUp = Vector3.Up;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A rolled up vector tilts the view about the line of sight, and CameraUp keeps that
        /// vector in a public field.
        /// </summary>
        public void Update(Vector3 NewCameraPosition, Vector3 Target, Vector3 RolledCameraUp)
        {           
            TheCameraPosition = NewCameraPosition;
            CameraUp = RolledCameraUp;
            TheCameraView = Matrix.CreateLookAt(TheCameraPosition, Target, RolledCameraUp);
        }
        #endregion
    }
}
