// Stand-in for Farseer Physics' Explosion helper: pushes bodies away from a point.
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.PhysicsLogic
{
    public class Explosion
    {
        /// <summary>
        /// The impulse (N s) at the centre of a blast is this times maxForce. Calibrated with the
        /// joints' reaction (see World) so that the game's grenades and rockets (maxForce 0.25 to
        /// 0.3) can tear limbs off a ragdoll near them, while a mine's 0.25 within 0.35 m seldom
        /// does.
        /// </summary>
        private const float BlastScale = 4;

        private World world;

        public Explosion(World world)
        {
            this.world = world;
        }

        /// <summary>
        /// Gives every body with a fixture within radius an impulse away from pos, at its point
        /// nearest to pos: BlastScale x maxForce at the centre, falling off linearly to 0 at the
        /// radius. Returns each fixture reached with the impulse its body got.
        /// </summary>
        public Dictionary<Fixture, Vector2> Activate(Vector2 pos, float radius, float maxForce)
        {
            var result = new Dictionary<Fixture, Vector2>();
            foreach (var body in world.Bodies.ToArray())
            {
                // The blast pushes each body at its point nearest to the centre.
                Vector2 nearest = Vector2.Zero;
                float distance = float.MaxValue;
                foreach (var f in body.FixtureList)
                {
                    Vector2 p = Collision.ClosestPoint(f, pos);
                    if (Vector2.Distance(p, pos) < distance)
                    {
                        nearest = p;
                        distance = Vector2.Distance(p, pos);
                    }
                }
                if (distance > radius)
                    continue;
                Vector2 away = distance > 0 ? nearest - pos : body.Position - pos;
                away = away.LengthSquared() > 0 ? Vector2.Normalize(away) : Vector2.UnitX;
                Vector2 impulse = away * maxForce * (1 - distance / radius) * BlastScale;
                body.LinearVelocity += impulse * body.InvMass;
                body.AngularVelocity += body.InvInertia * MathUtil.Cross(nearest - body.Position, impulse);
                foreach (var f in body.FixtureList)
                {
                    if (Vector2.Distance(Collision.ClosestPoint(f, pos), pos) <= radius)
                        result[f] = impulse;
                }
            }
            return result;
        }
    }
}
