/*
 * A thrown spear projectile built on a thin dynamic rectangle that an initial force sets moving.
 * On its first contact it welds itself to the body it hit and drops its collision group to 0. If
 * either fixture's user data is a Ragdoll, it calls TakeHit with the owner. The collision callback
 * returns collisionFlag, which stays false until 0.63 seconds after the hit, and from then on
 * Update counts a five-second lifetime before deleting the spear.
 */
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics.Contacts;

namespace Assypeli
{
    public class Spear : PhysicsObject
    {
        private bool hasHit;
        private float hitTimer;
        private bool collisionFlag;

        private float lifeTime;

        private Rectangle frame;

        private Player owner;

        public Spear(World pWorld, Vector2 pPosition, Vector2 pStartVelocity, float pRotation, short pCollisionCategory, Player pOwner)
            : base(pWorld)
        {
            Position = pPosition; Rotation = pRotation;
            hasHit = false;
            hitTimer = 0.63f;
            collisionFlag = false;

            owner = pOwner;
            frame = new Rectangle(0, 8, 25, 5);
            Body.BodyType = BodyType.Dynamic;
            Fixture f = FixtureFactory.CreateRectangle(0.54f, 0.02f, 0.9f, Vector2.Zero, Body);
            f.Restitution = 0.2f;
            f.Friction = 0.85f;
            f.CollisionFilter.CollisionGroup = pCollisionCategory;

            f.OnCollision += new FarseerPhysics.Dynamics.OnCollisionEventHandler(onSpearCollision);
            Body.ApplyForce(pStartVelocity);
        }

        private bool onSpearCollision(Fixture f0, Fixture f1, Contact c)
        {
            if (!hasHit)
            {
                // b0 is always the spear's own body and b1 is the other one, whichever order
                // Farseer reports the fixtures in.
                Body b0 = f0.Body == Body ? f0.Body : f1.Body;
                Body b1 = Body == f0.Body ? f1.Body : f0.Body;
                Ragdoll r = f0.UserData is Ragdoll ? (Ragdoll)f0.UserData : f1.UserData is Ragdoll ? (Ragdoll)f1.UserData : null;
                hasHit = true;
                Body.FixtureList[0].CollisionFilter.CollisionGroup = 0;
                WeldJoint j = JointFactory.CreateWeldJoint(World, b0, b1, Vector2.Zero);
                // The weld breaks under a reaction force above 10, which lets the spear come
                // loose.
                j.Breakpoint = 10f;
                if (r != null)
                {
                    r.TakeHit(f0.UserData is Ragdoll ? f0 : f1, 0.035f, owner);
                }
            }

            // Returning false makes Farseer skip the collision response for this contact, so the
            // spear does not bounce off while stuck. Once hitTimer runs out, contacts respond
            // normally.
            return collisionFlag;
        }

        public override void Update(float dt)
        {
            if (hasHit)
            {
                // Worked: for a hit at time 0, collisionFlag turns true after 0.63 s and deletion
                // comes at a lifetime of 5 s, about 5.63 s after impact.
                hitTimer = hitTimer > 0 ? hitTimer - dt : 0;
                collisionFlag = hitTimer <= 0;
            }

            if (collisionFlag)
            {
                lifeTime += dt;

                if (lifeTime >= 5f)
                {
                    Delete();
                }
            }


            base.Update(dt);
        }

        protected override void Draw(int pPass)
        {
            if (pPass == 0)
            {
                App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\weapons\\bullets"), Position, frame, Color.White, Rotation, 2f, new Vector2(0.5f));
            }
            base.Draw(pPass);
        }

    }
}
