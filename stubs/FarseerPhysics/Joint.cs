// Stand-in for Farseer Physics' joints: the base class and the four kinds the game makes.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// Runs the game's four joint kinds with sequential impulses. Each step, InitVelocity caches
    /// the anchor arms and clears the accumulated impulses. SolveVelocity then runs repeatedly,
    /// cancelling relative velocity at the anchors and at any angle constraint. SolvePosition
    /// nudges positions and rotations and returns the error that was left. In this stub the
    /// accumulated impulses start from zero every step, so Impulse reports only the current step's
    /// total. Farseer Physics instead warm-starts its joints by reapplying the previous step's
    /// impulses when it initialises velocities.
    /// </summary>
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

        internal virtual void InitVelocity(float invDt) { }
        internal abstract void SolveVelocity(float invDt);
        /// <summary>
        /// Moves the bodies toward where the joint wants them, returns the error left before.
        /// </summary>
        internal virtual float SolvePosition()
        {
            return 0;
        }
        /// <summary>
        /// Size of the impulse the last velocity solve needed to hold the bodies together.
        /// </summary>
        internal abstract float Impulse { get; }

        internal void RaiseBroke(float reaction)
        {
            if (Broke != null)
                Broke(this, reaction);
        }

        protected float AngleError(float target)
        {
            return BodyB.Rotation - BodyA.Rotation - target;
        }

        protected void ApplyAngularImpulse(float impulse)
        {
            BodyA.AngularVelocity -= BodyA.InvInertia * impulse;
            BodyB.AngularVelocity += BodyB.InvInertia * impulse;
        }

        /// <summary>
        /// Velocity step that brings the anchor points rA, rB to the same velocity; adds the impulse
        /// to accumulated.
        /// </summary>
        protected void SolvePoint(Vector2 rA, Vector2 rB, ref Vector2 accumulated)
        {
            Body a = BodyA, b = BodyB;
            Vector2 cdot = b.LinearVelocity + MathUtil.Cross(b.AngularVelocity, rB) - a.LinearVelocity - MathUtil.Cross(a.AngularVelocity, rA);
            Vector2 p = -SolveK(rA, rB, cdot);
            accumulated += p;
            a.LinearVelocity -= a.InvMass * p;
            a.AngularVelocity -= a.InvInertia * MathUtil.Cross(rA, p);
            b.LinearVelocity += b.InvMass * p;
            b.AngularVelocity += b.InvInertia * MathUtil.Cross(rB, p);
        }

        /// <summary>
        /// Position step that joins the local anchors, returns the gap they had.
        /// </summary>
        protected float JoinPoints(Vector2 localA, Vector2 localB)
        {
            Body a = BodyA, b = BodyB;
            Vector2 rA = MathUtil.Rotate(localA, a.Rotation), rB = MathUtil.Rotate(localB, b.Rotation);
            Vector2 c = b.Position + rB - a.Position - rA;
            Vector2 p = -SolveK(rA, rB, c);
            a.Position -= a.InvMass * p;
            a.Rotation -= a.InvInertia * MathUtil.Cross(rA, p);
            b.Position += b.InvMass * p;
            b.Rotation += b.InvInertia * MathUtil.Cross(rB, p);
            return c.Length();
        }

        /// <summary>
        /// Solves K x = v for the point-to-point mass matrix K.
        /// </summary>
        private Vector2 SolveK(Vector2 rA, Vector2 rB, Vector2 v)
        {
            float mA = BodyA.InvMass, mB = BodyB.InvMass, iA = BodyA.InvInertia, iB = BodyB.InvInertia;
            float k11 = mA + mB + iA * rA.Y * rA.Y + iB * rB.Y * rB.Y;
            float k12 = -iA * rA.X * rA.Y - iB * rB.X * rB.Y;
            float k22 = mA + mB + iA * rA.X * rA.X + iB * rB.X * rB.X;
            float det = k11 * k22 - k12 * k12;
            if (det == 0)
                return Vector2.Zero;
            det = 1f / det;
            return new Vector2(det * (k22 * v.X - k12 * v.Y), det * (k11 * v.Y - k12 * v.X));
        }
    }

    /// <summary>
    /// Pins an anchor of BodyA to one of BodyB, optionally limiting their relative angle.
    /// </summary>
    public class RevoluteJoint : Joint
    {
        private Vector2 localAnchorA, localAnchorB, rA, rB, impulse;
        private float referenceAngle, lowerImpulse, upperImpulse;

        public bool LimitEnabled { get; set; }
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }

        internal RevoluteJoint(Body bodyA, Body bodyB, Vector2 worldAnchor) : base(bodyA, bodyB)
        {
            localAnchorA = bodyA.GetLocalPoint(worldAnchor);
            localAnchorB = bodyB.GetLocalPoint(worldAnchor);
            referenceAngle = bodyB.Rotation - bodyA.Rotation;
        }

        internal override void InitVelocity(float invDt)
        {
            rA = MathUtil.Rotate(localAnchorA, BodyA.Rotation);
            rB = MathUtil.Rotate(localAnchorB, BodyB.Rotation);
            impulse = Vector2.Zero;
            lowerImpulse = upperImpulse = 0;
        }

        internal override void SolveVelocity(float invDt)
        {
            float k = BodyA.InvInertia + BodyB.InvInertia;
            if (LimitEnabled && k > 0)
            {
                // Each limit lets the angle close on it at most by the gap left, and never pushes
                // it away from inside.
                float angle = AngleError(referenceAngle);
                float w = BodyB.AngularVelocity - BodyA.AngularVelocity;
                float old = lowerImpulse;
                lowerImpulse = Math.Max(old - (w + Math.Max(angle - LowerLimit, 0) * invDt) / k, 0);
                ApplyAngularImpulse(lowerImpulse - old);

                w = BodyB.AngularVelocity - BodyA.AngularVelocity;
                old = upperImpulse;
                upperImpulse = Math.Max(old - (-w + Math.Max(UpperLimit - angle, 0) * invDt) / k, 0);
                ApplyAngularImpulse(-(upperImpulse - old));
            }
            SolvePoint(rA, rB, ref impulse);
        }

        internal override float SolvePosition()
        {
            float k = BodyA.InvInertia + BodyB.InvInertia, c = 0;
            if (LimitEnabled && k > 0)
            {
                float angle = AngleError(referenceAngle);
                c = angle < LowerLimit ? angle - LowerLimit : angle > UpperLimit ? angle - UpperLimit : 0;
                BodyA.Rotation += BodyA.InvInertia * c / k;
                BodyB.Rotation -= BodyB.InvInertia * c / k;
            }
            return Math.Max(Math.Abs(c) * 0.1f, JoinPoints(localAnchorA, localAnchorB));
        }

        internal override float Impulse
        {
            get { return impulse.Length(); }
        }
    }

    /// <summary>
    /// Pulls BodyB.Rotation - BodyA.Rotation toward TargetAngle, like a muscle.
    /// </summary>
    public class AngleJoint : Joint
    {
        /// <summary>
        /// A stiff joint makes up this share of the angle error per step.
        /// </summary>
        private const float AngularBias = 0.5f;
        private const float MaxFrequency = 20, DampingRatio = 1.5f;
        private float impulse, bias, gamma;

        /// <summary>
        /// 0 is stiff; towards 1 the pull gets weaker and slower.
        /// </summary>
        public float Softness { get; set; }
        public float TargetAngle { get; set; }

        internal AngleJoint(Body bodyA, Body bodyB) : base(bodyA, bodyB)
        {
        }

        /// <summary>
        /// In this stub, Softness sets the stiffness of a spring-damper. Farseer Physics'
        /// AngleJoint works differently: it multiplies each impulse by (1 - Softness), corrects the
        /// angle through a BiasFactor, and caps the impulse at MaxImpulse.
        /// </summary>
        internal override void InitVelocity(float invDt)
        {
            // Softness 0 is a rigid constraint; above it a damped spring whose frequency falls
            // from MaxFrequency to 0 as Softness goes to 1 (Box2D-style soft constraint).
            float k = BodyA.InvInertia + BodyB.InvInertia;
            float c = AngleError(TargetAngle);
            impulse = 0;
            gamma = 0;
            bias = AngularBias * c * invDt;
            if (Softness > 0 && k > 0)
            {
                float h = 1 / invDt, omega = MathHelper.TwoPi * MaxFrequency * (1 - Math.Min(Softness, 0.99f));
                float spring = omega * omega / k, damper = 2 * DampingRatio * omega / k;
                gamma = h * (damper + h * spring);
                gamma = gamma > 0 ? 1 / gamma : 0;
                bias = c * h * spring * gamma;
            }
        }

        internal override void SolveVelocity(float invDt)
        {
            float k = BodyA.InvInertia + BodyB.InvInertia;
            if (k == 0)
                return;
            float w = BodyB.AngularVelocity - BodyA.AngularVelocity;
            float lambda = -(w + bias + gamma * impulse) / (k + gamma);
            impulse += lambda;
            ApplyAngularImpulse(lambda);
        }

        internal override float Impulse
        {
            get { return Math.Abs(impulse); }
        }
    }

    /// <summary>
    /// Keeps two anchor points (body coordinates) at the distance they had when it was made.
    /// </summary>
    public class DistanceJoint : Joint
    {
        private Vector2 localAnchorA, localAnchorB, rA, rB, u;
        private float length, impulse, mass;

        internal DistanceJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB) : base(bodyA, bodyB)
        {
            this.localAnchorA = localAnchorA;
            this.localAnchorB = localAnchorB;
            length = (bodyB.GetWorldPoint(localAnchorB) - bodyA.GetWorldPoint(localAnchorA)).Length();
        }

        private Vector2 Axis()
        {
            rA = MathUtil.Rotate(localAnchorA, BodyA.Rotation);
            rB = MathUtil.Rotate(localAnchorB, BodyB.Rotation);
            return BodyB.Position + rB - BodyA.Position - rA;
        }

        internal override void InitVelocity(float invDt)
        {
            u = Axis();
            float len = u.Length();
            u = len > 0.0001f ? u / len : Vector2.Zero;
            float crA = MathUtil.Cross(rA, u), crB = MathUtil.Cross(rB, u);
            float k = BodyA.InvMass + BodyB.InvMass + BodyA.InvInertia * crA * crA + BodyB.InvInertia * crB * crB;
            mass = k > 0 ? 1 / k : 0;
            impulse = 0;
        }

        internal override void SolveVelocity(float invDt)
        {
            Body a = BodyA, b = BodyB;
            Vector2 v = b.LinearVelocity + MathUtil.Cross(b.AngularVelocity, rB) - a.LinearVelocity - MathUtil.Cross(a.AngularVelocity, rA);
            float lambda = -mass * Vector2.Dot(u, v);
            impulse += lambda;
            Vector2 p = lambda * u;
            a.LinearVelocity -= a.InvMass * p;
            a.AngularVelocity -= a.InvInertia * MathUtil.Cross(rA, p);
            b.LinearVelocity += b.InvMass * p;
            b.AngularVelocity += b.InvInertia * MathUtil.Cross(rB, p);
        }

        internal override float SolvePosition()
        {
            Vector2 d = Axis();
            float len = d.Length();
            Vector2 n = d / len;
            float crA = MathUtil.Cross(rA, n), crB = MathUtil.Cross(rB, n);
            float k = BodyA.InvMass + BodyB.InvMass + BodyA.InvInertia * crA * crA + BodyB.InvInertia * crB * crB;
            if (k == 0 || len < 0.0001f)
                return 0;
            Vector2 p = -(len - length) / k * n;
            BodyA.Position -= BodyA.InvMass * p;
            BodyA.Rotation -= BodyA.InvInertia * MathUtil.Cross(rA, p);
            BodyB.Position += BodyB.InvMass * p;
            BodyB.Rotation += BodyB.InvInertia * MathUtil.Cross(rB, p);
            return Math.Abs(len - length);
        }

        internal override float Impulse
        {
            get { return Math.Abs(impulse); }
        }
    }

    /// <summary>
    /// Holds two bodies in the placement they had when it was made.
    /// </summary>
    public class WeldJoint : Joint
    {
        private Vector2 localAnchorA, localAnchorB, rA, rB, impulse;
        private float referenceAngle, angularImpulse;

        internal WeldJoint(Body bodyA, Body bodyB, Vector2 worldAnchor) : base(bodyA, bodyB)
        {
            localAnchorA = bodyA.GetLocalPoint(worldAnchor);
            localAnchorB = bodyB.GetLocalPoint(worldAnchor);
            referenceAngle = bodyB.Rotation - bodyA.Rotation;
        }

        internal override void InitVelocity(float invDt)
        {
            rA = MathUtil.Rotate(localAnchorA, BodyA.Rotation);
            rB = MathUtil.Rotate(localAnchorB, BodyB.Rotation);
            impulse = Vector2.Zero;
            angularImpulse = 0;
        }

        internal override void SolveVelocity(float invDt)
        {
            float k = BodyA.InvInertia + BodyB.InvInertia;
            if (k > 0)
            {
                float lambda = -(BodyB.AngularVelocity - BodyA.AngularVelocity) / k;
                angularImpulse += lambda;
                ApplyAngularImpulse(lambda);
            }
            SolvePoint(rA, rB, ref impulse);
        }

        internal override float SolvePosition()
        {
            float k = BodyA.InvInertia + BodyB.InvInertia, c = 0;
            if (k > 0)
            {
                c = AngleError(referenceAngle);
                BodyA.Rotation += BodyA.InvInertia * c / k;
                BodyB.Rotation -= BodyB.InvInertia * c / k;
            }
            return Math.Max(Math.Abs(c) * 0.1f, JoinPoints(localAnchorA, localAnchorB));
        }

        internal override float Impulse
        {
            get { return impulse.Length(); }
        }
    }
}
