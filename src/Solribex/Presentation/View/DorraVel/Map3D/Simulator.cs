/*
 * Loads two text assets into static lists, which the rest of the scene then reads. One asset holds
 * four-corner outlines, kept both as closed edge pairs and as polygons. The other holds
 * position-and-heading samples, which are handed out one per call. Init must run before any
 * accessor, because every accessor reads the lists that only Init fills.
 */
using System.Globalization;
using DorraVel;

using System.Numerics;

namespace Solribex.Presentation.View.DorraVel.Map3D;

internal static class Simulator
{
    /// <summary>
    /// Endpoints are stored in pairs, and each outline adds eight entries, one pair for each of its
    /// four edges.
    /// </summary>
    private static List<Vector2> lines = new List<Vector2>();
    private static List<Vector3> positions = new List<Vector3>();
    private static List<List<Vector2>> polygons = new();
    /// <summary>
    /// Index of the next GPS sample that GPSPosition will return.
    /// </summary>
    private static int currentPosition = 0;

    /// <summary>
    /// Converts degrees to radians; for example, 180 becomes about 3.14159.
    /// </summary>
    private static float Radians(float deg)
    {
        return 0.017453292f * deg;
    }
    
    public static void Init()
    {
        var text = ResourceLoader.LoadText("Assets/telemetria.txt");
        // Parsing uses en-US, so '.' is the decimal separator whatever the machine's locale.
        CultureInfo c = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
        foreach(var l in text.Split(new []{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries))
        {
            // Spaces are stripped so that "1.5, 2" splits into exactly "1.5" and "2".
            var line = l.Replace(" ", "");
            var values = line.Split('/');
            var point1strs = values[0].Split(',');
            // When TryParse fails, the out value is 0, so a bad number becomes a coordinate of 0
            // instead of an exception.
            float.TryParse(point1strs[0], NumberStyles.Float, c, out float x0);
            float.TryParse(point1strs[1], NumberStyles.Float, c, out float y0);
            var point2strs = values[1].Split(',');
            float.TryParse(point2strs[0], NumberStyles.Float, c, out float x1);
            float.TryParse(point2strs[1], NumberStyles.Float, c, out float y1);
            var point3strs = values[2].Split(',');
            float.TryParse(point3strs[0], NumberStyles.Float, c, out float x2);
            float.TryParse(point3strs[1], NumberStyles.Float, c, out float y2);
            var point4strs = values[3].Split(',');
            float.TryParse(point4strs[0], NumberStyles.Float, c, out float x3);
            float.TryParse(point4strs[1], NumberStyles.Float, c, out float y3);
            // Both axes are negated, and the edges 0-1, 1-2, 2-3 and 3-0 close the outline.
            lines.Add(new Vector2(-x0, -y0));
            lines.Add(new Vector2(-x1, -y1));
            lines.Add(new Vector2(-x1, -y1));
            lines.Add(new Vector2(-x2, -y2));
            lines.Add(new Vector2(-x2, -y2));
            lines.Add(new Vector2(-x3, -y3));
            lines.Add(new Vector2(-x3, -y3));
            lines.Add(new Vector2(-x0, -y0));

            List<Vector2> polygon = new List<Vector2>();
            polygon.Add(new Vector2(-x0, -y0));
            polygon.Add(new Vector2(-x1, -y1));
            polygon.Add(new Vector2(-x2, -y2));
            polygon.Add(new Vector2(-x3, -y3));
            polygons.Add(polygon);
        }
        var gps = ResourceLoader.LoadText("Assets/gps.txt");
        foreach(var l in gps.Split(new []{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries))
        {
            var line = l.Replace(" ", "");
            var values = line.Split(',');
            float.TryParse(values[0], NumberStyles.Float, c, out float longitude);
            float.TryParse(values[1], NumberStyles.Float, c, out float latitude);
            float.TryParse(values[2], NumberStyles.Float, c, out float angle);
            // Z holds the heading in radians, not a height.
            positions.Add(new Vector3(longitude, latitude, Radians(angle)));
        }
    }
    
    public static IEnumerable<Vector2[]> TelimetriaLinha()
    {
        for (int i = 0; i < lines.Count; i += 2)
        {
            yield return new Vector2[]{lines[i],lines[i+1]};
        }
    }
    
    public static IEnumerable<List<Vector2>> TelimetriaPoligono()
    {
        for (int i = 0; i < polygons.Count; i++)
        {
            yield return polygons[i];
        }
    }

    public static Vector3 GPSPosition()
    {
        // The post-increment advances the cursor, so each sample is returned once; after the last
        // one, every call returns the zero vector.
        if (currentPosition < positions.Count)
            return positions[currentPosition++];
        return new Vector3();
    }
}
