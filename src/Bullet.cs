/*
 * Spawns short-lived physics projectiles, each one dynamic circle fixture whose radius, density,
 * lifetime, sprite frame and optional point light are set by one static factory per weapon. Each
 * factory builds the bullet through the constructor and adds it to the game scene. For most types
 * it also hooks onCollision_Bullet onto the fixture, so the first contact plays an optional hit
 * sound, spawns sparks unless a ragdoll is involved, and deletes the bullet. Update counts the
 * remaining life down and deletes the bullet when it runs out, which is the only removal path for
 * the types without a collision handler. Draw renders the sheet frame in the diffuse and normal
 * passes, plus the light in the diffuse pass.
 */
using System;
using Gamelib;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Assypeli
{
    public class Bullet : PhysicsObject
    {
        /// <summary>
        /// 0 - 1 during life
        /// </summary>
        public float NormalizedLifeTime
        {
            get
            {
                // Counts down from 1 at spawn toward 0; for example, a bullet with lifetime 2
                // after 0.5 of elapsed dt gives 1.5 / 2 = 0.75. Update deletes only once life <=
                // 0, so the final reading can fall slightly below 0.
                return life / fullLifeTime;
            }
        }

        /// <summary>
        /// Lifetime passed to the constructor, in the same units as Update's dt, kept as the
        /// divisor for NormalizedLifeTime; every factory passes a nonzero value.
        /// </summary>
        float fullLifeTime;
        /// <summary>
        /// Remaining lifetime, reduced by dt on each Update.
        /// </summary>
        float life;

        /// <summary>
        /// Index into Weapon.bulletSounds for the impact sound; the constructor sets -1, which
        /// means no sound is played on impact.
        /// </summary>
        int hitsoundindex;
        private void randomizeHitSoundIndex()
        {
            // Next's upper bound is exclusive, so this yields 0 to 5, and Weapon.bulletSounds must
            // hold at least six entries.
            hitsoundindex = App.Random.Next(0, 6);
        }

        /// <summary>
        /// When false the diffuse pass draws no point light, but lightColor is still handed to the
        /// impact sparks.
        /// </summary>
        bool light;
        Vector3 lightColor;
        float lightRadius;
        int lightFalloff;
        float lightIntensity;

        /// <summary>
        /// Player that fired the bullet, passed through unchanged from the factory.
        /// </summary>
        public Player Owner;

        /// <summary>
        /// Shared by all bullets and loaded on the first construction; every bullet type draws a
        /// sub-rectangle from these sheets.
        /// </summary>
        protected static Texture2D TextureSheet;
        protected static Texture2D NormalSheet;

        public Bullet(World pWorld, Vector2 pPosition, Vector2 pStartVel, int pCollisionIndex, float pRadius, float pMass, float pLifetime, Player pOwner)
            : base(pWorld)
        {
            Position = pPosition;
            Body.BodyType = BodyType.Dynamic;
            // pMass times 6 is passed as the fixture density, so the body's actual mass also grows
            // with pRadius.
            var fixture = FarseerPhysics.Factories.FixtureFactory.CreateCircle(pRadius, pMass * 6, Body);
            // Farseer treats equal nonzero groups specially: fixtures with the same positive group
            // always collide and those with the same negative group never do.
            fixture.CollisionFilter.CollisionGroup = (short)pCollisionIndex;
            // pStartVel is applied once as a force rather than set as the body's velocity, so the
            // resulting speed depends on the body's mass.
            Body.ApplyForce(pStartVel);

            // Lets code that holds only the body find this Bullet.
            Body.UserData = this;

            fullLifeTime = pLifetime;
            life = pLifetime;

            Owner = pOwner;

            // The first bullet loads both sheets; later constructors reuse the static references.
            if (TextureSheet == null)
            {
                TextureSheet = App.Content.Get<Texture2D>("textures\\weapons\\bullets");
                NormalSheet = App.Content.Get<Texture2D>("textures\\weapons\\bullets_n");
            }

            // No impact sound by default; factories that want one call randomizeHitSoundIndex
            // after construction.
            hitsoundindex = -1;
        }

        /// <summary>
        /// Plasma: blue light, no frame assignment here and no hit sound.
        /// </summary>
        public static Bullet CreatePlasma(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.02f, 4.3f, 2f, pOwner);
            bullet.light = true;
            bullet.lightColor = Color.CornflowerBlue.ToVector3();
            bullet.lightRadius = 10;
            bullet.lightFalloff = 4;
            bullet.lightIntensity = 18;
            bullet.AddToScene(Main.SCENE_GAME);

            // The constructor creates exactly one fixture, so index 0 is it; this handler ends the
            // bullet on its first contact.
            bullet.Body.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.onCollision_Bullet);


            return bullet;
        }

        /// <summary>
        /// Shotgun pellets carry no light, so their orange lightColor only tints the impact sparks.
        /// </summary>
        public static Bullet CreateShotgun(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.01f, 4.313f, 2f, pOwner);
            bullet.light = false;
            bullet.lightColor = Color.Orange.ToVector3();
            bullet.lightRadius = 10;
            bullet.lightFalloff = 4;
            bullet.lightIntensity = 18;
            bullet.AddToScene(Main.SCENE_GAME);

            bullet.Body.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.onCollision_Bullet);

            bullet.frame = frames[frame_shotgun];


            return bullet;
        }

        /// <summary>
        /// Rifle round: shares the rifle frame with the sniper bullet but has about half its
        /// density and a third of its lifetime.
        /// </summary>
        public static Bullet Create556Bullet(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.01f, 5.513f, 2f, pOwner);
            bullet.light = true;
            bullet.lightColor = Color.Orange.ToVector3();
            bullet.lightRadius = 14;
            bullet.lightFalloff = 8;
            bullet.lightIntensity = 3f;
            bullet.AddToScene(Main.SCENE_GAME);

            bullet.Body.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.onCollision_Bullet);

            bullet.frame = frames[frame_rifle];
            // Picks one of six impact sounds for this bullet.
            bullet.randomizeHitSoundIndex();

            return bullet;
        }

        public static Bullet Createu92Bullet(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.021f, 5.53f, 2f, pOwner);
            bullet.light = true;
            bullet.lightColor = Color.Lime.ToVector3();
            bullet.lightRadius = 16;
            bullet.lightFalloff = 8;
            bullet.lightIntensity = 6f;
            bullet.AddToScene(Main.SCENE_GAME);

            bullet.Body.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.onCollision_Bullet);

            bullet.frame = frames[frame_u92];
            bullet.randomizeHitSoundIndex();

            return bullet;
        }

        /// <summary>
        /// Heaviest standard round, with density 10.93 × 6 and a lifetime of 6, drawn with the
        /// rifle frame.
        /// </summary>
        public static Bullet CreateSniperBullet(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.021f, 10.93f, 6f, pOwner);
            bullet.light = true;
            bullet.lightColor = Color.Orange.ToVector3();
            bullet.lightRadius = 14;
            bullet.lightFalloff = 8;
            bullet.lightIntensity = 3f;
            bullet.AddToScene(Main.SCENE_GAME);

            bullet.Body.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.onCollision_Bullet);

            bullet.frame = frames[frame_rifle];
            bullet.randomizeHitSoundIndex();

            return bullet;
        }

        /// <summary>
        /// Density of only 0.3 × 6 at the same radius as the rifle round, so the same starting
        /// force accelerates it much more; no light.
        /// </summary>
        public static Bullet CreateNail(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.01f, 0.3f, 6f, pOwner);
            bullet.light = false;
            bullet.lightColor = Color.Orange.ToVector3();
            bullet.lightRadius = 14;
            bullet.lightFalloff = 8;
            bullet.lightIntensity = 3f;
            bullet.AddToScene(Main.SCENE_GAME);

            bullet.Body.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.onCollision_Bullet);
            
            bullet.frame = frames[frame_nail];
            bullet.randomizeHitSoundIndex();

            return bullet;
        }

        /// <summary>
        /// Large radius of 0.12 with a red light; no collision handler is attached, so it is
        /// removed only when its lifetime of 4 runs out in Update.
        /// </summary>
        public static Bullet CreateBerserker(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.12f, 1.3f, 4f, pOwner);
            bullet.light = true;
            bullet.lightColor = Color.Red.ToVector3();
            bullet.lightRadius = 44;
            bullet.lightFalloff = 8;
            bullet.lightIntensity = 3f;
            bullet.AddToScene(Main.SCENE_GAME);

            bullet.frame = frames[frame_berserker];


            return bullet;
        }

        /// <summary>
        /// Ignores pCollisionIndex and uses collision group 0, which takes the disc out of
        /// group-based filtering.
        /// </summary>
        public static Bullet CreateDisc(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, 0, 0.02f, 1.3f, 8f, pOwner);
            bullet.light = true;
            bullet.lightColor = Color.CornflowerBlue.ToVector3();
            bullet.lightRadius = 84;
            bullet.lightFalloff = 3;
            bullet.lightIntensity = 3f;
            bullet.AddToScene(Main.SCENE_GAME);

            // Low friction and high restitution make the disc bounce; with no collision handler it
            // keeps bouncing until its lifetime of 8 expires.
            bullet.Body.FixtureList[0].Friction = 0.2f;
            bullet.Body.FixtureList[0].Restitution = 0.85f;

            bullet.frame = frames[frame_disc];


            return bullet;
        }

        /// <summary>
        /// Same body and light settings as the berserker apart from the blue colour and the gauss
        /// frame; it also lives until its lifetime ends.
        /// </summary>
        public static Bullet CreateGauss(World pWorld, Vector2 pPosition, Vector2 pVelocity, int pCollisionIndex, Player pOwner)
        {
            Bullet bullet = new Bullet(pWorld, pPosition, pVelocity, pCollisionIndex, 0.12f, 1.3f, 4f, pOwner);
            bullet.light = true;
            bullet.lightColor = Color.CornflowerBlue.ToVector3();
            bullet.lightRadius = 44;
            bullet.lightFalloff = 8;
            bullet.lightIntensity = 3f;
            bullet.AddToScene(Main.SCENE_GAME);

            bullet.frame = frames[frame_gauss];


            return bullet;
        }

        /// <summary>
        /// Collision event to be called when a bullet is made.
        /// </summary>
        /// <param name="f0">Bullet fixture</param>
        /// <param name="f1">Map fixture</param>
        /// <param name="c"></param>
        /// <returns>Always true, deletes the bullet anyway</returns>
        private bool onCollision_Bullet(Fixture f0, Fixture f1, Contact c)
        {
            // Contacts with a ragdoll skip the sound and sparks, but the bullet is still deleted
            // below.
            if (!(f0.UserData is Ragdoll) && !(f1.UserData is Ragdoll))
            {
                if (hitsoundindex > -1)
                {
                    App.AudioPlayer.PlaySound(Weapon.bulletSounds[hitsoundindex], Position, 0.5f, 0f, 300f, 1);
                }
                // A new particle system for each impact, placed at the bullet, emits 10 sparks
                // tinted by lightColor and is then scheduled to delete itself.
                ParticleSystem spark = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\sparks"));
                spark.Transform.Position = new Vector3(Position, 0);
                spark.ParticleVariance.Position = new Vector3(0.03f, 0.03f, 0);
                spark.LightColor = lightColor;
                spark.AddToScene(Main.SCENE_GAME);
                spark.TryEmit(10);
                spark.DeleteDelayed();
            }
            // Deleted on every contact whatever was hit; returning true keeps the contact enabled
            // for this step.
            base.Delete();
            return true;
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }

        public override void Update(float dt)
        {
            // With dt 0.016 and a lifetime of 2, the bullet lasts about 125 updates.
            life -= dt;
            if (life <= 0)
            {
                base.Delete();
            }
            
            // base.Update still runs in the frame in which the bullet is deleted.
            base.Update(dt);
        }

        //each tile gives pixel dimensions for bullet type:
        //SHOTGUN, RIFLE, U92, NAIL, INCAPACITATOR, BERSERKER, GAUSS, DISC
        /// <summary>
        /// Frames of the specific bullet:
        /// <br></br>
        /// SHOTGUN, RIFLE, U92, NAIL, INCAPACITATOR, BERSERKER, GAUSS, DISC
        /// </summary>
        static Rectangle[] frames = 
        {
            new Rectangle(0, 0, 4, 4), new Rectangle(4, 0, 4, 4), 
            new Rectangle(8, 0, 4, 4), new Rectangle(0, 4, 4, 4), 
            new Rectangle(4, 4, 4, 4), new Rectangle(28, 0, 10, 10),
            new Rectangle(28, 10, 10, 10), new Rectangle(38, 0, 10, 10)
        };
        
        /// <summary>
        /// Indices into frames, in the same order as its entries; the first five are 4x4 pixel
        /// cells and the last three are 10x10.
        /// </summary>
        const int frame_shotgun = 0;
        const int frame_rifle = 1;
        const int frame_u92 = 2;
        const int frame_nail = 3;
        /// <summary>
        /// IncapacitatorBullet draws this same (4, 4, 4, 4) cell through its own literal rectangle.
        /// </summary>
        const int frame_incapacitator = 4;
        const int frame_berserker = 5;
        const int frame_gauss = 6;
        const int frame_disc = 7;

        /// <summary>
        /// Source rectangle on both sheets, set by the factories after construction.
        /// </summary>
        Rectangle frame;

        protected override void Draw(int pPass)
        {
            // The normal pass below uses the same position, frame, rotation and scale as this
            // diffuse draw, so the normal map lines up with the sprite.
            if (pPass == (int)RenderLayerEnum.DIFFUSE)
            {
                App.Renderer.DrawTexture(
                    TextureSheet,
                    Position,
                    frame,
                    Color.White,
                    Rotation,
                    1f,
                    new Vector2(0.5f));
                if (light)
                {
                    App.Renderer.DrawLight(
                        new Renderer.PointLight(Position, lightRadius, lightIntensity, lightFalloff, lightColor)
                        );
                }
            }
            else if (pPass == (int)RenderLayerEnum.NORMAL)
            {
                App.Renderer.DrawTexture(
                    NormalSheet,
                    Position,
                    frame,
                    Color.White,
                    Rotation,
                    1f,
                    new Vector2(0.5f));
            }
            base.Draw(pPass);
        }

    }
}
