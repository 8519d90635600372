using System.Numerics;

namespace DorraVel.Geometry
{
    /// <summary>
    /// Turns an open polyline into triangles of a given thickness centred on it.
    /// </summary>
    public static class Polyline2D
    {
        public enum JointStyle
        {
            MITER
        }

        public enum EndCapStyle
        {
            BUTT
        }

        /// <summary>
        /// Each segment becomes a quad of two triangles, six vertices. Butt ends stop flush with the
        /// first and last points; at a mitred joint the offset edges of the two segments meet at
        /// their intersection.
        /// </summary>
        public static List<Vector2> Create(Vector2[] points, float thickness, JointStyle jointStyle, EndCapStyle endCapStyle, bool allowOverlap)
        {
            List<LineSegment> left = new();
            List<LineSegment> right = new();
            for (int i = 0; i + 1 < points.Length; i++)
            {
                LineSegment segment = new(points[i], points[i + 1]);
                Vector2 offset = segment.Normal() * thickness / 2;
                left.Add(segment + offset);
                right.Add(segment - offset);
            }

            List<Vector2> vertices = new();
            int last = left.Count - 1;
            for (int i = 0; i <= last; i++)
            {
                Vector2 startLeft = i == 0 ? left[i].A : Miter(left[i - 1], left[i]);
                Vector2 startRight = i == 0 ? right[i].A : Miter(right[i - 1], right[i]);
                Vector2 endLeft = i == last ? left[i].B : Miter(left[i], left[i + 1]);
                Vector2 endRight = i == last ? right[i].B : Miter(right[i], right[i + 1]);

                vertices.AddRange([startLeft, endLeft, endRight, endRight, startRight, startLeft]);
            }

            return vertices;
        }

        /// <summary>
        /// Where two offset edges meet; segments that run straight on share their joint point.
        /// </summary>
        private static Vector2 Miter(LineSegment first, LineSegment second)
        {
            return first.Intersection(second, out Vector2 point, true) ? point : second.A;
        }
    }
}
