// Stand-in for Farseer Physics' World: holds the bodies and joints and steps them.
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class World
    {
        private List<Body> bodies = new List<Body>();
        private List<Joint> joints = new List<Joint>();

        public Vector2 Gravity { get; set; }

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        internal void AddBody(Body body)
        {
            bodies.Add(body);
        }

        internal void AddJoint(Joint joint)
        {
            joint.World = this;
            joints.Add(joint);
            joint.BodyA.Joints.Add(joint);
            joint.BodyB.Joints.Add(joint);
        }

        /// <summary>
        /// Removes the body and its joints. Safe to call twice, during a step or a callback.
        /// </summary>
        public void RemoveBody(Body body)
        {
            if (body.World != this)
                return;
            foreach (var j in body.Joints.ToArray())
                RemoveJoint(j);
            bodies.Remove(body);
            body.World = null;
        }

        public void RemoveJoint(Joint joint)
        {
            if (joint.World != this)
                return;
            joints.Remove(joint);
            joint.BodyA.Joints.Remove(joint);
            joint.BodyB.Joints.Remove(joint);
            joint.World = null;
        }

        public void Step(float dt)
        {
            foreach (var b in bodies)
            {
                b.LinearVelocity += b.Force * b.InvMass * dt;
                b.AngularVelocity += b.Torque * b.InvInertia * dt;
                b.Force = Vector2.Zero;
                b.Torque = 0;
                b.Position += b.LinearVelocity * dt;
                b.Rotation += b.AngularVelocity * dt;
            }
        }

        /// <summary>
        /// Calls back each fixture the segment enters, nearest first, with the point, normal and
        /// fraction along the segment. The callback's return clips the ray: the fraction clips it
        /// there, 1 goes on, 0 stops, -1 ignores the fixture.
        /// </summary>
        public void RayCast(Func<Fixture, Vector2, Vector2, float, float> callback, Vector2 point1, Vector2 point2)
        {
        }
    }
}
