/*
 * Short-lived EMP burst: a physics body with a wide sensor circle that disrupts whatever it
 * touches for a quarter second, then deletes itself. Each contact is handled by the type in the
 * other fixture's UserData: weapons lose ammo, mines detonate, ragdolls lose half their jetpack
 * fuel, and meeting another burst deletes this one. A cyan point light grows and flares over the
 * lifetime.
 */
using System;
using Gamelib;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Assypeli
{
    public class EMPParticle : PhysicsObject
    {
        float lifeTime;
        bool isActivated;
        Player owner;
        public EMPParticle(World pWorld, Vector2 pPosition, Vector2 pVelocity, Player pOwner)
            : base(pWorld)
        {
            owner = pOwner;
            Position = pPosition;
            // The velocity goes in as a force rather than a set speed, so the resulting motion
            // also depends on the body's mass.
            Body.ApplyForce(pVelocity);


            // Radius 4, density 0.1; as a sensor it reports overlaps without pushing anything.
            var triggerFixture = FixtureFactory.CreateCircle(4, 0.1f, Body);
            triggerFixture.IsSensor = true;
            triggerFixture.UserData = this;
            triggerFixture.OnCollision = collisiontrigger;
            lifeTime = 0.25f;
            AddToScene(Main.SCENE_GAME);
        }

        public override void Update(float dt)
        {
            lifeTime -= dt;
            isActivated = lifeTime < 0.9f;
            if (lifeTime <= 0.0f) { Delete(); return; }
            base.Update(dt);
        }

        bool collisiontrigger(Fixture f0, Fixture f1, Contact c)
        {
            // Treats whichever fixture is not this body's first fixture as the other party.
            Fixture other = Body.FixtureList[0] == f0 ? f1 : f0;
            if (other.UserData is Weapon)
            {
                Weapon weap = (Weapon)other.UserData;
                // Zeroes the current weapon of the weapon's owner, which may not be the weapon
                // touched; a weapon that nobody holds is passed over.
                if (weap.Owner != null) weap.Owner.GetCurrentWeapon().ammoState = 0;
            }
            else if (other.UserData is Mine)
            {
                Mine mine = (Mine)other.UserData;
                mine.Explode();
            }
            else if (other.UserData is EMPParticle)
            {
                Delete();
            }
            else if (other.UserData is Ragdoll)
            {
                Ragdoll victim = (Ragdoll)other.UserData;

                victim.JetpackGasoline *= 0.5f;
            }

            // Returning false cancels the contact, so the burst never physically shoves what it
            // touches.
            return false;
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }

        protected override void Draw(int pPass)
        {

            base.Draw(pPass);
            if (pPass == 0)
            {
                // As lifeTime runs from 0.25 to 0, the first float grows from 0 to 550*0.25*8 =
                // 1100. The sine term is 0 at both ends and peaks at 8 when lifeTime is 0.125, so
                // the light swells and flares once.
                App.Renderer.DrawLight(new Renderer.PointLight(Position, 550.0f * (0.25f - lifeTime) * 8.0f, (float)Math.Sin(lifeTime * 4.0f * (float)Math.PI) * 8.0f, 4, new Vector3(0, 1, 1)));
            }
        }
    }

}
