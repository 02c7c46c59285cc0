/*
 * Bundles friction, restitution and thickness values and offers three presets. Each preset getter
 * builds a new instance on every access, and Skin and Head carry identical values.
 */
using FarseerPhysics.Dynamics;

namespace Assypeli
{
    public class Material
    {
        public float Friction { get; private set; }
        public float Restitution { get; private set; }
        public float Thickness { get; private set; }

        public Material(float F, float R, float T)
        {
            Friction = F;
            Restitution = R;
            Thickness = T;
        }

        public static Material Basic { get { return new Material(0.8f, 0.38f, 1.1f); } }
        public static Material Skin { get { return new Material(0.98f, 0.5f, 1.25f); } }
        public static Material Head { get { return new Material(0.98f, 0.5f, 1.25f); } }
    }
}
