// Part of the Farseer Physics stand-in: overlap and ray tests for circles and rotated boxes.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Where two fixtures overlap: Normal points from A to B, Separation is negative inside.
    /// </summary>
    internal struct Manifold
    {
        /// <summary>
        /// Normal, points and separations are in world coordinates here, while Farseer's Manifold
        /// keeps a local normal and local points with a manifold type, and leaves world points to
        /// WorldManifold.
        /// </summary>
        public Vector2 Normal;
        public int PointCount;
        public Vector2 Point0, Point1;
        public float Separation0, Separation1;

        public void Add(Vector2 point, float separation)
        {
            if (PointCount == 0) { Point0 = point; Separation0 = separation; }
            else { Point1 = point; Separation1 = separation; }
            PointCount++;
        }
    }

    /// <summary>
    /// Only circles and rectangles are handled, unlike Farseer, which also collides polygons, edges
    /// and chains.
    /// </summary>
    internal static class Collision
    {
        private static Vector2[] va = new Vector2[4], vb = new Vector2[4];

        /// <summary>
        /// Overlap past which parts of two different assemblies are pushed apart as wholes.
        /// </summary>
        private const float DeepOverlap = 0.02f;

        public static bool Collide(Fixture a, Fixture b, out Manifold m)
        {
            if (!CollideShapes(a, b, out m))
                return false;
            // Two assemblies laid deep into each other (two ragdolls made on one spot) part along
            // the line between their centres: face normals at that depth point every way and
            // would lock the two together.
            Body ba = a.Body, bb = b.Body;
            // Farseer has no such step: its contact normals come from the two shapes alone,
            // whatever joints link their bodies.
            if (ba.Assembly != 0 && bb.Assembly != 0 && ba.Assembly != bb.Assembly && Math.Min(m.Separation0, m.Separation1) < -DeepOverlap)
            {
                Vector2 d = bb.AssemblyCentre - ba.AssemblyCentre;
                Vector2 n = d == Vector2.Zero ? Vector2.UnitX : Vector2.Normalize(d);
                float ea = Extent(a, n), eb = Extent(b, n);
                m = new Manifold { Normal = n };
                m.Add((a.WorldCentre + n * ea + b.WorldCentre - n * eb) / 2, Vector2.Dot(b.WorldCentre - a.WorldCentre, n) - ea - eb);
            }
            return true;
        }

        private static bool CollideShapes(Fixture a, Fixture b, out Manifold m)
        {
            m = new Manifold();
            if (a.IsCircle && b.IsCircle)
                return CircleCircle(a.WorldCentre, a.Radius, b.WorldCentre, b.Radius, ref m);
            if (a.IsCircle)
                return CircleBox(a, b, ref m, 1);
            if (b.IsCircle)
                return CircleBox(b, a, ref m, -1);
            return BoxBox(a, b, ref m);
        }

        /// <summary>
        /// How far the shape reaches from its centre along the unit vector n.
        /// </summary>
        private static float Extent(Fixture f, Vector2 n)
        {
            Vector2 l = MathUtil.Rotate(n, -f.Body.Rotation);
            return f.IsCircle ? f.Radius : Math.Abs(l.X) * f.HalfSize.X + Math.Abs(l.Y) * f.HalfSize.Y;
        }

        private static bool CircleCircle(Vector2 ca, float ra, Vector2 cb, float rb, ref Manifold m)
        {
            Vector2 d = cb - ca;
            float dist = d.Length();
            if (dist > ra + rb)
                return false;
            m.Normal = dist > 0 ? d / dist : Vector2.UnitX;
            m.Add((ca + m.Normal * ra + cb - m.Normal * rb) / 2, dist - ra - rb);
            return true;
        }

        /// <summary>
        /// sign 1: the circle is fixture A; -1: the box is A.
        /// </summary>
        private static bool CircleBox(Fixture circle, Fixture box, ref Manifold m, float sign)
        {
            float rot = box.Body.Rotation;
            Vector2 centre = box.WorldCentre;
            Vector2 p = MathUtil.Rotate(circle.WorldCentre - centre, -rot);
            Vector2 h = box.HalfSize;
            Vector2 closest = Vector2.Clamp(p, -h, h);
            Vector2 normal;
            float separation;
            if (closest == p)
            {
                // Centre inside the box: out through the nearest face.
                float dx = h.X - Math.Abs(p.X), dy = h.Y - Math.Abs(p.Y);
                if (dx < dy)
                {
                    normal = new Vector2(Math.Sign(p.X) >= 0 ? 1 : -1, 0);
                    closest.X = h.X * normal.X;
                    separation = -dx - circle.Radius;
                }
                else
                {
                    normal = new Vector2(0, Math.Sign(p.Y) >= 0 ? 1 : -1);
                    closest.Y = h.Y * normal.Y;
                    separation = -dy - circle.Radius;
                }
            }
            else
            {
                Vector2 d = p - closest;
                float dist = d.Length();
                if (dist > circle.Radius)
                    return false;
                normal = d / dist;
                separation = dist - circle.Radius;
            }
            // normal points from the box to the circle.
            m.Normal = MathUtil.Rotate(normal, rot) * -sign;
            m.Add(centre + MathUtil.Rotate(closest, rot), separation);
            return true;
        }

        private static void Corners(Fixture f, Vector2[] v, out Vector2 centre, out Vector2 axisX, out Vector2 axisY)
        {
            centre = f.WorldCentre;
            axisX = MathUtil.Rotate(Vector2.UnitX, f.Body.Rotation);
            axisY = new Vector2(-axisX.Y, axisX.X);
            Vector2 x = axisX * f.HalfSize.X, y = axisY * f.HalfSize.Y;
            v[0] = centre - x - y;
            v[1] = centre + x - y;
            v[2] = centre + x + y;
            v[3] = centre - x + y;
        }

        /// <summary>
        /// The face of box r (centre, axes, half size) that o's corners reach least far past.
        /// </summary>
        private static float MaxSeparation(Vector2 c, Vector2 ax, Vector2 ay, Vector2 h, Vector2[] o, out Vector2 normal, out float halfFace, out float halfDepth)
        {
            float best = float.MinValue;
            normal = Vector2.Zero;
            halfFace = halfDepth = 0;
            for (int i = 0; i < 4; i++)
            {
                Vector2 n = i == 0 ? ax : i == 1 ? -ax : i == 2 ? ay : -ay;
                float depth = i < 2 ? h.X : h.Y;
                float min = float.MaxValue;
                foreach (var v in o)
                    min = Math.Min(min, Vector2.Dot(v - c, n));
                if (min - depth > best)
                {
                    best = min - depth;
                    normal = n;
                    halfDepth = depth;
                    halfFace = i < 2 ? h.Y : h.X;
                }
            }
            return best;
        }

        /// <summary>
        /// Boxes here touch only once their faces meet, unlike Farseer's polygons, which carry a
        /// thin skin radius and so make contact slightly sooner.
        /// </summary>
        private static bool BoxBox(Fixture a, Fixture b, ref Manifold m)
        {
            Corners(a, va, out Vector2 ca, out Vector2 axA, out Vector2 ayA);
            Corners(b, vb, out Vector2 cb, out Vector2 axB, out Vector2 ayB);
            float sepA = MaxSeparation(ca, axA, ayA, a.HalfSize, vb, out Vector2 nA, out float faceA, out float depthA);
            if (sepA > 0)
                return false;
            float sepB = MaxSeparation(cb, axB, ayB, b.HalfSize, va, out Vector2 nB, out float faceB, out float depthB);
            if (sepB > 0)
                return false;

            // Reference face on the box that is separated most; clip the other box's most facing
            // edge to it.
            bool flip = sepB > sepA + 0.0005f;
            Vector2 c = flip ? cb : ca, n = flip ? nB : nA;
            float halfFace = flip ? faceB : faceA, halfDepth = flip ? depthB : depthA;
            Vector2[] inc = flip ? va : vb;
            int best = 0;
            float bestDot = float.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                Vector2 edge = inc[(i + 1) % 4] - inc[i];
                Vector2 en = Vector2.Normalize(new Vector2(edge.Y, -edge.X));
                float d = Vector2.Dot(en, n);
                if (d < bestDot)
                {
                    bestDot = d;
                    best = i;
                }
            }
            Vector2 p1 = inc[best], p2 = inc[(best + 1) % 4];
            Vector2 t = new Vector2(-n.Y, n.X);
            if (!Clip(ref p1, ref p2, t, Vector2.Dot(c, t) + halfFace) || !Clip(ref p1, ref p2, -t, -Vector2.Dot(c, t) + halfFace))
                return false;

            m.Normal = flip ? -n : n;
            AddIfInside(ref m, p1, c, n, halfDepth);
            AddIfInside(ref m, p2, c, n, halfDepth);
            return m.PointCount > 0;
        }

        private static void AddIfInside(ref Manifold m, Vector2 p, Vector2 c, Vector2 n, float halfDepth)
        {
            float s = Vector2.Dot(p - c, n) - halfDepth;
            if (s <= 0)
                m.Add(p - n * (s / 2), s);
        }

        /// <summary>
        /// Keeps the part of segment p1-p2 where dot(p, t) is at most offset.
        /// </summary>
        private static bool Clip(ref Vector2 p1, ref Vector2 p2, Vector2 t, float offset)
        {
            float d1 = Vector2.Dot(p1, t) - offset, d2 = Vector2.Dot(p2, t) - offset;
            if (d1 > 0 && d2 > 0)
                return false;
            if (d1 > 0)
                p1 = p1 + (p2 - p1) * (d1 / (d1 - d2));
            else if (d2 > 0)
                p2 = p2 + (p1 - p2) * (d2 / (d2 - d1));
            return true;
        }

        /// <summary>
        /// Where segment p1-p2 enters the fixture. A segment that starts inside gives no hit.
        /// </summary>
        public static bool RayCast(Fixture f, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal)
        {
            // The ray always runs the whole segment, unlike Farseer, whose ray casts take a
            // maximum fraction and report hits only up to it.
            fraction = 0;
            normal = Vector2.Zero;
            Vector2 c = f.WorldCentre, d = p2 - p1;
            if (f.IsCircle)
            {
                Vector2 s = p1 - c;
                float qa = d.LengthSquared(), qb = Vector2.Dot(s, d), qc = s.LengthSquared() - f.Radius * f.Radius;
                float disc = qb * qb - qa * qc;
                if (qc < 0 || qa == 0 || disc < 0)
                    return false;
                fraction = (-qb - (float)Math.Sqrt(disc)) / qa;
                if (fraction < 0 || fraction > 1)
                    return false;
                normal = Vector2.Normalize(s + d * fraction);
                return true;
            }
            float rot = f.Body.Rotation;
            Vector2 lp = MathUtil.Rotate(p1 - c, -rot), ld = MathUtil.Rotate(d, -rot);
            float tMin = float.MinValue, tMax = float.MaxValue;
            Vector2 n = Vector2.Zero;
            for (int i = 0; i < 2; i++)
            {
                float p = i == 0 ? lp.X : lp.Y, dd = i == 0 ? ld.X : ld.Y, h = i == 0 ? f.HalfSize.X : f.HalfSize.Y;
                if (Math.Abs(dd) < 1e-9f)
                {
                    if (Math.Abs(p) > h)
                        return false;
                    continue;
                }
                float t1 = (-h - p) / dd, t2 = (h - p) / dd;
                float side = -1;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    side = 1;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    n = i == 0 ? new Vector2(side, 0) : new Vector2(0, side);
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            if (tMin < 0 || tMin > 1)
                return false;
            fraction = tMin;
            normal = MathUtil.Rotate(n, rot);
            return true;
        }

        /// <summary>
        /// The point of the fixture's shape nearest to point (point itself when inside).
        /// </summary>
        public static Vector2 ClosestPoint(Fixture f, Vector2 point)
        {
            Vector2 c = f.WorldCentre, p = point - c;
            if (f.IsCircle)
                return p.Length() <= f.Radius ? point : c + Vector2.Normalize(p) * f.Radius;
            p = MathUtil.Rotate(p, -f.Body.Rotation);
            return c + MathUtil.Rotate(Vector2.Clamp(p, -f.HalfSize, f.HalfSize), f.Body.Rotation);
        }
    }
}
