using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Assypeli
{
    /// <summary>
    /// Rocket launcher round: its motor pushes it along its nose, and it blows up on the first
    /// thing it touches, or when its fuel life runs out.
    /// </summary>
    public class Rocket : PhysicsObject
    {
        float lifeTime;
        bool exploded;
        Rectangle frame;
        ParticleSystem trail;
        Player owner;

        /// <summary>
        /// pPosition is in metres (Weapon passes a point ahead of its Body.Position), pLifeTime in
        /// seconds. Weapon gives the push, the rotation and the collision group afterwards.
        /// </summary>
        public Rocket(World pWorld, Vector2 pPosition, float pLifeTime, Player pOwner)
            : base(pWorld)
        {
            owner = pOwner;
            Body.Position = pPosition;
            Body.BodyType = BodyType.Dynamic;
            // Light, so that the launcher's 0.35 push starts it at about 6 m/s.
            Fixture fixture = FixtureFactory.CreateRectangle(0.3f, 0.08f, 0.04f, Vector2.Zero, Body);
            fixture.OnCollision += new OnCollisionEventHandler(onCollision);

            lifeTime = pLifeTime;
            frame = new Rectangle(12, 0, 16, 6);

            trail = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\grenadesmoke"));
            trail.AddToScene(Main.SCENE_GAME);
            trail.ParticleVariance.Position = new Vector3(0.024f);
            trail.ParticleDelta.Position = new Vector3(0.014f);

            AddToScene(Main.SCENE_GAME);
            Priority = 3;
        }

        /// <summary>
        /// Sensors (mine rings, pulses) and flames are flown through; anything solid sets it off.
        /// </summary>
        private bool onCollision(Fixture f0, Fixture f1, Contact c)
        {
            Fixture other = f0.Body == Body ? f1 : f0;
            if (!other.IsSensor && !(other.UserData is FlameParticle))
            {
                Explode();
            }
            return false;
        }

        private void Explode()
        {
            // Two contacts in one step would otherwise blow it up twice.
            if (exploded) { return; }
            exploded = true;
            Grenade.CreateExplosion(World, Body.Position, 1.2f, 0.08f, 0.04f, 0, owner);
            Delete();
        }

        public override void Update(float dt)
        {
            Body.ApplyForce(Calculator.RadToV2(Body.Rotation) * 0.01f);
            trail.Transform.Position = new Vector3(Position, 0.0f);
            trail.TryEmit(1);

            lifeTime -= dt;
            if (lifeTime <= 0.0f) { Explode(); }
            base.Update(dt);
        }

        public override void OnDelete()
        {
            trail.DeleteDelayed();
            base.OnDelete();
        }

        protected override void Draw(int pPass)
        {
            if (pPass == (int)RenderLayerEnum.DIFFUSE)
            {
                App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\weapons\\bullets"), Position, frame, Color.White, Rotation, 1.5f, new Vector2(0.5f));
                App.Renderer.DrawLight(new Renderer.PointLight(Position - Calculator.RadToV2(Rotation) * 12.0f, 40.0f, 2.0f, 4, Color.Orange.ToVector3()));
            }
            base.Draw(pPass);
        }
    }
}
