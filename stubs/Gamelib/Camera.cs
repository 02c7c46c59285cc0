// Stand-in for the Gamelib engine layer's camera, written from the calls in src/.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gamelib
{
    public enum CameraType
    {
        Orthographic,
        FillScreen,
        EDITOR
    }

    /// <summary>
    /// A view into the world. ViewPort is in the 640x360 screen space that the renderer draws twice
    /// as large on the 1280x720 window; Transform.Position.XY is the world point at the centre of
    /// the view and Z the zoom (1 = one world pixel per view pixel).
    /// </summary>
    public class Camera : GameObject
    {
        public Transform Transform { get; private set; }
        public Viewport ViewPort { get; set; }
        public CameraType Type { get; set; }
        private float near, far;

        public Camera(float pFieldOfView, Rectangle pViewPort, float pNear, float pFar)
        {
            Transform = new Transform();
            Transform.Position = new Vector3(0, 0, 1);
            ViewPort = new Viewport(pViewPort);
            near = pNear;
            far = pFar;
        }

        /// <summary>
        /// World to view-pixel transform.
        /// </summary>
        public Matrix View
        {
            get
            {
                return Matrix.CreateTranslation(-Transform.Position.X, -Transform.Position.Y, 0) * Matrix.CreateScale(Transform.Position.Z, Transform.Position.Z, 1) * Matrix.CreateTranslation(ViewPort.Width / 2f, ViewPort.Height / 2f, 0);
            }
        }

        public Matrix Projection
        {
            get { return Matrix.CreateOrthographicOffCenter(0, ViewPort.Width, ViewPort.Height, 0, near, far); }
        }

        /// <summary>
        /// The renderer draws each view straight into its part of the window, so there is no
        /// target of the camera's own to rebuild when the viewport changes.
        /// </summary>
        public void RecreateRenderTarget()
        {
        }
    }
}
