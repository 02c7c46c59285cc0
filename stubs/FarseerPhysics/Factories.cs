// Stand-in for Farseer Physics' fixture and joint factories: only the forms the game calls.
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class FixtureFactory
    {
        /// <summary>
        /// A width x height box centred on offset (body coordinates).
        /// </summary>
        public static Fixture CreateRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            var f = new Fixture(body, density);
            f.HalfSize = new Vector2(width / 2, height / 2);
            f.Offset = offset;
            f.Attach();
            return f;
        }

        public static Fixture CreateCircle(float radius, float density, Body body)
        {
            var f = new Fixture(body, density);
            f.IsCircle = true;
            f.Radius = radius;
            f.Attach();
            return f;
        }
    }

    /// <summary>
    /// Anchors are in the second body's coordinates (the distance joint takes one for each body).
    /// Each joint keeps the bodies' placement at the time it is made.
    /// </summary>
    public static class JointFactory
    {
        public static RevoluteJoint CreateRevoluteJoint(World world, Body bodyA, Body bodyB, Vector2 anchor)
        {
            var joint = new RevoluteJoint(bodyA, bodyB, bodyB.GetWorldPoint(anchor));
            world.AddJoint(joint);
            return joint;
        }

        public static AngleJoint CreateAngleJoint(World world, Body bodyA, Body bodyB)
        {
            var joint = new AngleJoint(bodyA, bodyB);
            world.AddJoint(joint);
            return joint;
        }

        public static DistanceJoint CreateDistanceJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA, Vector2 anchorB)
        {
            var joint = new DistanceJoint(bodyA, bodyB, anchorA, anchorB);
            world.AddJoint(joint);
            return joint;
        }

        public static WeldJoint CreateWeldJoint(World world, Body bodyA, Body bodyB, Vector2 anchor)
        {
            var joint = new WeldJoint(bodyA, bodyB, bodyB.GetWorldPoint(anchor));
            world.AddJoint(joint);
            return joint;
        }
    }
}
