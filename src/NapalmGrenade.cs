using Gamelib;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace Assypeli
{
    /// <summary>
    /// Grenade that, when its fuse is out, bursts with a small blast and spreads a pool of flames
    /// that burn for several seconds.
    /// </summary>
    public class NapalmGrenade : Grenade
    {
        const int FLAMES = 12;

        public NapalmGrenade(World pWorld, Vector2 pPosition, float pFuse, Player pOwner)
            : base(pWorld, pPosition, pFuse, pOwner)
        {
            frame = new Rectangle(48, 8, 8, 8);
        }

        protected override void Explode()
        {
            CreateExplosion(World, Body.Position, 0.6f, 0.03f, 0.01f, 2, Owner);

            for (int i = 0; i < FLAMES; i++)
            {
                // Pushed out at random strengths to fill a round pool. Group 0: the fire burns
                // everyone, the shooter too.
                Vector2 direction = Calculator.RadToV2(i * Calculator.TWOPI / FLAMES);
                FlameParticle flame = new FlameParticle(World, Position, direction * (float)App.Random.NextDouble() * 0.06f, 0, 0, Owner);
                flame.LifeTime = 5.0f + (float)App.Random.NextDouble() * 2.0f;
                flame.AddToScene(Main.SCENE_GAME);
            }
            Delete();
        }
    }
}
