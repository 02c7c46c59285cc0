/*
 * Fires a small dynamic projectile that, on its first contact with a ragdoll, incapacitates it on
 * the owner's behalf and joins itself to the hit body, while any other first contact deletes it.
 * The collision handler and Update share hasHit, hitTimer and collisionFlag. The handler returns
 * collisionFlag, so contacts stay disabled until Update has counted hitTimer down after a hit.
 * Once contacts are enabled, Update accumulates lifeTime and deletes the bullet when it reaches 5.
 * Draw renders one cell of the bullet sheet at scale 2 in the diffuse pass only.
 */
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Assypeli
{
    public class IncapacitatorBullet : PhysicsObject
    {
        /// <summary>
        /// Constructs a new incapacitator bullet
        /// </summary>
        /// <param name="pWorld"></param>
        /// <param name="pPosition"></param>
        /// <param name="pStartVelocity"></param>
        /// <param name="pOwner"></param>
        public IncapacitatorBullet(World pWorld, Vector2 pPosition, Vector2 pStartVelocity, float pRotation, short pCollisionCategory, Player pOwner)
            : base(pWorld)
        {
            Position = pPosition;
            Rotation = pRotation;
            hasHit = false;
            hitTimer = 0.63f;
            collisionFlag = false;
            owner = pOwner;
            // Same cell of the bullets sheet as Bullet's incapacitator frame.
            frame = new Rectangle(4, 4, 4, 4);
        
            Body.BodyType = BodyType.Dynamic;
            var fixture = FixtureFactory.CreateCircle(0.05f, 0.095f, Body);
            fixture.Restitution = 0.2f;
            fixture.Friction = 0.85f;
            fixture.CollisionFilter.CollisionGroup = pCollisionCategory;
            // Unlike Bullet, the handler is wired in the constructor, and Body.UserData is not
            // set.
            fixture.OnCollision += new OnCollisionEventHandler(onCollision);
            Body.ApplyForce(pStartVelocity);
        }

        bool hasHit;
        float hitTimer;
        bool collisionFlag;
        float lifeTime;
        Rectangle frame;
        Player owner;
        Ragdoll victim;

        private bool onCollision(Fixture f0, Fixture f1, Contact c)
        {
            if (!hasHit)
            {
                Ragdoll target = (f0.UserData is Ragdoll) ? (Ragdoll)f0.UserData :
                    (f1.UserData is Ragdoll) ? (Ragdoll)f1.UserData : null;

                if (target != null) //hit ragdoll
                {
                    victim = target;
                    target.Incapacitate(5f, owner);
                    hasHit = true;
                    // Group 0 takes the attached bullet out of group-based filtering.
                    Body.FixtureList[0].CollisionFilter.CollisionGroup = 0;
                    // The distance joint ties the two colliding bodies together, so the bullet
                    // moves with the ragdoll.
                    FarseerPhysics.Factories.JointFactory.CreateDistanceJoint(
                        World, f0.Body, f1.Body, Vector2.Zero, Vector2.Zero);
                }
                else
                {
                    base.Delete();
                }
            }
            return collisionFlag;
        }

        public override void Update(float dt)
        {
            if (hasHit)
            {
                // Clamps at 0; starting from 0.63 with dt 0.016, contacts are enabled again after
                // about 40 updates.
                hitTimer = hitTimer > 0 ? hitTimer - dt : 0;
                collisionFlag = hitTimer <= 0;
            }

            if (collisionFlag)
            {
                // lifeTime only grows after contacts are enabled again, so a bullet that hit lasts
                // about 0.63 + 5 in total.
                lifeTime += dt;
                if (lifeTime >= 5)
                {
                    base.Delete();
                }
            }
            base.Update(dt);
        }

        protected override void Draw(int pPass)
        {
            if (pPass == (int)RenderLayerEnum.DIFFUSE)
            {
                App.Renderer.DrawTexture(
                    App.Content.Get<Texture2D>("textures\\weapons\\bullets"),
                    Position,
                    frame,
                    Color.White,
                    Rotation,
                    2,
                    new Vector2(0.5f));
            }
            base.Draw(pPass);
        }
    }
}
