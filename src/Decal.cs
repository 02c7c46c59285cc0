using Microsoft.Xna.Framework;

namespace Assypeli
{
    /// <summary>
    /// One frame of the decal sheet (textures\levels\decals), as the editor places it and the
    /// level draws it.
    /// </summary>
    public class Decal
    {
        public Rectangle Frame;
        public Vector2 Position;
        public float Scale;
        public Color Color;
        public float Rotation;

        public Decal(Rectangle pFrame, Vector2 pPosition, float pScale, Color pColor, float pRotation)
        {
            Frame = pFrame;
            Position = pPosition;
            Scale = pScale;
            Color = pColor;
            Rotation = pRotation;
        }
    }
}
