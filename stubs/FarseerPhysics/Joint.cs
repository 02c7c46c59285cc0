// Stand-in for Farseer Physics' joints: the base class and the four kinds the game makes.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        internal World World;

        public Body BodyA { get; private set; }
        public Body BodyB { get; private set; }
        /// <summary>
        /// The joint is removed and Broke raised when its reaction in a step passes this.
        /// </summary>
        public float Breakpoint { get; set; }
        public event Action<Joint, float> Broke;
        public bool CollideConnected { get; set; }
        public object UserData { get; set; }
        public bool Enabled { get; set; }

        protected Joint(Body bodyA, Body bodyB)
        {
            BodyA = bodyA;
            BodyB = bodyB;
            Breakpoint = float.MaxValue;
            Enabled = true;
        }

        internal abstract void InitVelocity(float invDt);
        internal abstract void SolveVelocity(float invDt);
        internal abstract void SolvePosition();
        /// <summary>
        /// The reaction of the last step's velocity solve, to compare with Breakpoint.
        /// </summary>
        internal abstract float Reaction(float invDt);

        internal void RaiseBroke(float reaction)
        {
            if (Broke != null)
                Broke(this, reaction);
        }
    }

    public class RevoluteJoint : Joint
    {
        public bool LimitEnabled { get; set; }
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }

        public RevoluteJoint(Body bodyA, Body bodyB, Vector2 worldAnchor) : base(bodyA, bodyB)
        {
        }

        internal override void InitVelocity(float invDt) { }
        internal override void SolveVelocity(float invDt) { }
        internal override void SolvePosition() { }
        internal override float Reaction(float invDt) { return 0; }
    }

    /// <summary>
    /// Pulls BodyB.Rotation - BodyA.Rotation toward TargetAngle.
    /// </summary>
    public class AngleJoint : Joint
    {
        /// <summary>
        /// 0 is stiff; towards 1 the pull gets weaker.
        /// </summary>
        public float Softness { get; set; }
        public float TargetAngle { get; set; }

        public AngleJoint(Body bodyA, Body bodyB) : base(bodyA, bodyB)
        {
        }

        internal override void InitVelocity(float invDt) { }
        internal override void SolveVelocity(float invDt) { }
        internal override void SolvePosition() { }
        internal override float Reaction(float invDt) { return 0; }
    }

    public class DistanceJoint : Joint
    {
        public DistanceJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB) : base(bodyA, bodyB)
        {
        }

        internal override void InitVelocity(float invDt) { }
        internal override void SolveVelocity(float invDt) { }
        internal override void SolvePosition() { }
        internal override float Reaction(float invDt) { return 0; }
    }

    public class WeldJoint : Joint
    {
        public WeldJoint(Body bodyA, Body bodyB, Vector2 worldAnchor) : base(bodyA, bodyB)
        {
        }

        internal override void InitVelocity(float invDt) { }
        internal override void SolveVelocity(float invDt) { }
        internal override void SolvePosition() { }
        internal override float Reaction(float invDt) { return 0; }
    }
}
