/*
 * Turns one of 24 gun types into a dynamic physics body, chosen by an index that selects a row
 * from each static per-type table: sprite frame, recoil, fire rate and firing sound. While no
 * player holds it, touching a Ragdoll hands it over through PickupWeapon and deletes the loose
 * body, and it deletes itself after lying unowned for WEAPONS_STAY seconds. While held, Shoot
 * spawns the projectile, ray or particle for its index, pushes the gun back and queues muzzle
 * lights that Draw renders. Update and the raycast callbacks refresh laserSightDistance and
 * laser_hitFixture, which Shoot and Draw both read, and LateUpdate resets the per-frame shooting
 * flag, lights and looping sounds. LoadSounds has to run before a weapon fires or a flamethrower
 * or laser cutter is built, since those paths index weaponSounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Audio;

namespace Assypeli
{
    public class Weapon : PhysicsObject
    {
        /// <summary>
        /// Scales the collision box in the constructor and the shadow in Draw; the visible sprite
        /// is drawn at a fixed 1.3 instead.
        /// </summary>
        public const float SCALEFACTOR = .65f;

        /// <summary>
        /// Seconds an ownerless weapon may lie around; Update compares destroyTimer against it and
        /// deletes the weapon once it is exceeded.
        /// </summary>
        const float WEAPONS_STAY = 30;

        /// <summary>
        /// Indices into weaponSounds just past the 24 firing sounds: LoadSounds appends pump,
        /// pickup, ready and switch in exactly this order, so these numbers must move together with
        /// that array.
        /// </summary>
        public const int sfx_shotgun_pump = 24;
        public const int sfx_weapon_pickup = 25;
        public const int sfx_weapon_ready = 26;
        public const int sfx_weapon_switch = 27;

        /// <summary>
        /// Display names, one per weapon index; the same index selects rows in Frame, ClipSizes,
        /// fireRates, reloadTimes and recoilForces, so a new weapon has to be added at the same
        /// position in every table.
        /// </summary>
        public static string[] WeaponNames = new string[]{
            "Plasma Blaster",
            "Attack Shotgun",
            "Super Shotgun",
            "5.56 Carbine",
            "U-92 Carbine",
            "Sniper Rifle",
            "Minigun",
            "Rocket Launcher",
            "Grenade Launcher",
            "Berserker Cannon",
            "Dark Matter gun",
            "Flamethrower",
            "Laser cutter",
            "Nail gun",
            "Disc launcher",
            "Speargun",
            "Rapid Plasma Blaster",
            "Bolt Gun",
            "Incapacitator",
            "Mines",
            "EMP  Rifle",
            "Gauss Gun",
            "Mirv Grenade Launcher",
            "Napalm Thrower",
        };

        /// <summary>
        /// Static and null until LoadSounds fills them; every weapon instance shares these arrays.
        /// </summary>
        public static SoundEffect[] weaponSounds;
        public static SoundEffect[] bulletSounds;
        public static SoundEffect[] explosionSounds;

        /// <summary>
        /// Source rectangles (x, y, width, height) in the weapons texture sheet, one per weapon
        /// index. The constructor also sizes the collision box from width and height, and for the
        /// minigun (index 6) Draw shifts right by one width to reach a second barrel frame, so that
        /// neighbouring area of the sheet belongs to it.
        /// </summary>
        static Rectangle[] Frame = new Rectangle[]{
            new Rectangle(0, 0, 16, 12),
            new Rectangle(16, 0, 28, 12),
            new Rectangle(85, 27, 28, 11),
            new Rectangle(44, 0, 34, 12),
            new Rectangle(78, 0, 34, 12),
            new Rectangle(29, 40, 40, 11),
            new Rectangle(0, 12, 30, 14),
            new Rectangle(60, 12, 42, 15),
            new Rectangle(0, 37, 29, 12),
            new Rectangle(29, 26, 27, 10),
            new Rectangle(69, 40, 22, 13),
            new Rectangle(29, 51, 30, 11),
            new Rectangle(0, 26, 29, 11),
            new Rectangle(113, 27, 13, 9),
            new Rectangle(102, 15, 19, 12),
            new Rectangle(91, 40, 30, 13),
            new Rectangle(59, 81-28, 22, 12),
            new Rectangle(81, 81-28, 29, 13),
            new Rectangle(110, 81-28, 14, 10),
            new Rectangle(119, 0, 9, 9),
            new Rectangle(56, 27, 29, 13),
            new Rectangle(93, 66, 35, 12),

            new Rectangle(0, 49, 24, 12),
            new Rectangle(0, 61, 23, 13),
        };

        public static Vector2[] Origin = new Vector2[]{
            new Vector2(6, -2.5f),
            new Vector2(13, -1),
            new Vector2(13, -1),
            new Vector2(11, -2),
            new Vector2(11, -2),
            new Vector2(15, -2),
            new Vector2(15, -2),
            new Vector2(15, -2),
            new Vector2(15, -2),
            new Vector2(13, -2),
            new Vector2(10, -2),
            new Vector2(15, -2),
            new Vector2(8, -2),
            new Vector2(6, -2),
            new Vector2(8, -2),
            new Vector2(12, 1.5f),
            new Vector2(10, -2),
            new Vector2(15, -2),
            new Vector2(5, -2),
            new Vector2(5, -2),
            new Vector2(10, -2),
            new Vector2(7, -2),
            new Vector2(11, -2),
            new Vector2(11, -2)
        };

        /// <summary>
        /// Magazine sizes per weapon index, public for other code to read alongside the other
        /// per-index tables.
        /// </summary>
        public static int[] ClipSizes = new int[]{
            10,     // PlasmaBlaster
            8,      // Shotgun
            6,      // Double Shotty
            30,     // 5.56 Carbine
            20,     // u-92 Carbine
            1,      // Sniper Rifle
            100,    // Minigun
            4,      // Rocket Launcher
            8,      // Grenade Lancher
            1,      // Berserker Cannon
            1,      // Dark Matter Gun
            100,    // Flamethrower
            125,    // Laser Gun
            20,     // Nail Gun
            6,      // Disc Launcher
            1,      // Speargun
            40,     // Rapid Plasma
            1, 	    // Boltgun
            8, 	    // Incapacitator
            1, 	    // Mine Launcher
            2, 	    // Emp lancher
            4, 	    // Gauss gun
            6, 	    // Mirv Grenade Launcher
            6       // Napalm Grenade Launcher
        };

        /// <summary>
        /// Per-index values that Shoot adds to firingState on every shot that passes CanShoot.
        /// </summary>
        public static float[] fireRates = new float[]{
            0.5f,   // PlasmaBlaster
            0.8f,   // Shotgun
            0.6f,   // Double Shotty
            0.1f,   // 5.56 Carbine
            0.1f,   // 92 Carbine
            2, 	    // Sniper Rifle
            0.03f,  // Minigun
            1, 	    // Rocket Launcher
            0.8f,   // Grenade launcher
            0.60f,  // Berserker cannon
            2,   	// Dark matter gun
            0.03f,  // Flamethrower
            0.016f, // Lasergun
            0.8f,   // NailGun
            2,   	// Disc Launcher
            0.03f,  // Speargun
            0.2f,   // Rapid Plasma
            1.3f,   // Boltgun
            1,     // Incapacitator
            2,     // Mine laucher
            1, 	    // EMP Lancher
            0.8f,   // Gauss gun
            0.95f,   // Mirv grenade
            1,  // Napalm Grenade
            1,

        };

        public static float[] reloadTimes = new float[]{
            1, 	    // PlasmaBlaster
            4, 	    // Shotgun
            4, 	    // Double Shotty
            3, 	    // 5.56 Carbine
            3, 	    // 92 Carbine
            2, 	    // Sniper Rifle
            6, 	    // Minigun
            4, 	    // Rocket Launcher
            4, 	    // Grenade launcher
            8, 	    // Berserker Cannon
            6, 	    // Dark Matter gun
            4, 	    // Flamethrower
            2, 	    // Lasergun
            4, 	    // NailGun
            6, 	    // Disc Launcher
            5, 	    // Speargun
            4, 	    // Rapid Plasma
            6, 	    // Boltgun
            1, 	    // Incapacitator
            2, 	    // Mine laucher
            5, 	    // Emp lancher
            8,      // Gauss gun
            3,      // Mirv Grenade
            4      // Napalm Grenade


        };

        /// <summary>
        /// Set once in the constructor; it picks the row of every static table and the branch taken
        /// in Shoot, Update and Draw.
        /// </summary>
        public int WeaponIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// Player holding the weapon, or null while it lies loose; null is what allows pickup and
        /// runs the despawn timer, and Drop sets it back to null.
        /// </summary>
        public Player Owner
        {
            get;
            set;
        }
       

        public WeaponData weaponParams;

        /// <summary>
        /// Running total of fireRates values, increased once per successful shot.
        /// </summary>
        float firingState = 0;

        /// <summary>
        /// Seconds spent without an owner; reset to zero on every Update while owned.
        /// </summary>
        float destroyTimer = 0;

        /// <summary>
        /// Minigun barrel spin: each shot adds 0.125 and each LateUpdate multiplies it by 0.99, so
        /// it winds down after firing stops.
        /// </summary>
        float minigun_barrel_rotation_speed = 0;

        /// <summary>
        /// Either 0 or 1; selects which of the two minigun frames Draw cuts from the sheet.
        /// </summary>
        int minigun_barrel_rotation = 0;

        /// <summary>
        /// Smoke emitter at the laser's impact point; only created for index 12 and released in
        /// OnDelete.
        /// </summary>
        ParticleSystem laserSmoke;

        /// <summary>
        /// Distance from Position to the nearest ray hit, written by all three raycast callbacks
        /// and read by Shoot and Draw for hit points and beam lengths. A ray that hits nothing
        /// leaves the previous value in place.
        /// </summary>
        float laserSightDistance = 0;

        /// <summary>
        /// True from a successful Shoot until the next LateUpdate; Draw uses it to show the laser
        /// and bolt beams only on frames that fired.
        /// </summary>
        bool isShooting = false;
        /// <summary>
        /// Nearest non-own fixture reported by the laser or bolt ray; cleared in every LateUpdate
        /// so a ray that hits nothing does not reuse an earlier target.
        /// </summary>
        Fixture laser_hitFixture;
        /// <summary>
        /// Looping firing sound for the flamethrower and laser cutter (indices 11 and 12), which
        /// skip the one-shot sound in Shoot; null for every other weapon.
        /// </summary>
        SoundEffectInstance loopSound;


        /// <summary>
        /// Seconds after Drop during which collideCharacter refuses pickups, so the character that
        /// just dropped the gun does not grab it back on the next contact.
        /// </summary>
        float dropFreezeTime = 0;

        /// <summary>
        /// Lights queued by Shoot and Update, drawn in pass 0 and emptied in LateUpdate.
        /// </summary>
        List<Renderer.PointLight> lightQueue;

        /// <summary>
        /// Recoil strength per index; Shoot multiplies it by 62 and applies it against the aim
        /// direction, e.g. the shotgun's 0.06 becomes a force of 3.72.
        /// </summary>
        static float[] recoilForces = new float[]{
            0.01f, // PlasmaBlaster,
            0.06f, //Shotgun,
            0.08f, // Double shotty,
            0.02f, // 556,
            0.025f, // 92,
            0.09f, // sniper
            0.04f, // minigun,
            0.075f, // RL,
            0.04f, // GL,
            0.16f, // berserkercannon
            0.095f, // dark matter gun
            0.001f, //flamethrower
            0.001f, // lasergun
            0.008f, // nailGun
            0.01f, // Disclaucher
            0.04f, //spear gun
            0.06f, // Rapid Plasma
            0.09f, //Boltgun
            0.002f, // Incapacitator
            0.0f, //Mine laucher
            0.06f, //EMP launcher
            0.2f, //Gauss gun
            0.05f, // Mirv launcher
            0.04f, //napalm  launcher

        };


        static Vector3[] flashColors = new Vector3[]{
            Color.CornflowerBlue.ToVector3(),
            Color.Orange.ToVector3(),
            Color.Orange.ToVector3(),
            Color.OrangeRed.ToVector3(),
            Color.Lime.ToVector3(),
            Color.Gray.ToVector3(),
            Color.Yellow.ToVector3(),
            Color.OrangeRed.ToVector3(),
            Color.WhiteSmoke.ToVector3(),
            Color.Red.ToVector3(),
            Color.White.ToVector3(),
            Color.Orange.ToVector3(),
            Color.Red.ToVector3(),
            Color.Gray.ToVector3(),
            Color.White.ToVector3(),
            Color.Gray.ToVector3(),
            Color.Cyan.ToVector3(),
            Color.Yellow.ToVector3(),
            Color.Red.ToVector3(),
            Color.Magenta.ToVector3(), 
            Color.White.ToVector3(), 
            Color.Yellow.ToVector3(),
            Color.OrangeRed.ToVector3()

        };



        /// <summary>
        /// Loads every weapon sound through App.Content. The first 24 entries are indexed directly
        /// by WeaponIndex in Shoot and the constructor, so their order has to match the weapon
        /// tables; indices 16, 22 and 23 reuse the plasma and grenade launcher clips.
        /// </summary>
        public static void LoadSounds()
        {
            weaponSounds = new SoundEffect[]
            {
                App.Content.Get<SoundEffect>( @"sounds\weapons\plasmagun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\shotgun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\supershotgun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\carbine556" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\carbineu92" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\sniper" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\minigun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\rocketlauncher" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\grenadelauncher" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\berserker" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\darkmatter" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\flamethrower" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\laser" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\nailgun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\disclauncher" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\speargun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\plasmagun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\boltgun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\taser" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\mine_place" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\emp" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\gaussgun" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\grenadelauncher" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\grenadelauncher" ),

                App.Content.Get<SoundEffect>( @"sounds\weapons\shotgun_pump" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\weapon_pickup" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\weapon_ready" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\weapon_switch" ),
            };




            // Six variants of a bullet hitting a wall, kept public for the code that handles
            // impacts.
            bulletSounds = new SoundEffect[]
            {
                App.Content.Get<SoundEffect>( @"sounds\weapons\bullet\bullethit_wall_0"),
                App.Content.Get<SoundEffect>( @"sounds\weapons\bullet\bullethit_wall_1"),
                App.Content.Get<SoundEffect>( @"sounds\weapons\bullet\bullethit_wall_2"),
                App.Content.Get<SoundEffect>( @"sounds\weapons\bullet\bullethit_wall_3"),
                App.Content.Get<SoundEffect>( @"sounds\weapons\bullet\bullethit_wall_4"),
                App.Content.Get<SoundEffect>( @"sounds\weapons\bullet\bullethit_wall_5"),
            };

            // One explosion clip each for the grenade, the MIRV grenade and the napalm grenade.
            explosionSounds = new SoundEffect[]
            {
                App.Content.Get<SoundEffect>( @"sounds\weapons\explosions\explosion_grenade" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\explosions\explosion_mirv" ),
                App.Content.Get<SoundEffect>( @"sounds\weapons\explosions\explosion_napalm" ),
            };


        }





        /// <summary>
        /// Builds the single rectangle fixture this weapon has, so every later read of
        /// FixtureList[0] (friction, the collision handler, the collision group handed to
        /// projectiles) means this box.
        /// </summary>
        public Weapon(World pWorld, int pIndex) : base( pWorld)
        {

            WeaponIndex = pIndex;
            // Frame pixels are divided by 32, shrunk to 80 % and scaled by SCALEFACTOR, with
            // density 0.4; the plasma blaster's 16x12 frame gives 16/32*0.8*0.65 = 0.26 by
            // 12/32*0.8*0.65 = 0.195.
            FixtureFactory.CreateRectangle(Frame[pIndex].Width / 32f * .8f * SCALEFACTOR, Frame[pIndex].Height / 32f * .8f * SCALEFACTOR, .4f, Vector2.Zero, Body);
            Body.BodyType = BodyType.Dynamic;
            Body.FixtureList[0].Friction = .5f;
            Body.FixtureList[0].Restitution = .14f;
            // Every contact with the box goes through collideCharacter, which is where pickup
            // happens.
            Body.FixtureList[0].OnCollision += new OnCollisionEventHandler(collideCharacter);

            lightQueue = new List<Renderer.PointLight>();

            // Flamethrower and laser cutter keep one looping sound instance that LateUpdate starts
            // and stops; the laser cutter also creates its impact smoke system up front and adds
            // it to the game scene.
            if(WeaponIndex == 11)
            {
                loopSound = weaponSounds[11].CreateInstance();
            }
            if(WeaponIndex == 12)
            {
                loopSound = weaponSounds[12].CreateInstance();
                laserSmoke = new ParticleSystem( App.Content.Get<ParticleSystemInfo>(@"particles\grenadesmoke"));
                laserSmoke.AddToScene(Main.SCENE_GAME);
            }



        }

        /// <summary>
        /// Builds the weapon in the current level's physics world, so a Level has to be loaded when
        /// this is called.
        /// </summary>
        public static Weapon CreateWeapon(int pIndex)
        {
            return new Weapon(Level.GetPointer().World, pIndex);
        }


        /// <summary>
        /// Contact handler for pickup. The Ragdoll may sit on either fixture of the pair; a weapon
        /// is handed over only when it has no owner and its drop freeze has run out, and the loose
        /// object is deleted only when PickupWeapon returns true. It returns true in every case, so
        /// the contact is never cancelled and the gun still bounces off characters that refuse it.
        /// </summary>
        bool collideCharacter(Fixture f0, Fixture f1, Contact c)
        {

            Ragdoll character = f0.UserData is Ragdoll ? (Ragdoll)f0.UserData : f1.UserData is Ragdoll ? (Ragdoll)f1.UserData : null;
            
            if (character != null)
            {
                if (dropFreezeTime <= 0 && Owner == null )
                {
                    if (character.PickupWeapon(this))
                        Delete();
                }
            }
            
            return true;
        }


        /// <summary>
        /// Fires one shot when pData is non-null and pData.CanShoot holds; otherwise nothing
        /// changes. The aim is the unit vector of Body.Rotation, and recoil, fire-rate bookkeeping,
        /// sound and the isShooting flag are all applied before the per-index spawn.
        /// </summary>
        public void Shoot( WeaponData pData)
        {
            if (pData != null)
            {
                Vector2 direction = Calculator.RadToV2(Body.Rotation);
                if (pData.CanShoot )
                {

                    // Pushes the gun opposite to the aim; the weapon is itself a physics body, so
                    // this is felt as kick.
                    Body.ApplyForce(-direction * recoilForces[WeaponIndex ] * 62);

                    firingState += fireRates[WeaponIndex];

                    // Indices 11 and 12 skip the one-shot sound because LateUpdate drives their
                    // looping instance instead.
                    if(WeaponIndex != 11 && WeaponIndex != 12) // Exception sounds
                        App.AudioPlayer.PlaySound(weaponSounds[WeaponIndex], Position, 1, 0, 400, 1);
                                         
                    isShooting = true;

                    // Most branches pass the weapon's collision group and Owner to what they
                    // spawn; the disc, dark matter and EMP shots are created without the group.
                    switch(WeaponIndex)
                    {
                        case 0: // Plasma Blaster
                            Bullet.CreatePlasma(World, Position + direction * 0.125f, direction * 18, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 2, 2, Color.Cyan.ToVector3()));
                            break;
                        case 1: // Shotgun
                            // Eight pellets with angle offsets (i - 4) * 0.03, from -0.12 to +0.09
                            // rad around Rotation, each at a speed between 8.2 and 8.82.
                            for (int i = 0; i < 8; i++)
                            {
                                float spreadRadians = Rotation + (i - 4) * 0.03f;
                                Bullet.CreateShotgun(World, Position + direction * 0.25f, Calculator.RadToV2(spreadRadians) * (8.2f + (float)(App.Random.NextDouble() * .62f)), Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            }
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 1, 2, Color.Orange.ToVector3()));
                            break;
                        case 2:
                            // Sixteen pellets with offsets (i - 4) * 0.013, from -0.052 to +0.143
                            // rad, at speeds between 9.4 and 10.02.
                            for (int i = 0; i < 16; i++)
                            {
                                float spreadRadians = Rotation + (i - 4) * 0.013f;
                                Bullet.CreateShotgun(World, Position + direction * 0.25f, Calculator.RadToV2(spreadRadians) * (9.4f + (float)(App.Random.NextDouble() * .62f)), Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            }
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 1, 2, Color.Orange.ToVector3()));
                            break;
                        case 3:
                            Bullet.Create556Bullet(World, Position + direction, direction * 10.5f, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 1, 2, Color.Orange.ToVector3()));
                            break;
                        case 4:
                            Bullet.Createu92Bullet(World, Position + direction, direction * 35.5f, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 1, 2, Color.Lime.ToVector3()));
                            break;
                        case 5:
                            Bullet.CreateSniperBullet(World, Position + direction, direction * 159.2f, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 1, 2, Color.Orange.ToVector3()));
                            break;
                        case 6:
                            // Minigun jitter in [-0.015, 0.015) rad; direction is replaced, so the
                            // bullet and the light below both use the jittered aim.
                            float spread = (((float)App.Random.NextDouble())  - .5f) * .03f;
                            direction = Calculator.RadToV2(Body.Rotation + spread);
                            Bullet.Create556Bullet(World, Position + direction, direction * 5.6f, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            // Each shot speeds up the barrel spin that LateUpdate turns into the
                            // animation frame.
                            minigun_barrel_rotation_speed += .125f;
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 1, 2, Color.Orange.ToVector3()));
                            break;
                        case 7:
                            // The rocket starts 0.7 units ahead of the body and gets a force of
                            // 0.35 along the aim plus the same rotation as the gun.
                            Rocket rocket = new Rocket(World, Body.Position + direction * 0.7f, 4, Owner);
                            rocket.Body.ApplyForce(direction * 0.700f / 2);
                            rocket.Body.FixtureList[0].CollisionFilter.CollisionGroup = Body.FixtureList[0].CollisionFilter.CollisionGroup;
                            rocket.Body.Rotation = Body.Rotation;
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 260, 1, 2, Color.Orange.ToVector3()));
                            break;
                        case 8: // GL
                            // Grenades start at the body's centre with no forward offset; only the
                            // 0.15 force moves them away.
                            Grenade grenade = new Grenade(World, Body.Position, 4, Owner);
                            grenade.Body.ApplyForce(direction * 0.3f / 2);
                            grenade.Body.FixtureList[0].CollisionFilter.CollisionGroup = Body.FixtureList[0].CollisionFilter.CollisionGroup;
                            break;
                        case 9:
                            Bullet.CreateBerserker(World, Position + direction, direction * 346f, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 160, 1, 2, Color.Red.ToVector3()));
                            break;
                        case 10:
                            DarkMatterParticle dmp = new DarkMatterParticle(World, Position + direction , direction * 168.2f, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 160, 8, 2, Color.Blue.ToVector3()));
                            break;
                        case 11:
                            // Flames spawn 15.5 units ahead with a tiny velocity, and the light
                            // sits at the same distance.
                            FlameParticle fp = new FlameParticle(World, Position + direction * 15.5f, direction * 0.1f, 0,   Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            fp.AddToScene(Main.SCENE_GAME);
                            lightQueue.Add(new Renderer.PointLight(Position + direction * 15f, 360, 1, 2, Color.Orange.ToVector3()));
                            break;
                        case 12:

                            // Casts 1000 units along the aim; raycastCall_lasergun leaves
                            // laser_hitFixture and laserSightDistance set to the nearest hit that
                            // is not this gun.
                            World.RayCast(raycastCall_lasergun, Body.Position, Body.Position + direction * 1000);
                            if (laser_hitFixture != null)
                            {
                                // Moves the smoke to the hit point using laserSightDistance from
                                // the ray just cast, then tries to emit 10 particles.
                                laserSmoke.Transform.Position = new Vector3(Position + Calculator.RadToV2(Rotation) * laserSightDistance, 0);
                                laserSmoke.ParticleVariance.Position = new Vector3(0.024f);
                                laserSmoke.ParticleVariance.Rotation.Z = 0.3f;
                                laserSmoke.ParticleDelta.Position = new Vector3(0.014f);
                                laserSmoke.ParticleDelta.Rotation.Z = 0.03f;
                                laserSmoke.Priority = 5;
                                laserSmoke.TryEmit(10);
                                Ragdoll hitRagdoll = laser_hitFixture.UserData is Ragdoll ? (Ragdoll)laser_hitFixture.UserData : null;
                                if (hitRagdoll != null)
                                {
                                    // A Ragdoll hit by the laser is passed 0.0013 through TakeHit
                                    // for each shot.
                                    hitRagdoll.TakeHit(laser_hitFixture, .0013f, Owner);
                                }
                            }
                            break;
                        case 13:
                            Bullet.CreateNail(World, Position + direction , direction, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            
                            break;
                        case 14:
                            Bullet.CreateDisc(World, Position + direction * 0.25f, direction, 0, Owner).Body.ApplyForce(direction * 4);
                            break;
                        case 15:

                            Spear spear = new Spear(World, Position + direction*2, direction * 6.6f, Rotation, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            spear.AddToScene(Main.SCENE_GAME);
                            break;
                        case 16:
                            Bullet.CreatePlasma(World, Position + direction, direction * 19, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 2, 2, Color.Cyan.ToVector3()));

                            break;
                        case 17:

                            // Same ray as the laser, but the hit is read as a bolt: push plus
                            // incapacitation.
                            World.RayCast(raycastCall_boltgun, Body.Position, Body.Position + direction * 1000);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 160, 2, 2, Color.Cyan.ToVector3()));
                            if (laser_hitFixture != null)
                            {
                                // Pushes whatever body was hit with a force of 5.25 along the aim,
                                // ragdoll or not.
                                laser_hitFixture.Body.ApplyForce(Calculator.RadToV2(Rotation) * 5.25f);
                                Ragdoll hitRagdoll = laser_hitFixture.UserData is Ragdoll ? (Ragdoll)laser_hitFixture.UserData : null;
                                if (hitRagdoll != null)
                                {
                                    // Only a Ragdoll is incapacitated, with 5 passed to
                                    // Incapacitate.
                                    hitRagdoll.Incapacitate(5, Owner);
                                }
                            }
                            break;
                        case 18:
                            // Incapacitator
                            IncapacitatorBullet ibu = new IncapacitatorBullet(World, Position , direction * 0.4f, 0, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            ibu.AddToScene(Main.SCENE_GAME);
                            break;
                        case 19:
                            // Mines are laid at the gun's own position with a near-zero velocity
                            // and copy the gun's collision group.
                            Mine mine = new Mine(World, this.Position, direction *.001f, Owner);
                            mine.Body.FixtureList[0].CollisionFilter.CollisionGroup = Body.FixtureList[0].CollisionFilter.CollisionGroup;
                            break;
                        case 20:
                            new EMPParticle(World, Position + direction, direction * 168.2f, Owner);
                            break;
                        case 21:
                            // The Gauss slug starts at Position with no forward offset and the
                            // same speed, 346, as the berserker shot.
                            Bullet.CreateGauss(World,Position, direction * 346f, Body.FixtureList[0].CollisionFilter.CollisionGroup, Owner);
                            lightQueue.Add(new Renderer.PointLight(Position + direction, 60, 2, 2, Color.White.ToVector3()));
                            break;
                        case 22: // Mirv GL
                            MirvGrenade mirvgrenade = new MirvGrenade(World, Body.Position, 4, Owner);
                            mirvgrenade.Body.ApplyForce(direction * 0.3f / 2);
                            mirvgrenade.Body.FixtureList[0].CollisionFilter.CollisionGroup = Body.FixtureList[0].CollisionFilter.CollisionGroup;
                            break;
                        case 23: // Napalm GL
                            NapalmGrenade napalmgrenade = new NapalmGrenade(World, Body.Position, 4, Owner);
                            napalmgrenade.Body.ApplyForce(direction * 0.3f / 2);
                            napalmgrenade.Body.FixtureList[0].CollisionFilter.CollisionGroup = Body.FixtureList[0].CollisionFilter.CollisionGroup;
                            break;
                    }

                }


            }
        }

   
        /// <summary>
        /// Sniper sight callback. Own fixtures return 1, letting the ray continue unclipped; any
        /// other fixture returns its fraction f, which clips the ray so later reports can only be
        /// nearer. When RayCast returns, laserSightDistance therefore holds the nearest hit. The
        /// hit point is multiplied by 64 before measuring from Position, so the distance is in the
        /// units Draw adds to Position.
        /// </summary>
        float raycastCall_lasersight(Fixture fix, Vector2 point, Vector2 normal, float f)
        {
            if (!Body.FixtureList.Contains(fix))
            {
                laserSightDistance = Vector2.Distance(Position, point * 64);
                return f;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Same clipping scheme as the sight callback, and it also records the fixture so Shoot can
        /// smoke and damage the nearest hit.
        /// </summary>
        float raycastCall_lasergun(Fixture fix, Vector2 point, Vector2 normal, float f)
        {
            if (!Body.FixtureList.Contains(fix))
            {
                laserSightDistance = Vector2.Distance(Position, point * 64);
                laser_hitFixture = fix;
                return f;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Identical to the laser callback, used by the bolt gun; both write the same shared
        /// fields.
        /// </summary>
        float raycastCall_boltgun(Fixture fix, Vector2 point, Vector2 normal, float f)
        {
            if (!Body.FixtureList.Contains(fix))
            {

                laser_hitFixture = fix;
                laserSightDistance = Vector2.Distance(Position, point * 64);

                return f;
            }
            else
            {
                return 1;
            }
        }
        
        public override void OnDelete()
        {
            // The laser's smoke and the looping sound go with the gun.
            if (laserSmoke != null) { laserSmoke.DeleteDelayed(); }
            if (loopSound != null) { loopSound.Dispose(); }
            base.OnDelete();
        }

        /// <summary>
        /// Per-frame reset run after the update: it spins the minigun down, clears the shot state
        /// and lights, and keeps the looping sound in step with firing.
        /// </summary>
        protected override void LateUpdate(float dt)
        {
            minigun_barrel_rotation_speed *= .99f;
            // The spin modulo 2, truncated, gives frame 0 or 1: a speed of 1.3 shows frame 1, and
            // decaying below 1.0 switches to frame 0.
            minigun_barrel_rotation = (int)(minigun_barrel_rotation_speed % 2);

            // Both are cleared here so the next Shoot starts with no stale hit and Draw stops
            // drawing beams once firing stops.
            laser_hitFixture = null;
            isShooting = false;

            if(loopSound != null)
            {
                // Volume is recomputed each frame from Position, so the loop fades with distance.
                loopSound.Volume = AudioPlayer.CalculateVolume(Position, 100, 1);
                // Only an owned weapon starts or stops its loop, following whether the owner's
                // current weapon reports isShooting; a loose weapon leaves the sound in whatever
                // state it had.
                if (Owner != null)
                {
                    if (Owner.GetCurrentWeapon().isShooting)
                    {
                        if (loopSound.State == SoundState.Stopped)
                            loopSound.Play();
                    }
                    else
                    {
                        if (loopSound.State == SoundState.Playing)
                            loopSound.Stop();
                    }
                }
            }

            // Lights queued since the last reset have had their Draw by now; clearing stops them
            // from being drawn again.
            lightQueue.Clear();
            
            base.LateUpdate(dt);
        }
       
        /// <summary>
        /// Runs the despawn timer and drop freeze, refreshes the sniper sight and flamethrower
        /// pilot light, then after the base update plays reload cues for the owner.
        /// </summary>
        public override void Update(float dt)
        {
            if(Owner == null)
            {
                // After more than 30 seconds without an owner the weapon deletes itself; an owner
                // resets the count.
                destroyTimer += dt;
                if (destroyTimer > WEAPONS_STAY)
                    Delete();
            }
            else
            {
                destroyTimer = 0;
            }
            // Counts the freeze down; a last step can leave it slightly negative for one frame,
            // e.g. 0.01 - 0.016 = -0.006, which the next Update turns into 0. collideCharacter
            // tests <= 0, so both values allow pickup.
            dropFreezeTime = dropFreezeTime > 0 ? dropFreezeTime -= dt : 0;

            // The sniper casts its sight ray every frame, fired or not, so the red dot always
            // follows the aim.
            if (WeaponIndex == 5)
            {
                Vector2 direction = Calculator.RadToV2(Rotation);
                World.RayCast(raycastCall_lasersight, Body.Position, Body.Position + direction * 1000);

            }

            if(WeaponIndex == 11)
            {
                Vector2 direction = Calculator.RadToV2(Rotation);
                // Flamethrower pilot light 15 units ahead, its radius flickering between 20 and 28
                // each frame.
                lightQueue.Add(new Renderer.PointLight(Position + direction * 15, 20 + (float)App.Random.NextDouble() * 8, 3, 8, Color.Cyan.ToVector3()));
            }

            base.Update(dt);

            if(Owner != null)
            {
                // Reload cues come from flags on the owner's current WeaponData, read after
                // base.Update.
                WeaponData data = Owner.GetCurrentWeapon();
                if(data != null)
                {
                    if (data.HasFinishedReloading)
                    {
                        // Ready sound at 0.6 volume when the reload has just finished.
                        App.AudioPlayer.PlaySound(weaponSounds[sfx_weapon_ready], Position, 0.6f, 0, 100, 1);
                    }

                    if (data.HasReloaded)
                    {
                        // Only the shotgun and super shotgun (indices 1 and 2) play the pump sound
                        // when HasReloaded is set.
                        switch(WeaponIndex)
                        {
                            case 1:
                            case 2:
                                App.AudioPlayer.PlaySound(weaponSounds[sfx_shotgun_pump], Position, 0.9f, 0, 40, 1);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releasing the weapon starts a 2-second pickup freeze, and with Owner cleared the next
        /// Update begins the despawn count.
        /// </summary>
        public void Drop()
        {
            dropFreezeTime = 2;
            Owner = null;
        }

        /// <summary>
        /// Draws by render pass: pass 0 sprite, shadow and lights, pass 2 the weapons_n sheet, pass
        /// 3 beams; other passes only get base.Draw.
        /// </summary>
        protected override void Draw(int pPass)
        {
            base.Draw(pPass);

            switch (pPass)
            {
                case 0:

                    // Shadow first at SHADOW_OFFSET; for the minigun the source moves right by one
                    // frame width per barrel step, so Frame[6] (0, 12, 30, 14) becomes (30, 12,
                    // 30, 14) when the barrel index is 1.
                    App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\weapons\weapons"), Position + Renderer.SHADOW_OFFSET, WeaponIndex == 6 ? new Rectangle(Frame[WeaponIndex].X + Frame[WeaponIndex].Width * minigun_barrel_rotation, Frame[WeaponIndex].Y, Frame[WeaponIndex].Width, Frame[WeaponIndex].Height) : Frame[WeaponIndex], Color.Black * Renderer.SHADOW_INTENSITY, Rotation, SCALEFACTOR * Renderer.SHADOW_SCALE * 2, new Vector2(0.5f));
                    App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\weapons\weapons"), Position, WeaponIndex == 6 ? new Rectangle(Frame[WeaponIndex].X + Frame[WeaponIndex].Width * minigun_barrel_rotation, Frame[WeaponIndex].Y, Frame[WeaponIndex].Width, Frame[WeaponIndex].Height) : Frame[WeaponIndex], Color.White, Rotation, 1.3f, new Vector2(0.5f));


                    // Draws every light queued by Shoot and Update since the last LateUpdate.
                    for (int i = 0; i < lightQueue.Count; i++)
                        App.Renderer.DrawLight(lightQueue[i]);

                    switch (WeaponIndex)
                    {
                        case 4:
                            // The U-92 carbine always carries a small green glow at its position.
                            App.Renderer.DrawLight(new Renderer.PointLight(Position, 5, 1, 4, new Vector3(0, 1, 0)));
                            break;
                        case 5:
                            Vector2 laserSight = Position + Calculator.RadToV2(Rotation) * laserSightDistance;
                            // Sniper dot at the sight distance; Vector3.UnitX as a colour is pure
                            // red.
                            App.Renderer.DrawLight(new Renderer.PointLight(laserSight, 8, 16, 4, Vector3.UnitX));
                            break;
                        case 12:
                            // The laser cutter's blue hit light only shows on frames where Shoot
                            // fired.
                            if (isShooting)
                            {
                                Vector2 hit = Position + Calculator.RadToV2(Rotation) * laserSightDistance;
                                App.Renderer.DrawLight(new Renderer.PointLight(hit, 8, 16, 4, Vector3.UnitZ));
                            }
                            break;
                        case 17:
                            if (isShooting)
                            {
                                Vector2 btLight = Position + Calculator.RadToV2(Rotation) * laserSightDistance;
                                App.Renderer.DrawLight(new Renderer.PointLight(btLight, 160, 18, 4, new Vector3(0f, 1f, 1f)));
                            }
                            break;
                       
                    }
                    break;
                case 2:
                    // Same frame from the weapons_n sheet; the minigun's barrel offset is not
                    // applied here, so this pass always uses its first frame.
                    App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\weapons\weapons_n"), Position, Frame[WeaponIndex], Color.White, Rotation, 1.3f, new Vector2(0.5f));
                    break;
                case 3:

                    switch(WeaponIndex)
                    {
                        case 5:
                            // A single texel is stretched to laserSightDistance - 8 by 1, starting
                            // 8 units along the aim with origin (0, 0), so the beam ends at the
                            // hit; at a distance of 200 it covers 8 to 200.
                            App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\weapons\weapons"), Position + Calculator.RadToV2(Rotation) * 8, new Rectangle(0, 127, 1, 1), Color.White * .5f, Rotation, new Vector2(laserSightDistance - 8, 1), new Vector2(0, 0));
                            break;
                        case 12:
                            // The laser cutter's beam uses another texel and is only drawn on
                            // frames that fired.
                            if (isShooting)
                                App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\weapons\weapons"), Position + Calculator.RadToV2(Rotation) * 8, new Rectangle(0, 123, 1, 1), Color.White * .5f, Rotation, new Vector2(laserSightDistance - 8, 1), new Vector2(0, 0));
                            break;
                        case 17:
                            if (isShooting)
                            {
                                // The cast truncates the distance before dividing, so 200 gives 3
                                // tiles of 64 covering 0 to 192, and the remainder up to the hit
                                // is left undrawn.
                                int cellwidth = (int)laserSightDistance / 64;
                                for (int i = 0; i < cellwidth; i++)
                                {
                                    
                                    // Tile i is placed i * 64 along the aim from Position, with
                                    // its origin at the middle of its left edge so the tile runs
                                    // along the aim line.
                                    App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\weapons\bullets"), Position + Calculator.RadToV2(Rotation) * i * 64, new Rectangle(0, 48, 64, 16), Color.White, Rotation, new Vector2(1, 2), new Vector2(0, .5f));

                                }
                            }
                            break;
                    }
                    break;
            }
        }
    }
}
