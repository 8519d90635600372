/*
 * Batches colored 3D lines and triangles into two GPU batches that share one position-plus-color
 * vertex layout, and draws them with a camera's projection-view matrix. Init must run first,
 * because every other public method checks the batches and shaders with Report.IfNull. Begin saves
 * the current depth-test state into renderState and applies the configured one, and End restores
 * that saved state, so the two must be paired. Draw keeps its own saved copy instead. DrawLine and
 * DrawPolygon flush a batch that lacks room, then fill reused static scratch vertices and append
 * them.
 */
using System.Diagnostics;
using System.Numerics;
using Silk.NET.OpenGLES;
using Solribex.Validation;

namespace DorraVel.Renderer;

public struct PrimitiveRendererConfiguration
{
    /// <summary>
    /// With new() this initializer runs and depth testing is on;
    /// default(PrimitiveRendererConfiguration) skips it and leaves the field false.
    /// </summary>
    public bool DephtTest = true;
    public PrimitiveRendererConfiguration()
    {
    }
}

public static class PrimitiveRenderer
{
    public static void SetConfiguration(PrimitiveRendererConfiguration configuration)
    {
        PrimitiveRenderer.configuration = configuration;
    }

    public static void Init()
    {
        lineBatchShader = new(
                    ResourceLoader.LoadText("Assets/LineBatch2D.vs"),
                    ResourceLoader.LoadText("Assets/LineBatch2D.fs"));

        triangleBatchShader = new(
            ResourceLoader.LoadText("Assets/TriangleBatch2D.vs"),
            ResourceLoader.LoadText("Assets/TriangleBatch2D.fs"));

        // Both batches use this layout, 12 + 16 = 28 bytes per vertex, which must match the field
        // order of LineVertex and TriangleVertex.
        BufferLayout layout = new(
            new LayoutElement(Shader.DataType.Vector3f, "v_position"),
            new LayoutElement(Shader.DataType.Vector4f, "v_color"));

        /////////////////////////////////////////////////////////////
        // LINES
        lineBatch = new(maxLinesVertices, layout, Primitive.Line);
        lineBatch.SetShader(lineBatchShader);

        /////////////////////////////////////////////////////////////
        // TRIANGLES
        triangleBatch = new(maxTrianglesVertices, layout, Primitive.Triangle);
        triangleBatch.SetShader(triangleBatchShader);
    }

    public static void Begin(Camera camera, Transform transform)
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(lineBatchShader, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatchShader, "PrimitiveRender não inicializado...");

        // End does not put the line width back, and OpenGL ES may clamp the value to the range the
        // device supports.
        GPUContext.GL.LineWidth(10);

        // Must come before MakeState so that renderState records the caller's depth test, which
        // End later restores.
        SaveState(ref renderState);
        MakeState(configuration);

        Matrix4x4 projection_view = camera.GetProjectionViewMatrix(transform);

        lineBatchShader.Bind();
        lineBatchShader.SetMatrix4f("uv_projectionView", projection_view);
        lineBatchShader.SetMatrix4f("uv_transform", Matrix4x4.Identity);
        lineBatch.Begin();

