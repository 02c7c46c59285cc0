// Stand-in for Farseer Physics' Body: a rigid body of fixtures, moved by its World.
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Dynamic
    }

    public class Body
    {
        private BodyType bodyType = BodyType.Static;

        internal Vector2 Force;
        internal float Torque;
        internal float InvMass;
        internal float InvInertia;
        internal List<Joint> Joints = new List<Joint>();
        /// <summary>
        /// Place among the dynamic bodies, and the last grid search that found it.
        /// </summary>
        internal int Index, Stamp;
        /// <summary>
        /// The bodies held together by joints that this one belongs to (0: none), and their mean
        /// position; found again each step.
        /// </summary>
        internal int Assembly;
        internal Vector2 AssemblyCentre;
        /// <summary>
        /// Distance from Position to the farthest point of any fixture, for the broad check.
        /// </summary>
        internal float BoundRadius;

        /// <summary>
        /// Null once the body has been removed from its world.
        /// </summary>
        internal World World { get; set; }
        public List<Fixture> FixtureList { get; private set; }
        public object UserData { get; set; }
        /// <summary>
        /// The body's origin, which is also its centre of mass. Metres.
        /// </summary>
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 LinearVelocity { get; set; }
        internal float AngularVelocity { get; set; }
        public float Mass { get; private set; }
        internal float Inertia { get; private set; }

        public BodyType BodyType
        {
            get { return bodyType; }
            set
            {
                bodyType = value;
                if (value == BodyType.Static)
                {
                    LinearVelocity = Vector2.Zero;
                    AngularVelocity = 0;
                }
                ResetMassData();
            }
        }

        public Body(World world)
        {
            FixtureList = new List<Fixture>();
            World = world;
            world.AddBody(this);
        }

        /// <summary>
        /// Acts through the centre of mass during the next step.
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            Force += force;
        }

        public void ApplyTorque(float torque)
        {
            Torque += torque;
        }

        internal Vector2 GetWorldPoint(Vector2 localPoint)
        {
            return Position + MathUtil.Rotate(localPoint, Rotation);
        }

        internal Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            return MathUtil.Rotate(worldPoint - Position, -Rotation);
        }

        /// <summary>
        /// Mass and inertia about the origin from the fixtures' density times area. A dynamic body
        /// with no mass weighs 1, so a force still moves it.
        /// </summary>
        internal void ResetMassData()
        {
            float mass = 0, inertia = 0;
            BoundRadius = 0;
            foreach (var f in FixtureList)
            {
                float area = f.IsCircle ? MathHelper.Pi * f.Radius * f.Radius : 4 * f.HalfSize.X * f.HalfSize.Y;
                float m = f.Density * area;
                float shapeInertia = f.IsCircle ? 0.5f * f.Radius * f.Radius : (f.HalfSize.LengthSquared() / 3f);
                mass += m;
                inertia += m * (shapeInertia + f.Offset.LengthSquared());
                BoundRadius = Math.Max(BoundRadius, f.Offset.Length() + (f.IsCircle ? f.Radius : f.HalfSize.Length()));
            }
            Mass = mass;
            Inertia = inertia;
            InvMass = 0;
            InvInertia = 0;
            if (bodyType == BodyType.Dynamic)
            {
                if (mass <= 0)
                {
                    Mass = 1;
                }
                InvMass = 1f / Mass;
                InvInertia = inertia > 0 ? 1f / inertia : 0;
            }
        }
    }

    internal static class MathUtil
    {
        public static Vector2 Rotate(Vector2 v, float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }

        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Angular velocity w crossed with r: the velocity of point r.
        /// </summary>
        public static Vector2 Cross(float w, Vector2 r)
        {
            return new Vector2(-w * r.Y, w * r.X);
        }
    }
}
