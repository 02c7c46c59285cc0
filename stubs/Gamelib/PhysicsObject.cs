// Stand-in for the Gamelib engine layer's physics-backed object, written from the calls in src/.
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace Gamelib
{
    /// <summary>
    /// A GameObject with one dynamic Body. Position is in game pixels, 64 to a metre.
    /// </summary>
    public class PhysicsObject : GameObject
    {
        private const float PIXELS_PER_METRE = 64f;

        /// <summary>
        /// Bodies registered by objects that manage their own, such as ragdoll limbs.
        /// </summary>
        private static List<Body> bodies = new List<Body>();

        public World World { get; private set; }
        public Body Body { get; private set; }

        public Vector2 Position
        {
            get { return Body.Position * PIXELS_PER_METRE; }
            set { Body.Position = value / PIXELS_PER_METRE; }
        }

        public float Rotation
        {
            get { return Body.Rotation; }
            set { Body.Rotation = value; }
        }

        public PhysicsObject(World pWorld)
        {
            World = pWorld;
            Body = new Body(pWorld);
            Body.BodyType = BodyType.Dynamic;
        }

        public static void AddBody(Body pBody)
        {
            bodies.Add(pBody);
        }

        public static void RemoveBody(Body pBody)
        {
            bodies.Remove(pBody);
        }

        /// <summary>
        /// Collision handlers tell objects apart by UserData, so the body and the fixtures that
        /// the subclass left empty point at this object.
        /// </summary>
        internal void ClaimUserData()
        {
            if (Body.UserData == null)
            {
                Body.UserData = this;
            }
            foreach (Fixture f in Body.FixtureList)
            {
                if (f.UserData == null)
                {
                    f.UserData = this;
                }
            }
        }

        public override void OnDelete()
        {
            World.RemoveBody(Body);
            base.OnDelete();
        }
    }
}
