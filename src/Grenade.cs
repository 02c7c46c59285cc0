using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Common.PhysicsLogic;

namespace Assypeli
{
    /// <summary>
    /// Grenade launcher round: bounces off walls, rolls to a stop and blows up once its fuse has
    /// burnt down. The blast itself is shared with the rocket and the other grenades.
    /// </summary>
    public class Grenade : PhysicsObject
    {
        protected float fuse;
        protected Rectangle frame;

        protected Player Owner
        {
            get;
            private set;
        }

        /// <summary>
        /// pPosition is in metres (Weapon passes its Body.Position), pFuse in seconds.
        /// </summary>
        public Grenade(World pWorld, Vector2 pPosition, float pFuse, Player pOwner)
            : base(pWorld)
        {
            Owner = pOwner;
            Body.Position = pPosition;
            Body.BodyType = BodyType.Dynamic;
            // Light, so that the launcher's 0.15 push sends it off at about 5 m/s.
            Fixture fixture = FixtureFactory.CreateCircle(0.08f, 0.025f, Body);
            fixture.Restitution = 0.6f;
            fixture.Friction = 0.3f;

            fuse = pFuse;
            frame = new Rectangle(48, 0, 8, 8);

            AddToScene(Main.SCENE_GAME);
            Priority = 3;
        }

        public override void Update(float dt)
        {
            // The floor slows it down; there is no other drag in the top-down world.
            Body.LinearVelocity *= 0.985f;
            fuse -= dt;
            if (fuse <= 0.0f) { Explode(); }
            base.Update(dt);
        }

        protected virtual void Explode()
        {
            CreateExplosion(World, Body.Position, 1.0f, 0.06f, 0.03f, 0, Owner);
            Delete();
        }

        /// <summary>
        /// Blast at pPosition (metres): pushes the bodies within pRadius away, hurts the ragdoll
        /// limbs it reaches (more near the centre) on behalf of pOwner, plays
        /// Weapon.explosionSounds[pSound] and leaves a scorch, fire and smoke.
        /// </summary>
        public static void CreateExplosion(World pWorld, Vector2 pPosition, float pRadius, float pForce, float pDamage, int pSound, Player pOwner)
        {
            Vector2 position = pPosition * 64;

            var affectedFixtures = new Explosion(pWorld).Activate(pPosition, pRadius, pForce).Keys.ToList<Fixture>();
            foreach (Fixture f in affectedFixtures)
            {
                if (f.UserData is Ragdoll)
                {
                    float nearness = MathHelper.Clamp(1.0f - Vector2.Distance(f.Body.Position, pPosition) / pRadius, 0.2f, 1.0f);
                    ((Ragdoll)f.UserData).TakeHit(f, pDamage * nearness, pOwner);
                }
            }

            App.AudioPlayer.PlaySound(Weapon.explosionSounds[pSound], position, 2.0f, 0.0f, 400.0f, 1);

            CreateExplosionDecal(position, pRadius * (1.2f + (float)App.Random.NextDouble() * 0.8f));

            ParticleSystem explosionParticles = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\explosion1"));
            explosionParticles.AddToScene(Main.SCENE_GAME);
            explosionParticles.Transform.Position = new Vector3(position, 0.0f);
            explosionParticles.ParticleDelta.Position = new Vector3(1.93f, 1.93f, 0.0f);
            explosionParticles.ParticleVariance.Position = new Vector3(1.713f, 1.713f, 0.0f);
            explosionParticles.TryEmit(50);
            explosionParticles.DeleteDelayed();

            ParticleSystem smokeParticles = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\smoke"));
            smokeParticles.AddToScene(Main.SCENE_GAME);
            smokeParticles.Transform.Position = new Vector3(position, 0.0f);
            smokeParticles.ParticleDelta.Position = new Vector3(0.093f, 0.093f, 0.0f);
            smokeParticles.ParticleVariance.Position = new Vector3(0.0713f, 0.0713f, 0.0f);
            smokeParticles.ParticleVariance.Rotation.Z = 0.03f;
            smokeParticles.TryEmit(50);
            smokeParticles.DeleteDelayed();
        }

        /// <summary>
        /// Scorch mark (the first cell of the decal sheet) at pPosition in game pixels.
        /// </summary>
        public static void CreateExplosionDecal(Vector2 pPosition, float pScale)
        {
            Level.GetPointer().CreateDecal(new Rectangle(0, 0, 32, 32), pPosition, pScale, Color.Black * 0.75f, (float)App.Random.NextDouble() * MathHelper.TwoPi);
        }

        protected override void Draw(int pPass)
        {
            if (pPass == (int)RenderLayerEnum.DIFFUSE)
            {
                App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\weapons\\bullets"), Position, frame, Color.White, Rotation, 1.5f, new Vector2(0.5f));
            }
            base.Draw(pPass);
        }
    }
}
