/*
 * Represents a 2D segment by its two endpoints and offers translation, direction, a unit normal
 * and a cross-product intersection test against another segment or, optionally, against the
 * infinite lines through both.
 */
using Avalonia;
using System.Numerics;
using DorraVel.Geometry;
using Avalonia.Controls.Primitives;

namespace DorraVel.Geometry
{
    public class LineSegment
    {
        public Vector2 A;
        public Vector2 B;

        public LineSegment(Vector2 a, Vector2 b)
        {
            A = a;
            B = b;
        }

        /// <summary>
        /// Translation builds a new segment from the shifted endpoints and leaves the operand
        /// unchanged.
        /// </summary>
        public static LineSegment operator +(LineSegment l, Vector2 v) => new(l.A + v, l.B + v);
        public static LineSegment operator -(LineSegment l, Vector2 v) => new(l.A - v, l.B - v);

        public Vector2 Direction(bool normalized = true)
        {
            Vector2 dir = B - A;
            return normalized ? Vector2.Normalize(dir) : dir;
        }

        public Vector2 Normal()
        {
            Vector2 dir = Direction();
            // Rotates the unit direction a quarter turn counterclockwise, so a segment from (0,0)
            // to (2,0) gives (0,1).
            return new Vector2(-dir.Y, dir.X);
        }

        public bool Intersection(LineSegment lineSegment, out Vector2 intersectionPoint, bool infiniteLines)
        {
            var r = Direction(false);
            var s = lineSegment.Direction(false);
            var qp = lineSegment.A - A;

            var rCrossS = Cross(r, s);
            var qpCrossR = Cross(qp, r);

            // A near-zero cross product means the segments are parallel, collinear or degenerate,
            // and these cases report no intersection with a NaN point. The threshold is absolute,
            // so it scales with the product of the two lengths.
            if (MathF.Abs(rCrossS) < 0.0001f)
            {
                intersectionPoint.X = float.NaN;
                intersectionPoint.Y = float.NaN;
                return false;
            }

            // t is the parameter along the other segment and u is the parameter along this one,
            // each 0 at its segment's A and 1 at its B.
            float t = (qpCrossR) / rCrossS;

            float u = Cross(qp, s) / rCrossS;

            if (!infiniteLines && (u < 0 || u > 1 || t < 0 || t > 1))
            {
                intersectionPoint.X = float.NaN;
                intersectionPoint.Y = float.NaN;
                return false;
            }

            // Example: this segment (0,0)-(2,0) and the other (1,-1)-(1,1) give r×s = 4, t = u =
            // 0.5 and the point (1,0).
            intersectionPoint = A + (r * u);
            return true;
        }

        private float Cross(Vector2 a, Vector2 b)
        {
            return (a.X * b.Y) - (a.Y * b.X);
        }
    }
}
