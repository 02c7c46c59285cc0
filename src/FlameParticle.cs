using System.Collections.Generic;
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Assypeli
{
    /// <summary>
    /// A tongue of fire from the flamethrower or a napalm grenade. It burns the limbs it touches
    /// without blood (Ragdoll.TakeHitNoBlood), and keeps burning those that stay in it, until its
    /// life is out. It stops at walls and passes through everything else.
    /// </summary>
    public class FlameParticle : PhysicsObject
    {
        const float BURN = 0.001f;
        const float BURN_INTERVAL = 0.25f;

        /// <summary>
        /// Seconds the flame lives; short for the flamethrower, NapalmGrenade sets longer.
        /// </summary>
        public float LifeTime;

        float age;
        float burnTimer;
        Player owner;
        List<Fixture> burning;

        /// <summary>
        /// pPosition is in game pixels and pVelocity is applied as a force (0.1 gives about 5 m/s).
        /// The caller adds it to a scene.
        /// </summary>
        public FlameParticle(World pWorld, Vector2 pPosition, Vector2 pVelocity, float pRotation, short pCollisionGroup, Player pOwner)
            : base(pWorld)
        {
            owner = pOwner;
            Position = pPosition; Rotation = pRotation;
            Body.BodyType = BodyType.Dynamic;
            Fixture fixture = FixtureFactory.CreateCircle(0.1f, 0.01f, Body);
            // The flamethrower passes its group, so the shooter never catches fire.
            fixture.CollisionFilter.CollisionGroup = pCollisionGroup;
            fixture.OnCollision += new OnCollisionEventHandler(onCollision);
            Body.ApplyForce(pVelocity);

            LifeTime = 0.7f;
            burning = new List<Fixture>();
            Priority = 4;
        }

        private bool onCollision(Fixture f0, Fixture f1, Contact c)
        {
            Fixture other = f0.Body == Body ? f1 : f0;
            if (other.UserData is Ragdoll)
            {
                ((Ragdoll)other.UserData).TakeHitNoBlood(other, BURN, owner);
                if (!burning.Contains(other)) { burning.Add(other); }
            }
            return other.Body.BodyType == BodyType.Static;
        }

        public override void Update(float dt)
        {
            Body.LinearVelocity *= 0.97f;

            burnTimer += dt;
            if (burnTimer >= BURN_INTERVAL)
            {
                burnTimer = 0.0f;
                // Limbs that have left the flame, or whose ragdoll is gone, stop burning.
                burning.RemoveAll(f => !((Ragdoll)f.UserData).Limbs.Contains(f.Body) || Vector2.Distance(f.Body.Position, Body.Position) > 0.3f);
                foreach (Fixture f in burning)
                {
                    ((Ragdoll)f.UserData).TakeHitNoBlood(f, BURN, owner);
                }
            }

            age += dt;
            if (age >= LifeTime) { Delete(); return; }
            base.Update(dt);
        }

        protected override void Draw(int pPass)
        {
            if (pPass == (int)RenderLayerEnum.DIFFUSE)
            {
                // Grows and turns from yellow to red as it burns out; fades only in its last
                // half second.
                float burnt = age / LifeTime;
                float fade = MathHelper.Clamp((LifeTime - age) * 2.0f, 0.0f, 1.0f);
                App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\weapons\\bullets"), Position, new Rectangle(0, 16, 16, 16), Color.Lerp(Color.Yellow, Color.Red, burnt) * fade, Rotation, 1.0f + burnt, new Vector2(0.5f));
                App.Renderer.DrawLight(new Renderer.PointLight(Position, 40.0f, fade, 4, Color.Orange.ToVector3()));
            }
            base.Draw(pPass);
        }
    }
}
