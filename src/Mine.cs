/*
 * Proximity mine: a small dynamic body that detonates when a ragdoll of a player other than its
 * owner enters its sensor ring, or by itself after twenty seconds. Explode runs only once. It
 * activates the blast and hits the ragdoll fixtures it returns in the owner's name. It then plays
 * a sound, leaves a decal, spawns fire and smoke particles and deletes the mine. While armed it
 * flashes a red light about every two seconds.
 */
using System;
using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Common.PhysicsLogic;

namespace Assypeli
{
    public class Mine : PhysicsObject
    {
        /// <summary>
        /// Created per mine in the constructor; Explode uses the fixtures its Activate call
        /// returns.
        /// </summary>
        protected Explosion explosion;
        protected Rectangle Frame { get; set; }

        private float blinkTimer;
        private float lifeTimer;

        public Player Owner
        {
            get;
            private set;
        }

        /// <summary>
        /// Static, so the sheets are loaded on the first mine constructed and shared by all later
        /// mines.
        /// </summary>
        protected static Texture2D TextureSheet { get; private set; }
        protected static Texture2D NormalSheet { get; private set; }

        private Fixture triggerFixture;
        private bool exploded;

        public Mine(World pWorld, Vector2 pPosition, Vector2 pVelocity, Player pOwner)
            : base(pWorld)
        {
            Owner = pOwner;
            // Solid body circle; the larger sensor created next is the trigger area.
            FixtureFactory.CreateCircle(0.13f, 0.125f, Body);
            triggerFixture = FixtureFactory.CreateCircle(0.33f, 0.01f, Body);
            triggerFixture.OnCollision = triggerCollision;
            triggerFixture.IsSensor = true;

            Body.BodyType = BodyType.Dynamic;

            Position = pPosition;
            
            explosion = new Explosion(pWorld);

            if (TextureSheet == null)
            {
                TextureSheet = App.Content.Get<Texture2D>("textures\\weapons\\weapons");
                NormalSheet = App.Content.Get<Texture2D>("textures\\weapons\\weapons_n");
            }
            // A 9 by 9 pixel cell of the sheet, used for both the colour pass and the normal-map
            // pass.
            Frame = new Rectangle(119, 0, 9, 9);

            AddToScene(Main.SCENE_GAME);
            Priority = 3;
            // Seconds until the mine explodes by itself.
            lifeTimer = 20.0f;
           

        }

        private bool triggerCollision(Fixture f0, Fixture f1, FarseerPhysics.Dynamics.Contacts.Contact c)
        {
            Ragdoll ragdoll = null;
            if (f0.UserData is Ragdoll) { ragdoll = (Ragdoll)f0.UserData; }
            else if (f1.UserData is Ragdoll) { ragdoll = (Ragdoll)f1.UserData; }
            // Only the owner's own ragdoll is ignored.
            if (ragdoll != null && ragdoll.Player != Owner)
            {
                Explode();
            }
            // False keeps the sensor from producing any contact response.
            return false;
        }

        public virtual void Explode()
        {
            // Several limbs entering the ring in one step would otherwise blow it up once each.
            if (exploded) { return; }
            exploded = true;

            // Only the keys of the returned dictionary, the affected fixtures, are used.
            var affectedFixtures = explosion.Activate(Body.Position, 0.35f,0.25f).Keys.ToList<Fixture>();
            foreach (Fixture f in affectedFixtures)
            {

                if (f.UserData != null && f.UserData is Ragdoll)
                {
                    Ragdoll ragdoll = (Ragdoll)f.UserData;
                    // Every affected ragdoll fixture is hit separately. A ragdoll with several
                    // fixtures in range therefore takes several hits of 0.03 credited to the
                    // owner.
                    ragdoll.TakeHit(f, 0.03f, Owner);

                }
            
            }

            App.AudioPlayer.PlaySound(Weapon.explosionSounds[0], Position, 2.0f, 0.0f, 400.0f, 1);
          

            // Decal size is random between 0.4 and 0.7.
            Grenade.CreateExplosionDecal(Position,0.4f + (float)App.Random.NextDouble() * 0.3f);

            ParticleSystem explosionParticles = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\explosion1"));
            explosionParticles.AddToScene(Main.SCENE_GAME);
            explosionParticles.Transform.Position = new Vector3(Position, 0.0f);
            explosionParticles.ParticleDelta.Position = new Vector3(1.93f, 1.93f, 0.0f);
            explosionParticles.ParticleVariance.Position = new Vector3(1.713f, 1.713f, 0.0f);
            explosionParticles.TryEmit(50);
            explosionParticles.DeleteDelayed();

            ParticleSystem smokeParticles = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\smoke"));
            smokeParticles.AddToScene(Main.SCENE_GAME);
            smokeParticles.Transform.Position = new Vector3(Position, 0.0f);
            smokeParticles.ParticleDelta.Position = new Vector3(0.093f, 0.093f, 0.0f);
            smokeParticles.ParticleVariance.Position = new Vector3(0.0713f, 0.0713f, 0.0f);
            smokeParticles.ParticleVariance.Rotation.Z = 0.03f;
            smokeParticles.TryEmit(50);
            smokeParticles.DeleteDelayed();

            Delete();
        }

        public override void Update(float dt)
        {
            // Counts up past 2 and then resets to exactly 0. With dt 0.5 it runs 0, 0.5, 1, 1.5,
            // 2, 0.
            blinkTimer = blinkTimer < 2.0f ? blinkTimer + dt : 0.0f;
            lifeTimer = lifeTimer > 0.0f ? lifeTimer - dt : 0.0f;
            // The clamp keeps lifeTimer at 0 after expiry, so Explode is called on every later
            // update, and its guard lets it run only once.
            if (lifeTimer <= 0.0f) { Explode(); }
            base.Update(dt);
        }

        public override void OnDelete()
        {
           
            base.OnDelete();
        }

        protected override void Draw(int pPass)
        {
            if (pPass == 0)
            {
                // The exact comparison holds only on reset frames and on the very first frame, so
                // the red light shows as a brief blink.
                if (blinkTimer == 0.0f)
                {
                    App.Renderer.DrawLight(new Renderer.PointLight(Position, 80.0f, 3.0f, 6, new Vector3(1, 0, 0)));
                }
                App.Renderer.DrawTexture(TextureSheet, Position, Frame, Color.White, Rotation, 1.3f, new Vector2(0.5f)); 
            }
            else if (pPass == 2)
            {
                // Pass 2 draws the same cell from the normal-map sheet with the same transform.
                App.Renderer.DrawTexture(NormalSheet, Position, Frame, Color.White, Rotation, 1.3f, new Vector2(0.5f));
            }
            base.Draw(pPass);
        }


        
    }
}
