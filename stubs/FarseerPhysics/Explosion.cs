// Stand-in for Farseer Physics' Explosion helper: pushes bodies away from a point.
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.PhysicsLogic
{
    public class Explosion
    {
        private World world;

        public Explosion(World world)
        {
            this.world = world;
        }

        /// <summary>
        /// Gives every body with a fixture within pRadius an impulse away from pPos of up to
        /// pMaxForce, falling off linearly with distance. Returns the fixtures reached and the
        /// impulse their body got.
        /// </summary>
        public Dictionary<Fixture, Vector2> Activate(Vector2 pPos, float pRadius, float pMaxForce)
        {
            var result = new Dictionary<Fixture, Vector2>();
            return result;
        }
    }
}
