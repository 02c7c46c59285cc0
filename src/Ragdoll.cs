/*
 * Builds and runs a jointed physics character: sixteen core bodies, plus forty-eight thin segments
 * when TextureName is "Hunter", are linked by breakable revolute joints and by angle joints that
 * act as muscles, and each body keeps its own bleeding particle system in Body.UserData. Bullet
 * contacts and outside calls reach TakeHit, which lowers Health, records the attacker in killer
 * for a few seconds through resetKiller, and sprays blood. Broken joints mark limbs disconnected,
 * start bleeding, and can stop shooting or decapitate. Update advances sound cooldowns,
 * incapacitation shocks, bleeding drain, the jetpack fuel cycle and death, and deletes the corpse
 * after a delay. Draw renders shadows, sprites and normal maps from one shared texture layout, and
 * SwitchWeapon and DropGun attach and release a gun at one palm.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Gamelib;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Assypeli
{
    public class Ragdoll : GameObject
    {
        
        /// <summary>
        /// May be null: the limbs then use collision group 0, releaseGun does nothing, PickupWeapon
        /// refuses, and killInstantly counts no death.
        /// </summary>
        public Player Player{get;set;}
        /// <summary>
        /// Index layout: 0 is the hips, 1 the chest, 2 the body the code calls Chest2, and 3 the
        /// head. Bodies 4 to 9 form the chains 1→4→6→8 and 1→5→7→9, and bodies 10 to 15 form
        /// 0→10→12→14 and 0→11→13→15. Tentacle segments follow from 16. Draw, TakeHit and the joint
        /// wiring all depend on these indices.
        /// </summary>
        public List<Body> Limbs;
        /// <summary>
        /// One flag per core body (0-15), cleared by rJointBroken when a joint above that body
        /// snaps. TakeHit and TakeHitNoBlood subtract Health only for bodies still flagged true, so
        /// shooting a severed piece does no further damage.
        /// </summary>
        private bool[] limbConnected;
        /// <summary>
        /// The constructor wiring relies on this order: 0 is hips-chest, 1 and 2 lead up to the
        /// head, 3 to 8 are the chest-side chains and 9 to 14 the hips-side chains, and tentacle
        /// joints come after. Adding a joint earlier would shift every index that the UserData,
        /// decapitation and disableShooting setup uses.
        /// </summary>
        public List<RevoluteJoint> revoluteJoints;
        /// <summary>
        /// These are the muscles: DisableAllMuscles and EnableAllMuscles toggle every entry so the
        /// body goes limp or holds its pose again.
        /// </summary>
        public List<AngleJoint> angleJoints;
        /// <summary>
        /// Shared by every ragdoll and filled once by the first constructor. The slots are: 0-2
        /// bullet hits, 3-6 body impacts, 7 hurt, 8 gib, 9-13 pain, 14 splatter and 15 the jetpack
        /// loop.
        /// </summary>
        private static SoundEffect[] soundClips;

        #region Location consts
        /// <summary>
        /// Indices into bodyFrames, used by Draw to pick a source rectangle. They are separate from
        /// the Limbs indices, so frame_palm (8) is drawn for bodies 8 and 9.
        /// </summary>
        private const int frame_head = 0;
        private const int frame_chest = 1;
        private const int frame_arse = 2;
        private const int frame_leg_upper = 3;
        private const int frame_leg_lower = 4;
        private const int frame_boot = 5;
        private const int frame_arm_upper = 6;
        private const int frame_arm_lower = 7;
        private const int frame_palm = 8;
        private const int frame_knee = 9;
        #endregion

        #region Timer and decapi variables

        /// <summary>
        /// MASS is the density given to each core fixture. SCALE is 1, so every multiplication by
        /// it in this class leaves values unchanged.
        /// </summary>
        private const float MASS = 1;
        private const float SCALE = 1;
        /// <summary>
        /// Seconds of paralysis left. Update counts it down and gives the muscles back only if the
        /// ragdoll is still alive when it runs out.
        /// </summary>
        private float incapacitationTimer;
        /// <summary>
        /// Raised by 1 on each ElectricShock and decayed by Draw pass 0, which turns it into a cyan
        /// light around the hips.
        /// </summary>
        private float electricShockFlash = 0;

        /// <summary>
        /// Latches true in killInstantly. From then on Update only advances deadTimer toward
        /// CORPSE_STAY and finally deletes the object.
        /// </summary>
        private bool dead = false;
        private float deadTimer = 0;
        /// <summary>
        /// Seconds left during which killer keeps credit for a kill. LateUpdate counts it down and
        /// clears killer when it reaches zero.
        /// </summary>
        private float resetKiller = 0;
        private const float CORPSE_STAY = 15f;
        private Player killer = null;
        /// <summary>
        /// Set by decapitationTrigger; Update treats it the same as Health at or below zero.
        /// </summary>
        private bool isDecapitated = false;

        #endregion

        #region Weapon variables

        /// <summary>
        /// Null while unarmed. While a gun is held, GunJoint[0] is the revolute joint to palm body
        /// 9 and GunJoint[1] the angle joint to body 7.
        /// </summary>
        private Weapon Gun;
        private Joint[] GunJoint;

        public int CurrentWeapon { get; private set; }

        #endregion

        #region Jetpack related stuff
        /// <summary>
        /// Fuel removed per Throttle call. With the default 0.0175 and no refill, a full tank of
        /// 1.0 has 0.0025 left after 57 calls and drops below zero on the 58th.
        /// </summary>
        public float JetPackGasolineDrain { get; set; }
        /// <summary>
        /// Added on each living Update while fuel is below 1, at half rate while CanUseJetPack is
        /// false. The locked-out rate is therefore 0.004125, so refilling from 0 takes about 243
        /// updates.
        /// </summary>
        public float JetPackGasolineReload { get; set; }
        public float JetpackGasoline{get;set;}
        public bool CanUseJetPack{get;set;}

        /// <summary>
        /// Smoke emitter for the jetpack. Update keeps it at the chest, and Throttle emits one
        /// particle per call.
        /// </summary>
        private ParticleSystem jetpackSmoke;

        /// <summary>
        /// This ragdoll's own instance of shared clip 15. Update fades it through jetpackVolume,
        /// and OnDelete disposes it.
        /// </summary>
        private SoundEffectInstance jetpackSound;
        private bool jetpackOn;
        private float jetpackVolume;
        /// <summary>
        /// Seconds accumulated since the last lockout beep.
        /// </summary>
        private float jetpackBeeper;

        /// <summary>
        /// Starts the loop only from the Stopped state. A call made while the previous loop is
        /// still fading out (State Playing) changes nothing, jetpackOn included.
        /// </summary>
        public void BeginJetPack()
        {
            if (CanUseJetPack)
                if (jetpackSound.State == SoundState.Stopped)
                {
                    jetpackSound.Play();
                    jetpackOn = true; 
                }
        }
        /// <summary>
        /// Only clears the flag. Update then fades jetpackVolume down and stops the sound once it
        /// falls below 0.1.
        /// </summary>
        public void EndJetPack()
        {
            jetpackOn = false;
        }
        #endregion

        /// <summary>
        /// How much health (total 1.0f) does this character have left?
        /// </summary>
        public float Health { get; set; }
        /// <summary>
        /// Cooldowns in seconds for LimbHitSound, Scream, GibSound, SplatterSound and PainSound, in
        /// that order. A sound plays only when its slot is at 0 or below and then re-arms it, and
        /// Update counts all slots down by dt.
        /// </summary>
        private float[] soundLimiters;
        public string TextureName { get; set; }
        #region Sounds

        /// <summary>
        /// pVolume comes from limb_onCollision and lies between 0 and 0.9. The sound is placed at
        /// the hips.
        /// </summary>
        private void LimbHitSound(float pVolume)
        {
            if (soundLimiters[0] <= 0)
            {
                // Next(3, 7) picks clip 3 to 6. Physics positions are in metres, and
                // multiplying by 64 gives the pixel space the audio player works in.
                App.AudioPlayer.PlaySound(soundClips[App.Random.Next(3, 7)], Limbs[0].Position * 64f, pVolume, 0, 64, 1);
                // Blocks further impact sounds for half a second, so a pile of limb contacts in
                // one moment gives a single sound.
                soundLimiters[0] = .5f;
            }
        }
        /// <summary>
        /// Placed at the head (body 3). Its 3.5 second cooldown is the longest of the five slots.
        /// </summary>
        private void Scream()
        {
            if (soundLimiters[1] <= 0)
            {
                App.AudioPlayer.PlaySound(soundClips[7], Limbs[3].Position * 64f, 1f, 0, 100, 1);
                soundLimiters[1] = 3.5f;
            }
        }
        private void GibSound()
        {
            if (soundLimiters[2] <= 0)
            {
                App.AudioPlayer.PlaySound(soundClips[8], Limbs[0].Position * 64f, 1f, 0, 100, 1);
                soundLimiters[2] = .5f;
            }
        }

        private void SplatterSound()
        {
            if (soundLimiters[3] <= 0)
            {
                App.AudioPlayer.PlaySound(soundClips[14], Limbs[0].Position * 64f, 2f, 0, 100, 1);
                soundLimiters[3] = .5f;
            }
        }

        private void PainSound()
        {
            if (soundLimiters[4] <= 0)
            {
                // Next(9, 14) picks clip 9 to 13.
                App.AudioPlayer.PlaySound(soundClips[App.Random.Next(9, 14)], Limbs[0].Position * 64f, 1f, 0, 100, 1);
                soundLimiters[4] = .5f;
            }
        }
        /// <summary>
        /// Has no cooldown: every bullet contact plays one of clips 0 to 2.
        /// </summary>
        private void BulletHitSound()
        {
            App.AudioPlayer.PlaySound(soundClips[App.Random.Next(0, 3)], Limbs[0].Position * 64f, 1f, 0, 100, 1);
        }
        #endregion

        /// <summary>
        /// Bodies and joints go into pLevel.World, while registration goes to Level.GetPointer().
        /// Every body is laid out around the origin and moved by pPosition only in the final loop,
        /// so all joints are created between bodies whose relative layout is already final.
        /// </summary>
        public Ragdoll(Level pLevel, Vector2 pPosition, Player pPlayer, string pCharacterName)
        {
            soundLimiters = new float[5];

            // The id counter fills slots 0 to 15 in this exact sequence, and the sound methods
            // index by those numbers.
            if (soundClips == null)
            {
                soundClips = new SoundEffect[16];

                int id = 0;
                for (int i = 0; i < 3; i++)
                {
                    soundClips[id] = App.Content.Get<SoundEffect>("sounds\\character\\bullethit_body_" + i);
                    id++;
                }
                for (int i = 0; i < 4; i++)
                {
                    soundClips[id] = App.Content.Get<SoundEffect>("sounds\\character\\character_hit_" + i);
                    id++;
                }
                soundClips[id] = App.Content.Get<SoundEffect>("sounds\\character\\character_hurts");
                id++;
                soundClips[id] = App.Content.Get<SoundEffect>("sounds\\character\\gib");
                id++;
                for (int i = 0; i < 5; i++)
                {
                    soundClips[id] = App.Content.Get<SoundEffect>("sounds\\character\\pain_" + i);
                    id++;
                }
                soundClips[id] = App.Content.Get<SoundEffect>("sounds\\character\\splatter");
                id++;
                soundClips[id] = App.Content.Get<SoundEffect>("sounds\\character\\jetpack");
            }

            // Sized for the 16 core limbs. Tentacle indices are kept out of it by the "<= 15"
            // checks in TakeHit and rJointBroken.
            limbConnected = new bool[16];
            for (int i = 0; i < 16; i++)
            {
                limbConnected[i] = true;
            }

            // Registers with whatever level Level.GetPointer returns; OnDelete removes the object
            // from that same lookup.
            Level.GetPointer().AddObject(this);
            TextureName = pCharacterName;
            jetpackSmoke = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\smoke"));
            jetpackSmoke.AddToScene(Main.SCENE_GAME);
            jetpackSmoke.Priority = -1;
            jetpackSound = soundClips[15].CreateInstance();
            // Set before any limb exists. In this class only disableShooting clears it again.
            CanShoot = true;

            dead = false;
            this.Player = pPlayer;

            Health = 1f;
            JetpackGasoline = 1f;
            JetPackGasolineDrain = 0.0175f;
            JetPackGasolineReload = 0.00825f;
            
            Limbs = new List<Body>();
            revoluteJoints = new List<RevoluteJoint>();
            angleJoints = new List<AngleJoint>();
            #region Lots'a'code
            
            // Body 0, the hips. It is the reference for Position, for most sound placement and for
            // the shock light.
            Limbs.Add(new Body(pLevel.World));
            Limbs[0].Position = (new Vector2(0.0f, 0.03f))*SCALE;
            
            FarseerPhysics.Factories.FixtureFactory.CreateRectangle(16f*0.01f, 15f*0.01f, MASS*SCALE, Vector2.Zero, Limbs[0]); // Hips
            
            Limbs.Add(new Body(pLevel.World));
            Limbs[1].Position = (new Vector2(0.0f, -0.125f))*SCALE;
            
            FarseerPhysics.Factories.FixtureFactory.CreateRectangle(20f*0.01f, 17.5f*0.01f, MASS, Vector2.Zero, Limbs[1]); // Chest
            
            // Revolute joint 0, between hips and chest. Its Broke event gets hipsJointBroken here
            // and rJointBroken in the shared loop below, and both run, in that order, when it
            // snaps.
            var rjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, Limbs[0], Limbs[1], new Vector2(0.0f, 8.0f*0.01f)*SCALE); // Hips <-> Chest
            // Limits are in radians, so ±0.3 allows roughly 17 degrees either way.
            rjoint.LimitEnabled = true;
            rjoint.UpperLimit = 0.3f;
            rjoint.LowerLimit = -0.3f;
            revoluteJoints.Add(rjoint);
            rjoint.Broke += hipsJointBroken;
            
            Limbs.Add(new Body(pLevel.World));
            Limbs[2].Position = (new Vector2(0, -0.225f))*SCALE;
            FarseerPhysics.Factories.FixtureFactory.CreateRectangle(10f*0.01f, 10f*0.01f, MASS, Vector2.Zero, Limbs[2]);
            
            // Joint 1, from chest to body 2. Together with joint 2 it carries decapitationTrigger,
            // so breaking either one counts as losing the head.
            rjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, Limbs[1], Limbs[2], new Vector2(0.0f, 4.5f*0.01f)*SCALE); // Chest <-> Chest2
            rjoint.LimitEnabled = true;
            rjoint.UpperLimit = 0.4f;
            rjoint.LowerLimit = -0.4f;
            revoluteJoints.Add(rjoint);

            Limbs.Add(new Body(pLevel.World));
            Limbs[3].Position = (new Vector2(0f, -0.325f))*SCALE;
            // Only the head and the palms use circle fixtures; the head's radius is 0.11.
            FarseerPhysics.Factories.FixtureFactory.CreateCircle(11f*0.01f, MASS, Limbs[3]); // Head
            
            rjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, Limbs[2], Limbs[3], new Vector2(0.0f, 4.5f*0.01f)*SCALE); // Chest2 <-> Head
            rjoint.LimitEnabled = true;
            rjoint.UpperLimit = 0.4f;
            rjoint.LowerLimit = -0.4f;
            revoluteJoints.Add(rjoint);

            // add angle joint for neck/head
            AngleJoint ajoint = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(pLevel.World, Limbs[1], Limbs[3]);
            // Angle joint 0 ties the head's angle to the chest, not to body 2 between them.
            ajoint.Softness = 0.4f;
            angleJoints.Add(ajoint);

            // add angle joint for neck/torso
            ajoint = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(pLevel.World, Limbs[0], Limbs[1]);
            ajoint.Softness = 0.26f;
            angleJoints.Add(ajoint);

            //
            // Rear arm + leg code
            //
            for (int limb = 0; limb < 6; ++limb)
            {
                // Each loop turn builds one body, 4 + limb. Even limbs get side -1 and odd limbs
                // +1.
                int side = limb % 2 == 0 ? -1 : 1;
                // x scales 0.16 by 1, 1.8 or 2.38 for the three tiers. For limb 4 (body 8, side
                // -1) this gives x = 0.16 × -1 × 2.38 = -0.3808, and y is -0.155 for every tier.
                Vector2 offset = new Vector2(0.16f * side * (limb < 2 ? 1f : limb < 4 ? 1.8f : 2.38f), -0.155f) * SCALE;
                // Parent body: limbs 0 and 1 hang from the chest, limb 2 from body 4, limb 3 from
                // body 5, limb 4 from body 6 and limb 5 from body 7.
                int joint = limb < 2 ? 1 : 4 + limb - 2;

                Limbs.Add(new Body(pLevel.World));
                Limbs[4 + limb].Position = offset;
                
                if (limb < 4)
                {
                    // arms and legs
                    FarseerPhysics.Factories.FixtureFactory.CreateRectangle(0.16f, 0.10f, MASS, Vector2.Zero, Limbs[4 + limb]);

                    // The anchor lies 0.078 toward the parent, opposite in sign to side. Unlike
                    // the other loop, these revolute joints get no angle limits.
                    rjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, Limbs[joint], Limbs[4 + limb], new Vector2(0.078f * -side, 0.00f) * SCALE);
                    revoluteJoints.Add(rjoint);

                    // add angle joint
                    ajoint = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(pLevel.World, Limbs[joint], Limbs[4 + limb]);
                    ajoint.Softness = 0.8f;
                    // The first tier (bodies 4 and 5) is pulled toward ±0.8 rad with a looser
                    // softness of 0.85 instead of 0.8.
                    if (limb < 2)
                    {
                        ajoint.TargetAngle = 0.8f * side;
                        ajoint.Softness = 0.85f;
                    }
                    angleJoints.Add(ajoint);
                }
                else
                {
                    // palms
                    FarseerPhysics.Factories.FixtureFactory.CreateCircle(0.055f, MASS, Limbs[4 + limb]);

                    // Palm bodies 8 and 9 are anchored 0.04 from their own centre toward the
                    // forearm.
                    rjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, Limbs[joint], Limbs[4 + limb], new Vector2(0.04f * -side, 0.00f) * SCALE);
                    revoluteJoints.Add(rjoint);

                    // add angle joint
                    ajoint = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(pLevel.World, Limbs[joint], Limbs[4 + limb]);
                    ajoint.Softness = 0.8f;
                    angleJoints.Add(ajoint);
                }
            }

            //
            // Front arm + leg code
            //
            for (int limb = 0; limb < 6; ++limb)
            {
                // Builds bodies 10 to 15 below the hips; the same even/odd rule picks the side.
                float side = 1.0f * (limb % 2 == 0 ? -1 : 1);
                // The tier multipliers 1, 2 and 2.65 give y offsets of 0.155, 0.31 and 0.41075,
                // with x fixed at ±0.038.
                float mult = (1.0f * SCALE) * (limb < 2 ? 1f : limb < 4 ? 2f : 2.65f);
                Vector2 offset = new Vector2(0.038f * side, mult * 0.155f);
                // The first two hang from the hips (body 0). Later ones hang from body 10 + limb -
                // 2, which gives the chains 0→10→12→14 and 0→11→13→15.
                int joint = limb < 2 ? 0 : 10 + limb - 2;

                Limbs.Add(new Body(pLevel.World));
                Limbs[10 + limb].Position = offset;

                if (limb < 4)
                {
                    // arms and legs
                    FarseerPhysics.Factories.FixtureFactory.CreateRectangle(0.10f, 0.22f, MASS, Vector2.Zero, Limbs[10 + limb]);

                    // Anchored 0.105 up the child's long axis and limited to ±0.8 rad.
                    rjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, Limbs[joint], Limbs[10 + limb], new Vector2(0, -0.105f) * SCALE);
                    rjoint.LimitEnabled = true;
                    rjoint.UpperLimit = 0.8f;
                    rjoint.LowerLimit = -0.8f;
                    revoluteJoints.Add(rjoint);
                    
                    ajoint = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(pLevel.World, Limbs[joint], Limbs[10 + limb]);
                    ajoint.Softness = 0.8f;
                    if (limb < 2)
                    {
                        // Body 10 (side -1) aims at +0.12 rad and body 11 at -0.12.
                        ajoint.TargetAngle = 0.12f * -side;
                    }
                    angleJoints.Add(ajoint);
                }
                else
                {
                    // palms
                    FarseerPhysics.Factories.FixtureFactory.CreateCircle(0.05f, MASS, Limbs[10 + limb]);
                    
                    // The end bodies 14 and 15 get a short 0.022 anchor and ±0.4 rad limits.
                    rjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, Limbs[joint], Limbs[10 + limb], new Vector2(0, -0.022f) * SCALE);
                    rjoint.LimitEnabled = true;
                    rjoint.UpperLimit = 0.4f;
                    rjoint.LowerLimit = -0.4f;
                    revoluteJoints.Add(rjoint);
                    
                    ajoint = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(pLevel.World, Limbs[joint], Limbs[10 + limb]);
                    ajoint.Softness = 0.8f;
                    angleJoints.Add(ajoint);
                }
            }

            // Only the exact name "Hunter" adds tentacles. Draw checks the same string to render
            // them, and the bleed effect below switches to its _predator variant for it.
            if (TextureName == "Hunter")
            {
                // Predator's super-effective tentacles.

                for (int tentacle = 0; tentacle < 12; ++tentacle)
                {
                    // Twelve tentacles of four segments each become bodies 16 to 63. Because 16 is
                    // a multiple of 4, segment number = body index % 4, which Draw uses to taper
                    // them.
                    for (int partition = 0; partition < 4; ++partition)
                    {
                        var prevLimb = new Body(pLevel.World);
                        Limbs.Add(prevLimb);
                        // Positions are relative to the head's origin-based spot: tentacle 0 sits
                        // at x -0.096 and tentacle 11 at x +0.08. Segments are 0.08 apart in y,
                        // starting at -0.06, and each fixture has density 0.01.
                        prevLimb.Position = Limbs[3].Position + new Vector2((tentacle - 6) * 0.016f, (partition * 0.08f) - 0.06f) * SCALE;
                        FarseerPhysics.Factories.FixtureFactory.CreateRectangle(0.012f, 0.006f, 0.01f, Vector2.Zero, prevLimb);

                        // Segment 0 joins the head. Every later segment joins the body just before
                        // it in Limbs, which is the previous segment because each one is appended
                        // right after it.
                        var mjoint = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(pLevel.World, (partition == 0) ? Limbs[3] : Limbs[Limbs.IndexOf(prevLimb) - 1], prevLimb, new Vector2(0f, -0.0029f) * SCALE);
                        revoluteJoints.Add(mjoint);

                        var bjoint = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(pLevel.World, (partition == 0) ? Limbs[3] : Limbs[Limbs.IndexOf(prevLimb) - 1], prevLimb);
                        bjoint.Softness = 0.9f;
                        // The targets fan out from -0.84 rad for tentacle 0 to +0.70 rad for
                        // tentacle 11.
                        bjoint.TargetAngle = (tentacle - 6) * 0.14f;
                        angleJoints.Add(bjoint);
                    }
                }
            }

            //
            // Handle event handling + collision disabling
            //
            foreach (var it in revoluteJoints)
            {
                // Joined bodies do not collide with each other. Every revolute joint, tentacles
                // included, breaks past a Breakpoint of 40 and reports to rJointBroken.
                it.CollideConnected = false;
                it.Breakpoint = 40f;
                it.Broke += rJointBroken;
            }

            // Groups we speak, dismembering eal

            revoluteJoints[0].UserData = new int[] { 0, 10, 11, 12, 13, 14, 15 }; // 0: hips/chest
            // Each list names the core bodies that are cut off when its joint breaks: the joint's
            // child and everything further down that chain. Joints 1 and 2 and all tentacle joints
            // get no list.
            revoluteJoints[3].UserData = new int[] { 4, 6, 8 };

            revoluteJoints[5].UserData = new int[] { 6, 8 };
            revoluteJoints[7].UserData = new int[] { 8 };

            revoluteJoints[4].UserData = new int[] { 5, 7, 9 };
            revoluteJoints[6].UserData = new int[] { 7, 9 };
            revoluteJoints[8].UserData = new int[] { 9 };
                                            
            revoluteJoints[9].UserData = new int[] { 10, 12, 14 };
            revoluteJoints[11].UserData = new int[] { 12, 14 };
            revoluteJoints[13].UserData = new int[] { 14 };

            revoluteJoints[10].UserData = new int[] { 11, 13, 15 };
            revoluteJoints[12].UserData = new int[] { 13, 15 };
            revoluteJoints[14].UserData = new int[] { 15 };

            // Head must be broken off to decapitate
            revoluteJoints[1].Broke += decapitationTrigger;
            revoluteJoints[2].Broke += decapitationTrigger;

            // Disable shooting upon severing an arm
            revoluteJoints[4].Broke += disableShooting;
            // Joints 4, 6 and 8 form the chest→5→7→9 chain whose palm and forearm hold the gun, so
            // losing any of them stops shooting.
            revoluteJoints[6].Broke += disableShooting;
            revoluteJoints[8].Broke += disableShooting;

            #endregion

            // Adding everything to physics world:
            foreach (var it in Limbs)
            {
                // Registers the body with PhysicsObject, makes it dynamic, and only now moves it
                // from the origin-based layout to pPosition.
                PhysicsObject.AddBody(it);
                it.BodyType = BodyType.Dynamic;
                it.Position += pPosition;

                foreach (var f in it.FixtureList) {
                    f.Friction = 0.4f;
                    f.Restitution = 0.15f;
                    // Negative groups keep a ragdoll's fixtures from colliding with one another:
                    // player Index 0 gives -1, Index 1 gives -2, and so on. Without a Player the
                    // group is 0 and the limbs may collide among themselves.
                    short collisionGroup = (short)(pPlayer == null ? 0 : -((int)pPlayer.Index + 1));
                    f.CollisionFilter.CollisionGroup = collisionGroup;
                    // Both handlers run on contacts of every limb fixture, and both always return
                    // true, so no contact is cancelled.
                    f.OnCollision += this.bulletCollision;
                    f.OnCollision += this.limb_onCollision;
                    // Fixture.UserData points back to this ragdoll, while Body.UserData, set
                    // below, holds the bleed emitter.
                    f.UserData = this;
                }

                // Add particle system for bleeding:

                var bleedviz = new ParticleSystem(App.Content.Get<ParticleSystemInfo>("particles\\bloodtrip" + (TextureName == "Hunter" ? "_predator" : "")));
                // Each body's bleed emitter lives in Body.UserData. TakeHit, EnableBlood, Update,
                // Draw-side positioning and OnDelete all cast it back to ParticleSystem, so
                // nothing else may be stored there.
                bleedviz.ParticleDelta = new Transform();
                bleedviz.ParticleVariance = new Transform();
                bleedviz.ParticleVariance.Position = new Vector3(0.08f, 0.08f, 0);
                
                bleedviz.AddToScene(Main.SCENE_GAME);
                bleedviz.Priority = 1;
                bleedviz.ParticlesPerEmit = 8;
                
                it.UserData = bleedviz;
            }
                        
        }

        #region Ragdoll mechanics
        /// <summary>
        /// Paralyses the character and causes shocking.
        /// </summary>
        /// <param name="pSeconds">For how long the incapacitation lasts</param>
        public void Incapacitate(float pSeconds, Player pSender)
        {
            // resetKiller is set to the paralysis length, so the sender keeps kill credit for as
            // long as the shocks last, and longer than TakeHit's 4 seconds if pSeconds is larger.
            killer = pSender; resetKiller = pSeconds;
            // DisableAllMuscles already calls DropGun, so the next line is a second attempt at the
            // same release.
            DisableAllMuscles();
            DropGun();
            incapacitationTimer = pSeconds;
        }

        /// <summary>
        /// Shocks a character slightly.
        /// </summary>
        /// <param name="pForce">How violently the character is shocked.</param>
        public void ElectricShock(float pForce)
        {
            electricShockFlash++;
            // Next(4, 15) picks bodies 4 to 14, so shocks never push the hips, chest, body 2,
            // head, body 15 or a tentacle.
            int limb = App.Random.Next(4, 15);
            if (Health > 0)
            {
                // About one call in five asks for a pain sound, which is still subject to its
                // cooldown.
                if (App.Random.Next() % 5 == 0)
                {
                    PainSound();
                }
                // Health can drop to or below zero here without a kill; Update notices it on its
                // next run and calls killInstantly.
                Health -= 0.01f;
                
            }
            // The push has a random direction and a strength of pForce × 10. From Update, pForce
            // is incapacitationTimer × 0.2, so with 3 seconds left the push is 3 × 0.2 × 10 = 6.
            Limbs[limb].ApplyForce(Vector2.Normalize(new Vector2((float)App.Random.NextDouble() - 0.5f, (float)App.Random.NextDouble() - 0.5f)) * pForce * 10f);
        }

        /// <summary>
        /// Creates a new weapon for the character. Plays a sound. Input must be valid.
        /// </summary>
        /// <param name="pNext">New weapon's index</param>
        /// <returns>Returns null if shooting is disabled.</returns>
        public Weapon SwitchWeapon(int pNext)
        {
            if (CanShoot)
            {
                // Sound 27 of the shared weapon table, placed at the hips.
                App.AudioPlayer.PlaySound(Weapon.weaponSounds[27], Limbs[0].Position * 64f, 1f, 0, 100, 1);

                Level lvl = Level.GetPointer();
                if (Gun != null)
                    Gun.Delete();
                Gun = Weapon.CreateWeapon(pNext);
                // The gun takes palm 9's rotation and sits at the palm in pixels (× 64) plus its
                // Origin offset rotated by that angle. For example, an origin of (10, 0) at
                // rotation π/2 becomes (0, 10).
                Gun.Rotation = Limbs[9].Rotation;

                Gun.Position = Limbs[9].Position * 64.0f + Vector2.Transform(Weapon.Origin[pNext], Matrix.CreateRotationZ(Gun.Rotation));
                // Shares the palm's collision group, so with a negative player group the gun and
                // its owner's limbs ignore each other.
                Gun.Body.FixtureList[0].CollisionFilter.CollisionGroup = Limbs[9].FixtureList[0].CollisionFilter.CollisionGroup;

                GunJoint = new Joint[2];
                // Pins the gun to palm 9. The angle joint on the next line holds its angle
                // relative to forearm 7, with a fairly stiff softness of 0.25.
                GunJoint[0] = FarseerPhysics.Factories.JointFactory.CreateRevoluteJoint(Gun.World, Gun.Body, Limbs[9], Vector2.Zero);
                GunJoint[1] = FarseerPhysics.Factories.JointFactory.CreateAngleJoint(Gun.World, Gun.Body, Limbs[7]);
                (GunJoint[1] as AngleJoint).Softness = 0.25f;

                // Only the palm joint gets an explicit breakpoint, 16. Each joint's Broke handler
                // removes the other joint and then drops the gun.
                GunJoint[0].Breakpoint = 16.0f;
                GunJoint[0].Broke += this.breakGunJointA;
                GunJoint[1].Broke += this.breakGunJointR;

                // One priority above the ragdoll, so the gun draws on top of the body.
                Gun.Priority = this.Priority + 1;
                Gun.AddToScene(Main.SCENE_GAME);
                Gun.Owner = this.Player;

                return Gun;
            }
            else return null;
        }
        
        /// <summary>
        /// Makes the character take a significant hit. Produces blood.
        /// </summary>
        /// <param name="pFixture">The fixture that got bullet sprayed.</param>
        /// <param name="pForce">How significant is the given hit.</param>
        /// <param name="pKiller">Who shot the character.</param>
        public void TakeHit(Fixture pFixture, float pForce, Player pKiller)
        {
            // Works on the body, not the fixture: damage, bleeding and decals all use the whole
            // limb.
            Body f = pFixture.Body;
            if (Health > 0)
            {
                // Record who damaged the player the most,
                // so we can properly reward a player who finally kills an enemy
                killer = pKiller;
                // Gives the attacker a 4 second window in which a death, including one from later
                // bleeding, is credited to them.
                resetKiller = 4f;

                var limb = Limbs.IndexOf(f);
                // Tentacles (index 16 and up) and already severed limbs splatter and bleed but
                // cost no Health. A core hit with pForce 0.05 removes 0.15.
                if (Limbs.IndexOf(f) <= 15 && limbConnected[Limbs.IndexOf(f)])
                {
                    PainSound();
                    Health -= (pForce * 3f);
                }
                SplatterSound();
                if (Health <= 0 && !dead)
                {
                    killInstantly(null,0f);
                }
            }
            // Blood runs even when Health is already gone. pForce 0.05 gives 250 particles, and
            // the emitter is restarted for 2 seconds.
            int amt = (int)(5000f * pForce);

            ((ParticleSystem)f.UserData).TryEmit(amt);
            ((ParticleSystem)f.UserData).Start(2f); // Tell death-particle to live longer

            Level level = Level.GetPointer();
            
            // Twelve decals land up to 32 pixels from the body's pixel position, since (pos × 2 +
            // dir × r) × 32 = pos × 64 + dir × r × 32 with r below 1. Each gets a random size, a
            // random rotation and a random fraction of the particle colour.
            for (int i = 0; i < 12; i++)
            {
                level.CreateDecal(
                    new Rectangle(32, 0, 32, 32),
                    (((f.Position * 2f) + Vector2.Normalize(new Vector2((float)(App.Random.NextDouble() - 0.5), (float)(App.Random.NextDouble() - 0.5))) * (float)App.Random.NextDouble()) * 32f),
                    ((float)App.Random.NextDouble() + 0.1f) * 0.75f,
                    ((ParticleSystem)f.UserData).ParticleColor * ((float)App.Random.NextDouble() * 0.99f),
                    (float)App.Random.NextDouble() * MathHelper.TwoPi);
            }
        }

        /// <summary>
        /// Makes the character take a significant hit. Doesn't produce blood.
        /// </summary>
        /// <param name="pFixture">The fixture that got bullet sprayed.</param>
        /// <param name="pForce">How significant is the given hit.</param>
        /// <param name="pKiller">Who shot the character.</param>
        public void TakeHitNoBlood(Fixture pFixture, float pForce, Player pKiller)
        {
            // Mirrors TakeHit without the splatter sound, particles or decals, and does nothing at
            // all once Health is at or below zero.
            if (Health > 0)
            {
                Body f = pFixture.Body;

                // Record who damaged the player the most,
                // so we can properly reward a player who finally kills an enemy
                killer = pKiller;
                resetKiller = 4f;

                var limb = Limbs.IndexOf(f);
                if (Limbs.IndexOf(f) <= 15 && limbConnected[Limbs.IndexOf(f)])
                {
                    PainSound();
                    Health -= (pForce * 3f);
                }
                if (Health <= 0 && !dead)
                {
                    killInstantly(null, 0f);
                }
            }
        }
        #endregion

        #region AI character interface functions
        /// <summary>
        /// Handles either fixture order: the fixture whose body holds a Bullet in Body.UserData is
        /// the bullet and the other body is the target. Contacts without a bullet do nothing here.
        /// The hit force is the bullet's mass times its NormalizedLifeTime, and TakeHit receives
        /// the target body's first fixture.
        /// </summary>
        private bool bulletCollision(Fixture f0, Fixture f1, FarseerPhysics.Dynamics.Contacts.Contact c)
        {
            var bullet = (f0.Body.UserData is Bullet) ? (Bullet)f0.Body.UserData : ((f1.Body.UserData is Bullet) ? (Bullet)f1.Body.UserData : null);
            var target = (f0.Body.UserData is Bullet) ? f1.Body : ((f1.Body.UserData is Bullet) ? f0.Body : null);
            if (bullet != null)
            {
                BulletHitSound();
                TakeHit(target.FixtureList[0], bullet.Body.Mass * bullet.NormalizedLifeTime, bullet.Owner);
            }
            return true;
        }
        /// <summary>
        /// Does nothing without a Player, and Gun then stays set. Otherwise it moves the gun to
        /// group 0 so it collides with everything, stores the player's weapon state from
        /// DisableCurrentWeapon, drops it and clears Gun.
        /// </summary>
        private void releaseGun()
        {
            if (this.Player != null)
            {
                Gun.Body.FixtureList[0].CollisionFilter.CollisionGroup = 0;
                Gun.weaponParams = this.Player.DisableCurrentWeapon();
                Gun.Drop();
                Gun = null;
            }
        }
        /// <summary>
        /// Removes both gun joints from the world before release, so the gun body falls free of the
        /// palm and forearm.
        /// </summary>
        public void DropGun()
        {
            if (Gun != null)
            {
                Gun.World.RemoveJoint(GunJoint[0]);
                Gun.World.RemoveJoint(GunJoint[1]);
                releaseGun();
            }
        }

        /// <summary>
        /// Handler for the angle joint GunJoint[1]: it removes the palm joint as well, then
        /// releases the gun through DropGun.
        /// </summary>
        private void breakGunJointR(Joint j, float f)
        {
            if (Gun != null)
            {
                Gun.World.RemoveJoint(GunJoint[0]);
                DropGun();
            }
        }

        /// <summary>
        /// Handler for the palm joint GunJoint[0]: it removes the angle joint as well, then
        /// releases the gun through DropGun.
        /// </summary>
        private void breakGunJointA(Joint j, float f)
        {
            if (Gun != null)
            {
                Gun.World.RemoveJoint(GunJoint[1]);
                DropGun();
            }
        }

        public bool CanShoot { get; set; }

        /// <summary>
        /// Hooked to the gun-arm joints 4, 6 and 8. CanShoot stays false for the rest of this
        /// body's life unless outside code sets it, which also makes SwitchWeapon return null.
        /// </summary>
        private void disableShooting(Joint j, float f)
        {
            CanShoot = false;
            DropGun();
        }

        /// <summary>
        /// Hooked to joints 1 and 2. It only sets isDecapitated; the kill itself happens in the
        /// next Update.
        /// </summary>
        private void decapitationTrigger(Joint j, float f)
        {
            DropGun();
            DisableAllMuscles();
            isDecapitated = true;
            SplatterSound();
        }

        /// <summary>
        /// Its signature matches Joint.Broke, but it is only called directly with (null, 0). Kill
        /// credit goes to killer if one is still recorded: +1 for another player, or -1 when the
        /// killer is this ragdoll's own Player.
        /// </summary>
        private void killInstantly(Joint j, float f)
        {
            // Runs only once, because dead latches, with or without a Player.
            if (!dead)
            {
                if (killer != null)
                {
                    if (killer != this.Player)
                        killer.Kills += 1;
                    else killer.Kills -= 1;
                    killer = null; resetKiller = 0;
                    
                }
                Health = 0f; // Kill character if not already dead.

                // Moves the first fixture of every body, tentacles included, into a random group
                // from -4 to -7, so the corpse's pieces stop colliding with one another.
                short group = (short)-App.Random.Next(4, 8);
                foreach (var it in Limbs)
                {
                    it.FixtureList[0].CollisionFilter.CollisionGroup = group;
                }
                DisableAllMuscles();
                dead = true; DropGun();
                if (this.Player != null) this.Player.Deaths += 1;
            }
        }

        /// <summary>
        /// Also calls DropGun, so every caller that goes limp releases the gun too.
        /// </summary>
        private void DisableAllMuscles()
        {
            for (int i = 0; i < angleJoints.Count; i++)
            {
                angleJoints[i].Enabled = false;
            }
            DropGun();
        }
        /// <summary>
        /// Re-enables only the angle joints. It does not restore CanShoot or re-attach a gun.
        /// </summary>
        private void EnableAllMuscles()
        {
            for (int i = 0; i < angleJoints.Count; i++)
            {
                angleJoints[i].Enabled = true;
            }
        }

        /// <summary>
        /// Bullet contacts are left to bulletCollision. For other contacts, the volume is the sum
        /// of both bodies' speeds clamped to 3, times 0.3: speeds 2 and 1.5 give 3.5, clamped to 3,
        /// so 0.9.
        /// </summary>
        private bool limb_onCollision(Fixture f0, Fixture f1, FarseerPhysics.Dynamics.Contacts.Contact c)
        {
            if (!(f0.UserData is Bullet) && !(f1.UserData is Bullet))
            {
                float volume;
                Vector2 limbSpeed = f0.Body.LinearVelocity;
                volume = MathHelper.Clamp(limbSpeed.Length() + f1.Body.LinearVelocity.Length(), 0f, 3f) * 0.3f;

                LimbHitSound(volume);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Starts the emitter without a duration. Broken joints use this, while TakeHit restarts it
        /// with 2 seconds.
        /// </summary>
        private void EnableBlood(int pIndex)
        {
            ((ParticleSystem)Limbs[pIndex].UserData).Start();
        }
        private void EnableBlood(int pIndex, float pTime)
        {
            ((ParticleSystem)Limbs[pIndex].UserData).Start(pTime);
        }

        /// <summary>
        /// Marks every body in the joint's int[] list as disconnected. Joints 1 and 2 and the
        /// tentacle joints carry no list, so the loop cannot run for them and the empty catch lets
        /// the method go on. Bleeding then starts on both joined bodies.
        /// </summary>
        private void rJointBroken(Joint j, float f)
        {
            try
            {
                int[] arr = (int[])j.UserData;
                for (int i = 0; i < arr.Length; ++i)
                {
                    limbConnected[arr[i]] = false;
                }
            }
            catch { }

            EnableBlood(Limbs.IndexOf(j.BodyA));
            EnableBlood(Limbs.IndexOf(j.BodyB));
            // The child body (BodyB) is marked disconnected, unless it is a tentacle.
            if (Limbs.IndexOf(j.BodyB) <= 15) { limbConnected[Limbs.IndexOf(j.BodyB)] = false; }
            GibSound();
        }

        /// <summary>
        /// Runs before rJointBroken on joint 0, so the hips-chest split also gets that joint's
        /// disconnect list and a second gib sound request, which the gib cooldown blocks.
        /// </summary>
        private void hipsJointBroken(Joint j, float f)
        {
            EnableBlood(Limbs.IndexOf(j.BodyA)); 
            EnableBlood(Limbs.IndexOf(j.BodyB));
            Scream();
            GibSound();
        }
        
        #region AI interface

        /// <summary>
        /// Activates jetpack, uses gasoline.
        /// </summary>
        public void Throttle()
        {
            // Pushes the chest (body 1) along Calculator.RadToV2 of its rotation minus a quarter
            // turn. Fuel can end slightly below 0: for example, 0.01 minus 0.0175 leaves -0.0075,
            // which Update turns into a lockout.
            if (JetpackGasoline > 0f && CanUseJetPack)
            {
                Vector2 dir = Calculator.RadToV2(Limbs[1].Rotation - (MathHelper.PiOver2));
                Limbs[1].ApplyForce(dir * 1f * SCALE);

                JetpackGasoline = (JetpackGasoline > 0) ? JetpackGasoline - JetPackGasolineDrain : 0;
                jetpackSmoke.TryEmit(1);
            }
        }

        /// <summary>
        /// Turns character to given side. If value 0, doesn't turn.
        /// </summary>
        /// <param name="pSide">Left or right</param>
        public void Lean(int pSide)
        {
            // Twists chest and head with equal torque, 0.03 per unit of pSide. The sign of pSide
            // picks the direction, and 0 applies no torque.
            Limbs[1].ApplyTorque((pSide * 0.03f) * SCALE);
            Limbs[3].ApplyTorque((pSide * 0.03f) * SCALE);
        }
        /// <summary>
        /// Shoot with current weapon
        /// </summary>
        /// <param name="pData">Weapon data with shooting variables.</param>
        public void Shoot(WeaponData pData)
        {
            // Needs both a held gun and an intact gun arm; otherwise the call is ignored.
            if (Gun != null && CanShoot)
            {
                Gun.Shoot(pData);
            }
        }
        #endregion

        public override void Update(float dt)
        {
            // Volume is the distance factor from AudioPlayer at the chest's pixel position times
            // last update's fade level. The next line moves the fade halfway to 1 per update while
            // on (0 → 0.5 → 0.75) and a quarter of the way to 0 while off.
            jetpackSound.Volume = AudioPlayer.CalculateVolume(Limbs[1].Position*64, 200, 1) * jetpackVolume;
            jetpackVolume = (jetpackOn) ? MathHelper.Lerp(jetpackVolume, 1.0f, 0.5f) : MathHelper.Lerp(jetpackVolume, 0.0f, 0.25f);
            if (!jetpackOn)
            {
                // The sound stops only after fading below 0.1, so releasing the jetpack trails off
                // rather than cutting out.
                if (jetpackVolume < 0.1f && jetpackSound.State == SoundState.Playing)
                {
                    jetpackSound.Stop();
                }
            }
            
            for (int i = 0; i < soundLimiters.Length; i++)
            {
                // Each cooldown drops by dt and settles at 0.
                soundLimiters[i] = (soundLimiters[i] > 0) ? soundLimiters[i] - dt : soundLimiters[i] = 0;
            }
            
            #region Handling timed incapacitation
            if (incapacitationTimer > 0)
            {
                incapacitationTimer -= dt;
                // Roughly one update in nine delivers a shock, whose strength shrinks as the timer
                // runs out.
                if (App.Random.Next() % 9 == 0)
                {
                    ElectricShock(incapacitationTimer * 0.2f);
                }
                // A ragdoll that died while paralysed stays limp; muscles return only for a
                // survivor.
                if (incapacitationTimer <= 0 && !dead) // Reset to life when out of incapacitation
                {
                    EnableAllMuscles();
                    incapacitationTimer = 0;
                }
            }
            #endregion

            #region Bleeding etc.

            // Moves every emitter to its body's pixel position each update, whether or not it is
            // emitting.
            for (int i = 0; i < Limbs.Count; i++)
            {
                ((ParticleSystem)Limbs[i].UserData).Transform.Position = new Vector3(Limbs[i].Position, 0.0f) * 32f * 2;
                
                // Each emitting limb drains 0.00025 Health per update while alive, so two bleeding
                // limbs empty a full 1.0 in 2000 updates. Each emitting limb also adds one decal
                // per update.
                if (((ParticleSystem)Limbs[i].UserData).IsEmitting)
                {
                    Level lvl = Level.GetPointer();

                    // Slay character slowly while any limb is bleeding
                    if (!dead)
                        Health -= (0.00025f);
                    
                    // Create blood
                    float unscale = (float)App.Random.NextDouble() * 0.8f;
                    // unscale, between 0 and 0.8, ties spread, size and fading together. A wider
                    // spread gives a bigger but fainter decal, because the colour is scaled by a
                    // random value up to 1 - unscale.
                    lvl.CreateDecal(
                        new Rectangle(32, 0, 32, 32),
                        (((Limbs[i].Position * 2f) + new Vector2((float)(App.Random.NextDouble() - 0.5), (float)(App.Random.NextDouble() - 0.5)) * unscale) * 32f),
                    unscale * ((float)App.Random.NextDouble() + 0.1f),
                    ((ParticleSystem)Limbs[i].UserData).ParticleColor * ((float)App.Random.NextDouble() * (1f - unscale)),
                    (float)App.Random.NextDouble() * MathHelper.TwoPi);
                }
            }
            
            #endregion
            // The first update at zero Health or after decapitation kills. Later updates only
            // count toward CORPSE_STAY (15) seconds before deletion, and base.Update runs only in
            // the living branch.
            if (Health <= 0 || isDecapitated)
            {
                if (!dead)
                {
                    DropGun();
                    killInstantly(null, 0f);
                }
                else
                {
                    deadTimer += dt;
                    if (deadTimer >= CORPSE_STAY)
                    {
                        Delete();
                    }
                }
            }
            else
            {

                // Refills at full rate while usable and half rate while locked out. A value that
                // steps just past 1 is set back to exactly 1 on the next update.
                JetpackGasoline = (JetpackGasoline < 1) ? JetpackGasoline + JetPackGasolineReload * ((CanUseJetPack) ? 1f : 0.5f) : 1f;

                // Empty fuel locks the jetpack and fades its sound.
                if (JetpackGasoline <= 0f)
                {
                    CanUseJetPack = false;
                    EndJetPack();
                }
                // While locked out, a beep plays after each full second of accumulated dt, and the
                // jetpack unlocks only once fuel is back at 1.
                if(!CanUseJetPack)
                {
                    jetpackBeeper += dt;
                    if(jetpackBeeper >= 1f)
                    {
                        App.AudioPlayer.PlaySound(Weapon.weaponSounds[19], Limbs[1].Position*64, 0.6f, 0, 60, 1);
                        jetpackBeeper = 0;
                    }
                    
                    if(JetpackGasoline >= 1f)
                    {
                        CanUseJetPack = true;
                    }
                }

                jetpackSmoke.Transform.Position = new Vector3(Limbs[1].Position * 32.0f * 2, 0.0f);
                // The smoke drift angle is the chest rotation plus a quarter turn, half a turn
                // from the angle Throttle passes to Calculator.RadToV2.
                jetpackSmoke.ParticleDelta.Position = new Vector3((float)Math.Cos(Limbs[1].Rotation + MathHelper.PiOver2),
                    (float)Math.Sin(Limbs[1].Rotation + MathHelper.PiOver2), 0f) * 0.3f;
                jetpackSmoke.ParticleVariance.Rotation = new Quaternion(1.0f, 1.0f, 1.0f, 0.03f);
                jetpackSmoke.ParticleVariance.Position = new Vector3(0.02f, 0.02f, 0.0f);
               
                base.Update(dt);
            }
        }

        #region Misc

        /// <summary>
        /// Makes character take a weapon.
        /// </summary>
        /// <param name="pWeapon">Weapon to be picked.</param>
        /// <returns>True if pickup was possible, false if otherwise.</returns>
        public bool PickupWeapon(Weapon pWeapon)
        {
            // Only hands the weapon to the Player's slots; it neither calls SwitchWeapon nor sets
            // Gun here.
            if (this.Player != null && this.Player.HasEmptyWeaponSlots())
            {
                this.Player.CollectWeapon(pWeapon);

                return true;
            }
            return false;
        }
        #endregion


        
        protected override void LateUpdate(float dt)
        {
            // resetKiller can fall below 0 by up to one dt and is then pinned at 0. killer is
            // forgotten once it reaches 0, for example 4 seconds after the last TakeHit.
            resetKiller = (resetKiller >= 0) ? resetKiller - dt : 0f;
            if (killer != null)
                if (resetKiller <= 0)
                    killer = null;

            base.LateUpdate(dt);
        }

        /// <summary>
        /// Hips position in physics units, not pixels; Draw multiplies by 64 to get pixels.
        /// </summary>
        public Vector2 Position { get { return Limbs[0].Position; } }

        #region Drawing

        /// <summary>
        /// Each body leaves PhysicsObject and the World, and its bleed emitter and the smoke are
        /// scheduled for deletion. Limbs ends up empty while Update and Draw index into it, so the
        /// object must not be updated or drawn after this.
        /// </summary>
        public override void OnDelete()
        {
            var lvl = Level.GetPointer();
            lvl.RemoveObject(this);
            foreach (var it in Limbs)
            {
                PhysicsObject.RemoveBody(it);
                ((ParticleSystem)it.UserData).DeleteDelayed();
                lvl.World.RemoveBody(it);
            }
            Limbs.Clear();
            revoluteJoints.Clear();
            angleJoints.Clear();
            jetpackSmoke.DeleteDelayed();
            jetpackSound.Dispose();
            base.OnDelete();
        }

        // 0: gead
        // 1: chest
        // 2: arse
        // 3: upper leg
        // 4: lower leg
        // 5: boot
        // 6: upper arm
        // 7: lower arm
        // 8: palm
        // 9: knee

        private static Rectangle[] bodyFrames = {
            new Rectangle(0, 0, 20, 18),
            new Rectangle(20, 0, 24, 18),
            new Rectangle(0, 18, 16, 10),
            new Rectangle(0, 28, 7, 11),
            new Rectangle(7, 28, 7, 11),
            new Rectangle(21, 32, 7, 7),
            new Rectangle(16, 20, 11, 7),
            new Rectangle(27, 20, 11, 7),
            new Rectangle(38, 18, 9, 9),
            new Rectangle(14, 28, 7, 9)
        };

        protected override void Draw(int pPass)
        {
            // The same TextureName is looked up under normal_maps for pass 2, so both textures
            // must share the bodyFrames layout.
            Texture2D tex = App.Content.Get<Texture2D>("textures\\characters\\" + ((pPass == 2) ? "normal_maps\\" : "") + TextureName);

            // With SCALE at 1 this is 2, so each size vector below is doubled.
            const float tmult = 2.0f/SCALE;

            // Pass 0 draws, in call order, black shadows, tentacles, a silver head light, lit
            // sprites and the shock flash. Pass 2 draws normal maps in the same layout, and other
            // passes only reach base.Draw.
            if (pPass == 0) // Shadow
            {
                float shadowScale = Renderer.SHADOW_SCALE;
                float shadowIntensity = Renderer.SHADOW_INTENSITY;
                Vector2 shadowOffset = Renderer.SHADOW_OFFSET;

                // Shadow copies are drawn in translucent black at the sprite position plus
                // SHADOW_OFFSET, before any lit sprite, so they end up underneath.
                App.Renderer.DrawTexture(tex, (Limbs[6].Position * 32.0f * 2) + shadowOffset,
                    bodyFrames[frame_arm_lower], Color.Black * shadowIntensity, Limbs[6].Rotation, (new Vector2(0.65f) * shadowScale) * SCALE * 2, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[7].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_arm_lower], Color.Black * shadowIntensity, Limbs[7].Rotation, (new Vector2(0.65f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f));

                App.Renderer.DrawTexture(tex, (Limbs[4].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_arm_upper], Color.Black * shadowIntensity, Limbs[4].Rotation, (new Vector2(0.65f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[5].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_arm_upper], Color.Black * shadowIntensity, Limbs[5].Rotation, (new Vector2(0.65f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f)); 

                App.Renderer.DrawTexture(tex, (Limbs[8].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_palm], Color.Black * shadowIntensity, Limbs[8].Rotation, (new Vector2(0.65f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[9].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_palm], Color.Black * shadowIntensity, Limbs[9].Rotation, (new Vector2(0.65f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f)); 

                App.Renderer.DrawTexture(tex, (Limbs[12].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_leg_lower], Color.Black * shadowIntensity, Limbs[12].Rotation, (new Vector2(0.8f, 0.75f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[13].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_leg_lower], Color.Black * shadowIntensity, Limbs[13].Rotation, (new Vector2(0.8f, 0.75f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f)); 

                App.Renderer.DrawTexture(tex, (Limbs[10].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_leg_upper], Color.Black * shadowIntensity, Limbs[10].Rotation, (new Vector2(0.8f, 0.75f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[11].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_leg_upper], Color.Black * shadowIntensity, Limbs[11].Rotation, (new Vector2(0.8f, 0.75f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f)); 

                App.Renderer.DrawTexture(tex, (Limbs[14].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_boot], Color.Black * shadowIntensity, Limbs[14].Rotation, (new Vector2(0.8f, 0.75f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[15].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_boot], Color.Black * shadowIntensity, Limbs[15].Rotation, (new Vector2(0.8f, 0.75f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.5f)); 
                
                App.Renderer.DrawTexture(tex, (Limbs[0].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_arse], Color.Black * shadowIntensity, Limbs[0].Rotation, (new Vector2(0.5f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.35f));
                App.Renderer.DrawTexture(tex, (Limbs[1].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_chest], Color.Black * shadowIntensity, Limbs[1].Rotation, (new Vector2(0.55f) * shadowScale) * SCALE*2, new Vector2(0.5f, 0.4f));
                // The head sprite uses the head body's position but the rotation of body 2; the
                // lit and normal-map passes do the same.
                App.Renderer.DrawTexture(tex, (Limbs[3].Position * 32.0f * 2) + shadowOffset, 
                    bodyFrames[frame_head], Color.Black * shadowIntensity, Limbs[2].Rotation, (new Vector2(0.55f) * shadowScale) * SCALE *2, new Vector2(0.5f, 0.5f));

                string s = TextureName;
                switch(s)
                {
                    case "Hunter":
                        // Segment width scales with 5 - i % 4, giving 1.3, 1.04, 0.78 and 0.52
                        // before tmult for segments 0 to 3. Tentacles therefore taper away from
                        // the head.
                        for (int i = 16; i < Limbs.Count; i++)
                        {
                            App.Renderer.DrawTexture(tex, Limbs[i].Position * 64.0f, 
                            new Rectangle(42, 33, 4, 6), Color.White, Limbs[i].Rotation,
                            new Vector2(0.65f * (5.0f - (i % 4)) * 0.4f, 0.65f) * tmult, new Vector2(0.5f, 0.5f));

                        }
                        break;
                }

                App.Renderer.DrawLight(new Renderer.PointLight(Limbs[3].Position * 64f, 150.0f, 2.0f, 4, Color.Silver.ToVector3()));
                
                // Sprite layering follows call order: upper arms 4 and 5 go first, and lower arms
                // 6 and 7 and the palms go last, on top of the torso and head.
                App.Renderer.DrawTexture(tex, (Limbs[4].Position * 64.0f), 
                    bodyFrames[frame_arm_upper], Color.White, Limbs[4].Rotation, (new Vector2(0.55f, 0.75f) * SCALE)*tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[5].Position * 64.0f), 
                    bodyFrames[frame_arm_upper], Color.White, Limbs[5].Rotation, (new Vector2(0.55f, 0.75f) * SCALE)*tmult, new Vector2(0.5f, 0.5f));                      

                App.Renderer.DrawTexture(tex, (Limbs[12].Position * 64.0f), 
                    bodyFrames[frame_leg_lower], Color.White, Limbs[12].Rotation, (new Vector2(0.8f, 0.65f) * SCALE)*tmult, new Vector2(0.5f, 0.5f));
                App.Renderer.DrawTexture(tex, (Limbs[13].Position * 64.0f), 
                    bodyFrames[frame_leg_lower], Color.White, Limbs[13].Rotation, (new Vector2(0.8f, 0.65f) * SCALE)*tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);

                App.Renderer.DrawTexture(tex, (Limbs[10].Position * 64.0f), 
                    bodyFrames[frame_leg_upper], Color.White, Limbs[10].Rotation, (new Vector2(0.8f, 0.65f) * SCALE)*tmult, new Vector2(0.5f, 0.5f));
                App.Renderer.DrawTexture(tex, (Limbs[11].Position * 64.0f), 
                    bodyFrames[frame_leg_upper], Color.White, Limbs[11].Rotation, (new Vector2(0.8f, 0.65f) * SCALE)*tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);

                App.Renderer.DrawTexture(tex, (Limbs[14].Position * 64.0f), 
                    bodyFrames[frame_boot], Color.White, Limbs[14].Rotation, (new Vector2(0.8f, 0.75f) * SCALE)*tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[15].Position * 64.0f), 
                    bodyFrames[frame_boot], Color.White, Limbs[15].Rotation, (new Vector2(0.8f, 0.75f) * SCALE)*tmult, new Vector2(0.5f, 0.5f)); 

                App.Renderer.DrawTexture(tex, (Limbs[0].Position * 64.0f), 
                    bodyFrames[frame_arse], Color.White, Limbs[0].Rotation, (new Vector2(0.5f) * SCALE)*tmult, new Vector2(0.5f, 0.35f));
                App.Renderer.DrawTexture(tex, (Limbs[1].Position * 64.0f), 
                bodyFrames[frame_chest], Color.White, Limbs[1].Rotation, (new Vector2(0.55f) * SCALE)*tmult, new Vector2(0.5f, 0.4f));
                App.Renderer.DrawTexture(tex, (Limbs[3].Position * 64.0f), 
                    bodyFrames[frame_head], Color.White, Limbs[2].Rotation, (new Vector2(0.55f) * SCALE)*tmult, new Vector2(0.5f, 0.5f));

                App.Renderer.DrawTexture(tex, (Limbs[6].Position * 64.0f), 
                    bodyFrames[frame_arm_lower], Color.White, Limbs[6].Rotation, (new Vector2(0.5f, 0.75f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[7].Position * 64.0f), 
                    bodyFrames[frame_arm_lower], Color.White, Limbs[7].Rotation, (new Vector2(0.5f,0.75f) * SCALE) * tmult, new Vector2(0.5f, 0.5f)); 

                App.Renderer.DrawTexture(tex, (Limbs[8].Position * 64.0f), 
                    bodyFrames[frame_palm], Color.White, Limbs[8].Rotation, (new Vector2(0.65f) * SCALE)*tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawTexture(tex, (Limbs[9].Position * 64.0f), 
                    bodyFrames[frame_palm], Color.White, Limbs[9].Rotation, (new Vector2(0.65f) * SCALE)*tmult, new Vector2(0.5f, 0.5f)); 
                // The light's radius and intensity scale with the flash. It decays by 0.95 per
                // pass-0 draw, so a single shock of 1 fades out after about 90 draws, when the
                // value drops to 0.01 or below and is set to 0.
                if (electricShockFlash > 0)
                {
                    App.Renderer.DrawLight(new Renderer.PointLight(Limbs[0].Position * 64f, electricShockFlash * 80.0f, electricShockFlash * 6.0f, 4, Color.Cyan.ToVector3()));
                    electricShockFlash = (electricShockFlash > 0.01f) ? (electricShockFlash*0.95f) : 0f;
                }
            }
            else if (pPass == 2)
            {
                string s = TextureName;
                switch (s)
                {
                    case "Hunter":
                        // In pass 2 tentacles use DrawTexture, not DrawNormal, with the same sizes
                        // as in pass 0.
                        for (int i = 16; i < Limbs.Count; i++)
                        {
                            App.Renderer.DrawTexture(tex, Limbs[i].Position * 64.0f,
                            new Rectangle(42, 33, 4, 6), Color.White, Limbs[i].Rotation,
                            new Vector2(0.65f * (5.0f - (i % 4)) * 0.4f, 0.65f) * tmult, new Vector2(0.5f, 0.5f));

                        }
                        break;
                }

                // Ogle normal maps
                App.Renderer.DrawNormal(tex, (Limbs[6].Position * 64.0f),
                    bodyFrames[frame_arm_lower], Color.White, Limbs[6].Rotation, (new Vector2(0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawNormal(tex, (Limbs[7].Position * 64.0f),
                    bodyFrames[frame_arm_lower], Color.White, Limbs[7].Rotation, (new Vector2(0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.None);
                                 
                App.Renderer.DrawNormal(tex, (Limbs[4].Position * 64.0f),
                    bodyFrames[frame_arm_upper], Color.White, Limbs[4].Rotation, (new Vector2(0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawNormal(tex, (Limbs[5].Position * 64.0f),
                    bodyFrames[frame_arm_upper], Color.White, Limbs[5].Rotation, (new Vector2(0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.None);

                App.Renderer.DrawNormal(tex, (Limbs[8].Position * 64.0f),
                    bodyFrames[frame_palm], Color.White, Limbs[8].Rotation, (new Vector2(0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawNormal(tex, (Limbs[9].Position * 64.0f),
                    bodyFrames[frame_palm], Color.White, Limbs[9].Rotation, (new Vector2(0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.None);
                               
                App.Renderer.DrawNormal(tex, (Limbs[12].Position * 64.0f),
                    bodyFrames[frame_leg_lower], Color.White, Limbs[12].Rotation, (new Vector2(0.8f, 0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.None);
                App.Renderer.DrawNormal(tex, (Limbs[13].Position * 64.0f),
                    bodyFrames[frame_leg_lower], Color.White, Limbs[13].Rotation, (new Vector2(0.8f, 0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);

                App.Renderer.DrawNormal(tex, (Limbs[10].Position * 64.0f),
                    bodyFrames[frame_leg_upper], Color.White, Limbs[10].Rotation, (new Vector2(0.8f, 0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.None);
                App.Renderer.DrawNormal(tex, (Limbs[11].Position * 64.0f),
                    bodyFrames[frame_leg_upper], Color.White, Limbs[11].Rotation, (new Vector2(0.8f, 0.65f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);

                App.Renderer.DrawNormal(tex, (Limbs[14].Position * 64.0f),
                    bodyFrames[frame_boot], Color.White, Limbs[14].Rotation, (new Vector2(0.8f, 0.75f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.FlipHorizontally);
                App.Renderer.DrawNormal(tex, (Limbs[15].Position * 64.0f),
                    bodyFrames[frame_boot], Color.White, Limbs[15].Rotation, (new Vector2(0.8f, 0.75f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.None);


                App.Renderer.DrawNormal(tex, (Limbs[0].Position * 64.0f),
                    bodyFrames[frame_arse], Color.White, Limbs[0].Rotation, (new Vector2(0.5f) * SCALE) * tmult, new Vector2(0.5f, 0.35f), SpriteEffects.None);
                App.Renderer.DrawNormal(tex, (Limbs[1].Position * 64.0f),
                    bodyFrames[frame_chest], Color.White, Limbs[1].Rotation, (new Vector2(0.55f) * SCALE) * tmult, new Vector2(0.5f, 0.4f), SpriteEffects.None);
                App.Renderer.DrawNormal(tex, (Limbs[3].Position * 64.0f),
                    bodyFrames[frame_head], Color.White, Limbs[2].Rotation, (new Vector2(0.55f) * SCALE) * tmult, new Vector2(0.5f, 0.5f), SpriteEffects.None);
            }
             
            // Runs for every pass, including passes this method does not draw itself.
            base.Draw(pPass);
        }

        #endregion
    }
}
