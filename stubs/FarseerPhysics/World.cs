// Stand-in for Farseer Physics' World: holds the bodies and joints and steps them. Plain solver:
// pairs found by bounding circle (static bodies filed in a grid), sequential impulses, no islands
// or sleeping.
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Each Step runs in a fixed order: gravity and applied forces go into velocities, then
    /// contacts are found and collision handlers called, then joints and contacts go through the
    /// velocity iterations. Joints past their breakpoint are dropped next, then bodies move along
    /// with a sweep of each one's centre, then position iterations run. Broke events are raised
    /// last, once the step is finished.
    /// </summary>
    public class World
    {
        /// <summary>
        /// Overlap left alone by the position solver, and its share of the rest per iteration.
        /// </summary>
        private const float Slop = 0.005f, Baumgarte = 0.2f, MaxCorrection = 0.2f;
        /// <summary>
        /// Closing speed below which contacts do not bounce.
        /// </summary>
        private const float BounceThreshold = 0.5f;
        /// <summary>
        /// A joint's reaction is the impulse it gave in a step spread over this time (s), so a
        /// blow counts the same at any step length. At 60 steps a second a steady pull of F
        /// reads F / 3.
        /// </summary>
        private const float ReactionTime = 0.05f;

        /// <summary>
        /// Side of the grid squares (m) that static bodies are filed under for the contact search.
        /// </summary>
        private const float CellSize = 2;

        private List<Body> bodies = new List<Body>();
        private List<Body> moving = new List<Body>();
        private Dictionary<long, List<Body>> grid = new Dictionary<long, List<Body>>();
        private int stamp;
        private List<Joint> joints = new List<Joint>();
        private Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        private Vector2 gravity;

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        internal List<Body> Bodies
        {
            get { return bodies; }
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
            if (dt <= 0)
                return;
            float invDt = 1 / dt;
            foreach (var b in bodies)
            {
                if (b.BodyType == BodyType.Dynamic)
                {
                    b.LinearVelocity += (gravity + b.Force * b.InvMass) * dt;
                    b.AngularVelocity += b.Torque * b.InvInertia * dt;
                }
                b.Force = Vector2.Zero;
                b.Torque = 0;
            }

            UpdateContacts();

            var activeJoints = joints.FindAll(j => j.Enabled);
            var activeContacts = new List<Contact>();
            foreach (var c in contacts.Values)
            {
                if (c.Enabled && c.FixtureA.Body.World == this && c.FixtureB.Body.World == this)
                    activeContacts.Add(c);
            }
            foreach (var j in activeJoints)
                j.InitVelocity(invDt);
            foreach (var c in activeContacts)
                InitContact(c);
            for (int i = 0; i < Math.Max(1, Settings.VelocityIterations); i++)
            {
                foreach (var j in activeJoints)
                    j.SolveVelocity(invDt);
                foreach (var c in activeContacts)
                    SolveContact(c);
            }

            // Joints pulled harder than their breakpoint go before the position solve.
            var broken = new List<KeyValuePair<Joint, float>>();
            foreach (var j in activeJoints)
            {
                float reaction = j.Impulse / ReactionTime;
                if (reaction > j.Breakpoint)
                {
                    // Farseer only disables a joint that breaks and leaves it in the world. This
                    // stub removes it, so its Enabled flag never turns it back on.
                    RemoveJoint(j);
                    broken.Add(new KeyValuePair<Joint, float>(j, reaction));
                }
            }
            activeJoints.RemoveAll(j => j.World != this);

            foreach (var b in bodies.ToArray())
            {
                if (b.BodyType != BodyType.Dynamic)
                    continue;
                Vector2 old = b.Position;
                // Farseer caps each body's travel per step at Settings.MaxTranslation, 2 m. This
                // stub moves a body by its whole velocity times dt, however large that is.
                b.Position += b.LinearVelocity * dt;
                b.Rotation += b.AngularVelocity * dt;
                if (Settings.ContinuousPhysics)
                    Sweep(b, old);
            }

            // Stops early once every joint and contact is within tolerance.
            for (int i = 0; i < Settings.PositionIterations; i++)
            {
                float error = 0;
                foreach (var j in activeJoints)
                    error = Math.Max(error, j.SolvePosition());
                foreach (var c in activeContacts)
                    error = Math.Max(error, SolveContactPosition(c));
                if (error < Slop)
                    break;
            }

            foreach (var pair in broken)
                pair.Key.RaiseBroke(pair.Value);
        }

        /// <summary>
        /// Calls back each fixture the segment enters, nearest first, with the point, normal and
        /// fraction along the segment. The callback's return clips the ray: the fraction clips it
        /// there, 1 goes on, 0 stops, -1 ignores the fixture.
        /// </summary>
        public void RayCast(Func<Fixture, Vector2, Vector2, float, float> callback, Vector2 point1, Vector2 point2)
        {
            var hits = new List<(float fraction, Fixture fixture, Vector2 normal)>();
            foreach (var b in bodies)
            {
                if (SegmentDistance(b.Position, point1, point2) > b.BoundRadius)
                    continue;
                foreach (var f in b.FixtureList)
                {
                    if (Collision.RayCast(f, point1, point2, out float fraction, out Vector2 normal))
                        hits.Add((fraction, f, normal));
                }
            }
            // Farseer reports ray hits in no set order. This stub sorts them nearest first, so a
            // callback that returns its fraction sees the closest fixture before any other.
            hits.Sort((x, y) => x.fraction.CompareTo(y.fraction));
            float max = 1;
            foreach (var hit in hits)
            {
                if (hit.fraction > max)
                    break;
                float value = callback(hit.fixture, point1 + (point2 - point1) * hit.fraction, hit.normal, hit.fraction);
                if (value == 0)
                    return;
                if (value > 0)
                    max = value;
            }
        }

        private static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float t = d.LengthSquared() > 0 ? MathHelper.Clamp(Vector2.Dot(p - a, d) / d.LengthSquared(), 0, 1) : 0;
            return (a + d * t - p).Length();
        }

        /// <summary>
        /// Joined bodies (unless the joint lets them collide) and two bodies that cannot move never
        /// touch.
        /// </summary>
        private static bool CanTouch(Body a, Body b)
        {
            if (a == b || (a.BodyType != BodyType.Dynamic && b.BodyType != BodyType.Dynamic))
                return false;
            foreach (var j in a.Joints)
            {
                if (!j.CollideConnected && (j.BodyA == b || j.BodyB == b))
                    return false;
            }
            return true;
        }

        private static bool GroupsCollide(Fixture a, Fixture b)
        {
            short g = a.CollisionFilter.CollisionGroup;
            return !(g < 0 && g == b.CollisionFilter.CollisionGroup);
        }

        /// <summary>
        /// Files every body that does not move under the grid cells its bounding circle covers.
        /// </summary>
        private void BuildGrid()
        {
            foreach (var cell in grid.Values)
                cell.Clear();
            moving.Clear();
            foreach (var b in bodies)
            {
                if (b.BodyType == BodyType.Dynamic)
                {
                    moving.Add(b);
                    continue;
                }
                Vector2 r = new Vector2(b.BoundRadius);
                foreach (var cell in Cells(b.Position - r, b.Position + r))
                    cell.Add(b);
            }
        }

        private IEnumerable<List<Body>> Cells(Vector2 min, Vector2 max)
        {
            for (int x = (int)Math.Floor(min.X / CellSize); x <= (int)Math.Floor(max.X / CellSize); x++)
            {
                for (int y = (int)Math.Floor(min.Y / CellSize); y <= (int)Math.Floor(max.Y / CellSize); y++)
                {
                    long key = ((long)x << 32) ^ (uint)y;
                    if (!grid.TryGetValue(key, out List<Body> cell))
                        grid[key] = cell = new List<Body>();
                    yield return cell;
                }
            }
        }

        /// <summary>
        /// The dynamic bodies and the static ones filed near the box min-max, each once.
        /// </summary>
        private List<Body> Near(Vector2 min, Vector2 max)
        {
            var result = new List<Body>(moving);
            // A box of more cells than there are bodies (the path of a body flung very fast)
            // takes every body instead of walking its cells.
            if ((max.X - min.X) / CellSize * ((max.Y - min.Y) / CellSize) > bodies.Count)
            {
                result.AddRange(bodies.FindAll(b => b.BodyType != BodyType.Dynamic));
                return result;
            }
            stamp++;
            foreach (var cell in Cells(min, max))
            {
                foreach (var b in cell)
                {
                    if (b.Stamp != stamp)
                    {
                        b.Stamp = stamp;
                        result.Add(b);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Numbers the groups of bodies held together by joints and finds each group's centre.
        /// </summary>
        private void FindAssemblies()
        {
            int count = 0;
            foreach (var b in bodies)
                b.Assembly = 0;
            foreach (var b in bodies)
            {
                if (b.Assembly != 0 || b.Joints.Count == 0)
                    continue;
                b.Assembly = ++count;
                var members = new List<Body> { b };
                Vector2 sum = Vector2.Zero;
                for (int i = 0; i < members.Count; i++)
                {
                    sum += members[i].Position;
                    foreach (var j in members[i].Joints)
                    {
                        Body other = j.BodyA == members[i] ? j.BodyB : j.BodyA;
                        if (other.Assembly == 0)
                        {
                            other.Assembly = count;
                            members.Add(other);
                        }
                    }
                }
                foreach (var member in members)
                    member.AssemblyCentre = sum / members.Count;
            }
        }

        private void UpdateContacts()
        {
            foreach (var c in contacts.Values)
                c.Seen = false;
            var begun = new List<Contact>();
            BuildGrid();
            FindAssemblies();
            for (int i = 0; i < moving.Count; i++)
                moving[i].Index = i;
            for (int i = 0; i < moving.Count; i++)
            {
                Body a = moving[i];
                Vector2 bound = new Vector2(a.BoundRadius);
                foreach (var b in Near(a.Position - bound, a.Position + bound))
                {
                    // Each pair of dynamic bodies once, when the later one is a.
                    float reach = a.BoundRadius + b.BoundRadius;
                    if ((b.BodyType == BodyType.Dynamic && b.Index >= i)
                        || Vector2.DistanceSquared(a.Position, b.Position) > reach * reach || !CanTouch(a, b))
                        continue;
                    foreach (var fa in a.FixtureList)
                    {
                        foreach (var fb in b.FixtureList)
                        {
                            if (!GroupsCollide(fa, fb))
                                continue;
                            long key = Math.Min(fa.Id, fb.Id) * 0x100000000L + Math.Max(fa.Id, fb.Id);
                            if (contacts.TryGetValue(key, out Contact c))
                            {
                                c.Seen = Collision.Collide(c.FixtureA, c.FixtureB, out c.Manifold);
                            }
                            else if (Collision.Collide(fa, fb, out Manifold m))
                            {
                                c = new Contact { FixtureA = fa, FixtureB = fb, Manifold = m, Seen = true };
                                contacts.Add(key, c);
                                begun.Add(c);
                            }
                        }
                    }
                }
            }
            var parted = new List<long>();
            foreach (var pair in contacts)
            {
                if (!pair.Value.Seen)
                    parted.Add(pair.Key);
            }
            foreach (var key in parted)
                contacts.Remove(key);

            // Handlers may remove bodies and joints or make new ones; the solver lists are built
            // after this.
            foreach (var c in begun)
            {
                Fixture fa = c.FixtureA, fb = c.FixtureB;
                bool enabled = true;
                if (fa.OnCollision != null && fa.Body.World == this)
                    enabled &= fa.OnCollision(fa, fb, c);
                if (fb.OnCollision != null && fb.Body.World == this)
                    enabled &= fb.OnCollision(fb, fa, c);
                c.Enabled = enabled && !fa.IsSensor && !fb.IsSensor;
            }
        }

        private static Vector2 PointVelocity(Body b, Vector2 r)
        {
            return b.LinearVelocity + MathUtil.Cross(b.AngularVelocity, r);
        }

        private static float PointMass(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 dir)
        {
            float ca = MathUtil.Cross(rA, dir), cb = MathUtil.Cross(rB, dir);
            float k = a.InvMass + b.InvMass + a.InvInertia * ca * ca + b.InvInertia * cb * cb;
            return k > 0 ? 1 / k : 0;
        }

        private static void ApplyImpulse(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 p)
        {
            a.LinearVelocity -= a.InvMass * p;
            a.AngularVelocity -= a.InvInertia * MathUtil.Cross(rA, p);
            b.LinearVelocity += b.InvMass * p;
            b.AngularVelocity += b.InvInertia * MathUtil.Cross(rB, p);
        }

        private static void InitContact(Contact c)
        {
            Body a = c.FixtureA.Body, b = c.FixtureB.Body;
            Vector2 n = c.Manifold.Normal, t = new Vector2(n.Y, -n.X);
            c.Friction = (float)Math.Sqrt(c.FixtureA.Friction * c.FixtureB.Friction);
            c.Restitution = Math.Max(c.FixtureA.Restitution, c.FixtureB.Restitution);
            for (int i = 0; i < c.Manifold.PointCount; i++)
            {
                Vector2 p = i == 0 ? c.Manifold.Point0 : c.Manifold.Point1;
                Vector2 rA = c.RA[i] = p - a.Position, rB = c.RB[i] = p - b.Position;
                c.NormalMass[i] = PointMass(a, b, rA, rB, n);
                c.TangentMass[i] = PointMass(a, b, rA, rB, t);
                float vn = Vector2.Dot(n, PointVelocity(b, rB) - PointVelocity(a, rA));
                c.Bias[i] = vn < -BounceThreshold ? -c.Restitution * vn : 0;
                // Farseer warm-starts contacts with the impulses from the previous step. This stub
                // starts every contact from zero impulse on each step, so resting stacks settle
                // more slowly under the same iteration count.
                c.NormalImpulse[i] = c.TangentImpulse[i] = 0;
            }
        }

        private static void SolveContact(Contact c)
        {
            Body a = c.FixtureA.Body, b = c.FixtureB.Body;
            Vector2 n = c.Manifold.Normal, t = new Vector2(n.Y, -n.X);
            for (int i = 0; i < c.Manifold.PointCount; i++)
            {
                Vector2 rA = c.RA[i], rB = c.RB[i];
                float vt = Vector2.Dot(t, PointVelocity(b, rB) - PointVelocity(a, rA));
                float maxFriction = c.Friction * c.NormalImpulse[i];
                float old = c.TangentImpulse[i];
                c.TangentImpulse[i] = MathHelper.Clamp(old - c.TangentMass[i] * vt, -maxFriction, maxFriction);
                ApplyImpulse(a, b, rA, rB, (c.TangentImpulse[i] - old) * t);

                float vn = Vector2.Dot(n, PointVelocity(b, rB) - PointVelocity(a, rA));
                old = c.NormalImpulse[i];
                c.NormalImpulse[i] = Math.Max(old - c.NormalMass[i] * (vn - c.Bias[i]), 0);
                ApplyImpulse(a, b, rA, rB, (c.NormalImpulse[i] - old) * n);
            }
        }

        /// <summary>
        /// Pushes the pair apart a share of their overlap, returns the deepest overlap found.
        /// </summary>
        private static float SolveContactPosition(Contact c)
        {
            Body a = c.FixtureA.Body, b = c.FixtureB.Body;
            float deepest = 0;
            if (!Collision.Collide(c.FixtureA, c.FixtureB, out Manifold m))
                return 0;
            for (int i = 0; i < m.PointCount; i++)
            {
                Vector2 point = i == 0 ? m.Point0 : m.Point1;
                float separation = i == 0 ? m.Separation0 : m.Separation1;
                deepest = Math.Max(deepest, -separation - Slop);
                float correction = MathHelper.Clamp(Baumgarte * (separation + Slop), -MaxCorrection, 0);
                if (correction == 0)
                    continue;
                Vector2 rA = point - a.Position, rB = point - b.Position;
                Vector2 p = -correction * PointMass(a, b, rA, rB, m.Normal) * m.Normal;
                a.Position -= a.InvMass * p;
                a.Rotation -= a.InvInertia * MathUtil.Cross(rA, p);
                b.Position += b.InvMass * p;
                b.Rotation += b.InvInertia * MathUtil.Cross(rB, p);
            }
            return deepest;
        }

        /// <summary>
        /// A body that moved farther than its own size this step is stopped half its size into the
        /// first fixture its centre's path enters, so the next step sees the contact.
        /// </summary>
        private void Sweep(Body body, Vector2 old)
        {
            Fixture own = body.FixtureList.Find(f => !f.IsSensor);
            if (own == null)
                return;
            float size = own.IsCircle ? own.Radius : Math.Min(own.HalfSize.X, own.HalfSize.Y);
            Vector2 path = body.Position - old;
            float length = path.Length();
            if (length <= size)
                return;
            float best = 1;
            foreach (var other in Near(Vector2.Min(old, body.Position), Vector2.Max(old, body.Position)))
            {
                if (other.World != this || SegmentDistance(other.Position, old, body.Position) > other.BoundRadius || !CanTouch(body, other))
                    continue;
                foreach (var f in other.FixtureList)
                {
                    if (!f.IsSensor && GroupsCollide(own, f) && Collision.RayCast(f, old, body.Position, out float fraction, out Vector2 normal))
                        best = Math.Min(best, fraction);
                }
            }
            if (best < 1)
                body.Position = old + path * Math.Max(0, best - size / 2 / length);
        }
    }
}
