// Stand-in for Farseer Physics' Fixture: a circle or box shape attached to a body.
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Called once when two fixtures begin to touch, with this fixture first. Returning false
    /// cancels the response until they part.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class CollisionFilter
    {
        /// <summary>
        /// Fixtures with the same negative group never collide; 0 is no group.
        /// </summary>
        public short CollisionGroup { get; set; }
    }

    public class Fixture
    {
        internal bool IsCircle;
        internal float Radius;
        internal Vector2 HalfSize;
        /// <summary>
        /// Shape centre in body coordinates.
        /// </summary>
        internal Vector2 Offset;
        internal long Id;
        internal float Density;
        private static long count;

        public Body Body { get; private set; }
        public float Friction { get; set; }
        public float Restitution { get; set; }
        public bool IsSensor { get; set; }
        public object UserData { get; set; }
        public CollisionFilter CollisionFilter { get; private set; }
        public OnCollisionEventHandler OnCollision;

        internal Fixture(Body body, float density)
        {
            Body = body;
            Id = count++;
            Density = density;
            Friction = 0.2f;
            CollisionFilter = new CollisionFilter();
        }

        internal void Attach()
        {
            Body.FixtureList.Add(this);
            Body.ResetMassData();
        }

        internal Vector2 WorldCentre
        {
            get { return Body.GetWorldPoint(Offset); }
        }
    }
}