        triangleBatchShader.Bind();
        triangleBatchShader.SetMatrix4f("uv_projectionView", projection_view);
        triangleBatchShader.SetMatrix4f("uv_transform", Matrix4x4.Identity);
        triangleBatch.Begin();
    }

    public static void End()
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        lineBatch.End();
        triangleBatch.End();

        // If Begin was never called, renderState still holds its default with depth testing on, so
        // End enables it.
        MakeState(renderState);
    }

    public static void SendToGPU()
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        lineBatch.SendToGPU();
        triangleBatch.SendToGPU();
    }

    /// <summary>
    /// Applies the configured depth state for its draws and puts the caller's back afterwards,
    /// leaving the state that Begin saved for End.
    /// </summary>
    public static void Draw(Camera camera, Transform transform, int t = 0)
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(lineBatchShader, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatchShader, "PrimitiveRender não inicializado...");
        Report.IfNull("PrimitiveRender não inicializado...");

        GPUContext.GL.LineWidth(10);

        PrimitiveRendererConfiguration callerState = new();
        SaveState(ref callerState);
        MakeState(configuration);

        Matrix4x4 projection_view = camera.GetProjectionViewMatrix(transform);

        lineBatchShader.Bind();
        lineBatchShader.SetMatrix4f("uv_projectionView", projection_view);
        lineBatchShader.SetMatrix4f("uv_transform", Matrix4x4.Identity);
        lineBatch.Draw();

        triangleBatchShader.Bind();
        triangleBatchShader.SetMatrix4f("uv_projectionView", projection_view);
        // Only the triangles are moved: t = 2 shifts them by 2 along both x and z, and the default
        // t = 0 gives the identity.
        triangleBatchShader.SetMatrix4f("uv_transform", Matrix4x4.CreateTranslation(t, 0, t));
        triangleBatch.Draw();

        MakeState(callerState);
    }

    public static unsafe void DrawLine(Vector3 point1, Vector3 point2, Vector4 color)
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");

        // Room is measured in bytes: 2 × 28 = 56 for the two vertices of one line.
        if (!lineBatch.HasVertexSpace((uint)(2 * sizeof(LineVertex))))
        {
            lineBatch.Flush();
        }

        // lineVertices is a static two-element scratch array reused on every call, so no array is
        // allocated per line.
        lineVertices[0].Postion = point1;
        lineVertices[0].Color = color;

        lineVertices[1].Postion = point2;
        lineVertices[1].Color = color;

        unsafe
        {
            // Pinning keeps the array from moving while its address is handed to the batch.
            fixed (LineVertex* vertexPtr = lineVertices)
                lineBatch.AddVertices(vertexPtr, (uint)(2 * sizeof(LineVertex)));
        }
    }

    public static unsafe void DrawPolygon(Vector3[] points, Vector4 color)
    {
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        // Mesh -> 2 triangulos
        if (points.Length > 4)
        {
            // The assertion fires only in debug builds; elsewhere the call goes on, and points
            // past index 3 are ignored.
            Debug.Assert(false, "Unsuported triangulate mesh form 4+ points...");
        }

        // The space check is sized by the up to two whole triangles added below.
        if (!triangleBatch.HasVertexSpace((uint)(2 * sizeof(Triangle))))
        {
            // The request is 2 × 84 = 168 bytes, since a Triangle is three 28-byte vertices.
            triangleBatch.Flush();
        }
        
        // At least three points are required; with fewer, points[2] throws
        // IndexOutOfRangeException.
        triangleVertices.A.Postion = points[0];
        triangleVertices.A.Color = color;
        
        triangleVertices.B.Postion = points[1];
        triangleVertices.B.Color = color;
        
        triangleVertices.C.Postion = points[2];
        triangleVertices.C.Color = color;

        unsafe
        {
            fixed (Triangle* vertexPtr = &triangleVertices)
                triangleBatch.AddVertices(vertexPtr, (uint)(sizeof(Triangle)));
        }

        // A quad is split as a fan around points[0]: (0,1,2) was added above and (0,2,3) is added
        // here.
        if (points.Length == 4)
        {
            triangleVertices.A.Postion = points[0];
            triangleVertices.A.Color = color;

            triangleVertices.B.Postion = points[2];
            triangleVertices.B.Color = color;

            triangleVertices.C.Postion = points[3];
            triangleVertices.C.Color = color;

            unsafe
            {
                fixed (Triangle* vertexPtr = &triangleVertices)
                    triangleBatch.AddVertices(vertexPtr, (uint)sizeof(Triangle));
            }
        }
    }

    public static BatchStatistics GetStatistics()
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        // Combines the counts of both batches through the + operator of BatchStatistics.
        return lineBatch.GetStatistics() + triangleBatch.GetStatistics();
    }

    public static void ResetStatistics()
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        lineBatch.ResetStatistics();
        triangleBatch.ResetStatistics();
    }

    private static void MakeState(PrimitiveRendererConfiguration configuration)
    {
        // Depth testing is the only state managed here; blending and line width are left as they
        // are.
        if (configuration.DephtTest)
            GPUContext.GL.Enable(EnableCap.DepthTest);
        else
            GPUContext.GL.Disable(EnableCap.DepthTest);
    }

    private static void SaveState(ref PrimitiveRendererConfiguration configuration)
    {
        configuration.DephtTest = GPUContext.GL.IsEnabled(EnableCap.DepthTest);
    }

    private static uint maxLines = 20000;
    /// <summary>
    /// Static initializers run in textual order, so maxLines must stay above this line or this
    /// value would be computed from 0; 20000 × 2 gives 40000 vertices.
    /// </summary>
    private static uint maxLinesVertices = maxLines * 2;
    private static LineVertex[] lineVertices =
    [
        new(),
        new(),
    ];

    private static uint maxTriangles = 20000;
    /// <summary>
    /// 20000 × 3 gives 60000 vertices, which again relies on maxTriangles being declared first.
    /// </summary>
    private static uint maxTrianglesVertices = maxTriangles * 3;
    private static Triangle triangleVertices = new();

    private static PrimitiveRendererConfiguration configuration = new();
    /// <summary>
    /// Written by Begin and read back by End.
    /// </summary>
    private static PrimitiveRendererConfiguration renderState = new();

    private static Batch lineBatch;
    private static Shader lineBatchShader;

    private static Batch triangleBatch;
    private static Shader triangleBatchShader;

    private struct LineVertex
    {
        public Vector3 Postion;
        public Vector4 Color;
    }

    /// <summary>
    /// Three consecutive vertices, so a pointer to one Triangle passes its 84 bytes in vertex order
    /// A, B, C.
    /// </summary>
    private struct Triangle
    {
        public TriangleVertex A;
        public TriangleVertex B;
        public TriangleVertex C;
    }

    private struct TriangleVertex
    {
        public Vector3 Postion;
        public Vector4 Color;
    }
}
