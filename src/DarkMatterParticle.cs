using System;
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Assypeli
{
    /// <summary>
    /// Slow orb of the dark matter gun. It drifts through everything along the aim and tears at
    /// every limb it reaches, except its shooter's.
    /// </summary>
    public class DarkMatterParticle : PhysicsObject
    {
        float lifeTime;
        Player owner;
        Rectangle frame;

        /// <summary>
        /// pPosition is in game pixels; like EMPParticle, pVelocity is applied as a force (168.2 on
        /// this orb gives about 4 m/s).
        /// </summary>
        public DarkMatterParticle(World pWorld, Vector2 pPosition, Vector2 pVelocity, Player pOwner)
            : base(pWorld)
        {
            owner = pOwner;
            Position = pPosition;

            var triggerFixture = FixtureFactory.CreateCircle(0.25f, 3.5f, Body);
            triggerFixture.IsSensor = true;
            triggerFixture.OnCollision = collisionTrigger;
            Body.ApplyForce(pVelocity);

            lifeTime = 3.0f;
            frame = new Rectangle(16, 16, 16, 16);
            AddToScene(Main.SCENE_GAME);
            Priority = 3;
        }

        public override void Update(float dt)
        {
            lifeTime -= dt;
            if (lifeTime <= 0.0f) { Delete(); return; }
            base.Update(dt);
        }

        bool collisionTrigger(Fixture f0, Fixture f1, Contact c)
        {
            Fixture other = Body.FixtureList[0] == f0 ? f1 : f0;
            if (other.UserData is Ragdoll)
            {
                Ragdoll victim = (Ragdoll)other.UserData;
                if (victim.Player != owner)
                {
                    victim.TakeHit(other, 0.03f, owner);
                }
            }
            return false;
        }

        protected override void Draw(int pPass)
        {
            if (pPass == (int)RenderLayerEnum.DIFFUSE)
            {
                App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\weapons\\bullets"), Position, frame, Color.MediumPurple, lifeTime * 6.0f, 2.0f, new Vector2(0.5f));
                // Pulses a few times a second.
                App.Renderer.DrawLight(new Renderer.PointLight(Position, 120.0f, 4.0f + (float)Math.Sin(lifeTime * 20.0f) * 2.0f, 2, Color.Blue.ToVector3()));
            }
            base.Draw(pPass);
        }
    }
}
