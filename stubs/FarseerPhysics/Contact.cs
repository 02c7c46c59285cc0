// Stand-in for Farseer Physics' Contact: a touching pair of fixtures, handed to OnCollision.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        internal Manifold Manifold;
        internal bool Seen;
        internal float Friction, Restitution;
        internal Vector2[] RA = new Vector2[2], RB = new Vector2[2];
        internal float[] NormalMass = new float[2], TangentMass = new float[2], Bias = new float[2];
        internal float[] NormalImpulse = new float[2], TangentImpulse = new float[2];

        internal Fixture FixtureA { get; set; }
        internal Fixture FixtureB { get; set; }
        /// <summary>
        /// False when a handler refused the contact or a fixture is a sensor: no response until
        /// the two part.
        /// </summary>
        internal bool Enabled { get; set; }
    }
}
