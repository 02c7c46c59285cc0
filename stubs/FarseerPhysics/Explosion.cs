// Stand-in for Farseer Physics' Explosion helper: pushes bodies away from a point.
using System;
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
        /// Gives every body with a fixture within radius an impulse away from pos: maxForce at the
        /// centre, falling off linearly to 0 at the radius. Returns each fixture reached with the
        /// impulse its body got.
        /// </summary>
        public Dictionary<Fixture, Vector2> Activate(Vector2 pos, float radius, float maxForce)
        {
            var result = new Dictionary<Fixture, Vector2>();
            foreach (var body in world.Bodies.ToArray())
            {
                float nearest = float.MaxValue;
                foreach (var f in body.FixtureList)
                    nearest = Math.Min(nearest, Collision.Distance(f, pos));
                if (nearest > radius)
                    continue;
                Vector2 away = body.Position - pos;
                away = away.LengthSquared() > 0 ? Vector2.Normalize(away) : Vector2.UnitX;
                Vector2 impulse = away * maxForce * (1 - nearest / radius);
                body.LinearVelocity += impulse * body.InvMass;
                foreach (var f in body.FixtureList)
                {
                    if (Collision.Distance(f, pos) <= radius)
                        result[f] = impulse;
                }
            }
            return result;
        }
    }
}
