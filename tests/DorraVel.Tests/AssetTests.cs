/*
 * Check that the asset loaders read the files shipped with the view's assembly, and that the
 * polyline builder strokes the view's outline at the right distance from its centre line. The
 * loader tests set ResourceLoader up against the assembly that holds TractorConfiguration. They
 * then load a model, a shader text, a byte image, a float image and a font, and compare each with
 * known properties of those files.
 */
using System.Numerics;
using DorraVel;
using DorraVel.Geometry;
using DorraVel.Views;
using Xunit;

namespace DorraVel.Tests;

public class ResourceLoaderTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Init runs again before each one.
    /// </summary>
    public ResourceLoaderTests() => ResourceLoader.Init(typeof(TractorConfiguration).Assembly);

    [Fact]
    public void LoadModelReadsTheShippedArrow()
    {
        var scene = ResourceLoader.LoadModel("Assets/Arrow.gltf");

        Assert.Equal("Arrow", scene.Name);
        var node = Assert.Single(scene.Childern);
        Assert.Equal("Arrow", node.Name);
        Assert.Same(scene, node.Parent);
        var mesh = Assert.Single(node.Meshes);
        Assert.Equal(36, mesh.Vertices.Length);
        Assert.Equal(48, mesh.Indices.Length);
        // There are 36 vertices, so every index must fall in 0 to 35; 48 indices make 16
        // triangles.
        Assert.All(mesh.Indices, index => Assert.InRange(index, 0u, 35u));
        // Normals must be unit length to four decimals, and the arrow's highest point sits at Y =
        // 1.
        Assert.All(mesh.Vertices, vertex => Assert.Equal(1, vertex.normal.Length(), 4));
        Assert.Equal(1, mesh.Vertices.Max(vertex => vertex.position.Y), 4);
        var material = Assert.Single(node.Materials);
        Assert.Equal(new Vector4(0.8f, 0.3f, 0.1f, 1), material.Albedo);
        Assert.Equal(0.1f, material.Metallic);
        Assert.Equal(0.5f, material.Roughness);

        // A primitive without normals is refused as an invalid mesh, not with a null reference.
        var arrow = File.ReadAllText(Path.Combine(Path.GetTempPath(), "Assets/Arrow.gltf"));
        // The test reads the shipped Arrow.gltf from the temporary folder and relies on LoadModel
        // finding a name there. A copy written beside it, with the NORMAL attribute entry cut from
        // its text, is then loaded by name.
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "Assets/ArrowWithoutNormals.gltf"), arrow.Replace(", \"NORMAL\": 1", ""));
        Assert.Throws<InvalidDataException>(() => ResourceLoader.LoadModel("Assets/ArrowWithoutNormals.gltf"));
    }

    [Fact]
    public void LoadersReadTheShippedTextImagesAndFont()
    {
        Assert.Contains("projectionView", ResourceLoader.LoadText("Assets/Grid.vs"));

        var smoke = ResourceLoader.LoadImage("Assets/smoke.png");
        Assert.Equal(ImageFormat.RGBA, smoke.ImageFormat);
        Assert.Equal(smoke.Width * smoke.Height * 4, (uint)smoke.Data.Length);

        var lookupTable = ResourceLoader.LoadFloatImage("Assets/lookupTable.hdr");
        Assert.Equal(ImageFormat.RGB, lookupTable.ImageFormat);
        // Three floats per pixel for RGB. The first value passes if it rounds to 0.9 at one
        // decimal, so anything from 0.85 up to 0.95.
        Assert.Equal(lookupTable.Width * lookupTable.Height * 3, (uint)lookupTable.Data.Length);
        Assert.Equal(0.9f, lookupTable.Data[0], 1);

        var font = ResourceLoader.LoadFont("Assets/Roboto-Regular.ttf");
        // Ascent lies above the baseline and Descent below it, so Ascent - Descent is the full
        // glyph extent; the line height may add a gap but never be smaller.
        Assert.True(font.Ascent > 0 && font.Descent < 0);
        Assert.True(font.LineHeight >= font.Ascent - font.Descent);
    }
}

public class Polyline2DTests
{
    /// <summary>
    /// TractorConfiguration's outline.
    /// </summary>
    internal static readonly Vector2[] Outline =
    [
        new Vector2(-0.5f, -0.5f) * 800,
        new Vector2(-0.5f, 0.5f) * 800,
        new Vector2(0, 0.25f) * 800,
        new Vector2(-0.25f, 0) * 800,
        new Vector2(0, -0.25f) * 800,
        new Vector2(-0.65f, -0.25f) * 800
    ];

    /// <summary>
    /// Perpendicular distance to the infinite line through a and b, as the 2D cross product of the
    /// offset with the unit direction. For a = (-400, -400), b = (-400, 400) and point (-405, 0):
    /// direction is (0, 1), offset is (-5, 400), and the result is |-5 · 1 - 400 · 0| = 5.
    /// </summary>
    private static float DistanceToLine(Vector2 point, Vector2 a, Vector2 b)
    {
        var direction = Vector2.Normalize(b - a);
        var offset = point - a;
        return MathF.Abs(offset.X * direction.Y - offset.Y * direction.X);
    }

    [Fact]
    public void CreateMitresTheViewsOutlineWithButtEnds()
    {
        var vertices = Polyline2D.Create(Outline, 10, Polyline2D.JointStyle.MITER, Polyline2D.EndCapStyle.BUTT, false);

        // Two triangles, six vertices, per segment: the six outline points make five segments and
        // so 30 vertices.
        Assert.Equal(6 * (Outline.Length - 1), vertices.Count);
        for (int segment = 0; segment < Outline.Length - 1; segment++)
        {
            var quad = vertices.GetRange(segment * 6, 6);
            // With width 10, each vertex lies half the width, 5, from its own segment's centre
            // line.
            Assert.All(quad, vertex => Assert.Equal(5, DistanceToLine(vertex, Outline[segment], Outline[segment + 1]), 2));
            if (segment > 0)
            {
                // The outer and inner joint vertices are shared with the previous segment's end, so
                // they sit on both offset lines.
                var previous = vertices.GetRange((segment - 1) * 6, 6);
                Assert.Equal(previous[1], quad[0]);
                Assert.Equal(previous[2], quad[4]);
                Assert.Equal(5, DistanceToLine(quad[0], Outline[segment - 1], Outline[segment]), 2);
            }
        }

        var firstDirection = Vector2.Normalize(Outline[1] - Outline[0]);
        // Butt ends add no length. The first quad's vertices 0 and 4 have no component along the
        // first direction from the start point, and vertices[^5] and [^4] (the last quad's second
        // and third) have none along the last direction from the end point.
        Assert.Equal(0, Vector2.Dot(vertices[0] - Outline[0], firstDirection), 2);
        Assert.Equal(0, Vector2.Dot(vertices[4] - Outline[0], firstDirection), 2);
        var lastDirection = Vector2.Normalize(Outline[^1] - Outline[^2]);
        Assert.Equal(0, Vector2.Dot(vertices[^5] - Outline[^1], lastDirection), 2);
        Assert.Equal(0, Vector2.Dot(vertices[^4] - Outline[^1], lastDirection), 2);
    }
}
