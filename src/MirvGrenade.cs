using Gamelib;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace Assypeli
{
    /// <summary>
    /// Grenade that, when its fuse is out, bursts with a small blast and scatters bomblets that go
    /// off one after another.
    /// </summary>
    public class MirvGrenade : Grenade
    {
        const int BOMBLETS = 5;

        public MirvGrenade(World pWorld, Vector2 pPosition, float pFuse, Player pOwner)
            : base(pWorld, pPosition, pFuse, pOwner)
        {
            frame = new Rectangle(56, 0, 8, 8);
        }

        protected override void Explode()
        {
            CreateExplosion(World, Body.Position, 0.6f, 0.04f, 0.015f, 1, Owner);

            // Spread evenly round a random start, far enough apart that one's blast seldom
            // reaches the next.
            float turn = (float)App.Random.NextDouble() * Calculator.TWOPI;
            for (int i = 0; i < BOMBLETS; i++)
            {
                // Bomblets share this grenade's group, so they neither push each other apart nor
                // touch the shooter.
                Grenade bomblet = new Grenade(World, Body.Position, 0.5f + i * 0.3f, Owner);
                bomblet.Body.FixtureList[0].CollisionFilter.CollisionGroup = Body.FixtureList[0].CollisionFilter.CollisionGroup;
                bomblet.Body.ApplyForce(Calculator.RadToV2(turn + i * Calculator.TWOPI / BOMBLETS) * 0.1f);
            }
            Delete();
        }
    }
}
