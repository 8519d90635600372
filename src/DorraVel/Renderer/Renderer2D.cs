/*
 * Batches 2D triangles, lines and textured rectangles into three GPU batches and draws them with a
 * camera's projection-view matrix. Init builds the shaders, layouts and batches plus a 1×1 white
 * texture, and every other public method then checks its batch with Report.IfNull. Begin sets each
 * shader's matrices, opens each batch and registers the white texture with the rectangle batch.
 * The Draw* methods fill scratch vertex and index data and append it, flushing any batch that
 * lacks room. End closes the batches and Draw flushes them. DrawText is built on DrawRect.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using Solribex.Validation;

namespace DorraVel.Renderer;

public class Renderer2D
{
    // TRIANGLES -----------------------------------------------------------------
    private static uint maxTriangle = 20000;
    /// <summary>
    /// Static initializers run in textual order, so each capacity below depends on its count being
    /// declared above it; here 20000 × 3 gives 60000 vertices.
    /// </summary>
    private static uint maxTrianglesVertices = maxTriangle * 3;

    private static Batch? triangleBatch;
    private static Shader? triangleBatchShader;

    // LINES ---------------------------------------------------------------------
    private static uint maxLines = 20000;
    private static uint maxLinesVertices = maxLines * 2;

    private static Batch? lineBatch;
    private static Shader? lineBatchShader;
    private static LineVertex[] lineVertices =
    [
        new LineVertex(),
        new LineVertex(),    
    ];

    // RECTS ---------------------------------------------------------------------
    private static uint maxRects = 20000;
    private static uint maxRectVertices = maxRects * 4;
    /// <summary>
    /// Each rect needs 4 vertices and 6 indices, so 20000 rects need 80000 vertices and 120000
    /// indices.
    /// </summary>
    private static uint maxRectIncides = maxRects * 6;

    private static Batch? rectBatch;
    private static Shader? rectBatchShader;
    private static Texture whiteTexture;
    
    /// <summary>
    /// The values set here are only scratch data: DrawRect overwrites every field of all four
    /// vertices before each use.
    /// </summary>
    private static RectVertex[] rectVertices = [
        new RectVertex(new Vector3(-0.5f, -0.5f, 0.0f), new Vector4(1, 1, 1, 1), new Vector2(0, 0), 0),
        new RectVertex(new Vector3( 0.5f, -0.5f, 0.0f), new Vector4(1, 1, 1, 1), new Vector2(1, 0), 0),
        new RectVertex(new Vector3( 0.5f,  0.5f, 0.0f), new Vector4(1, 1, 1, 1), new Vector2(1, 1), 0),
        new RectVertex(new Vector3(-0.5f,  0.5f, 0.0f), new Vector4(1, 1, 1, 1), new Vector2(0, 1), 0),
    ];

    /// <summary>
    /// A unit square whose first corner sits at the local origin and whose other corners lie toward
    /// +x and −y; DrawRect transforms these corners by position and size.
    /// </summary>
    private static Vector3[] topLeftverticesPosition = 
    [
        new Vector3(0,  0, 0.0f),
        new Vector3(1,  0, 0.0f),
        new Vector3(1, -1, 0.0f),
        new Vector3(0, -1, 0.0f),
    ];

    /// <summary>
    /// UVs are paired corner by corner with the square above: the two corners at y = 0 get v = 1
    /// and the two at y = −1 get v = 0.
    /// </summary>
    private static Vector2[] textureCoordinates = 
    [
        new Vector2(0, 1),
        new Vector2(1, 1),
        new Vector2(1, 0),
        new Vector2(0, 0),
    ];

    /// <summary>
    /// Scratch output for one rect, rewritten in DrawRect from baseIndices plus the batch's index
    /// offset.
    /// </summary>
    private static uint[] indices = 
    [
        0, 1, 2,
        2, 3, 0, 
    ];

    /// <summary>
    /// Two triangles over the four rect corners, (0,1,2) and (2,3,0), sharing the 0–2 diagonal.
    /// </summary>
    private static uint[] baseIndices = 
    [
        0, 1, 2,
        2, 3, 0,
    ];
    
    /// <summary>
    /// Field order and sizes must match rectLayout: 12 + 16 + 8 + 4 = 40 bytes per vertex.
    /// </summary>
    private struct RectVertex
    {
        public Vector3 Postion;
        public Vector4 Color;
        public Vector2 UV;
        public int TextureID;

        public RectVertex(Vector3 position, Vector4 color, Vector2 uv, int textureID)
        {
            Postion = position;
            Color = color;
            UV = uv;
            TextureID = textureID;
        }
    }

    /// <summary>
    /// Has the same 28-byte position-plus-color shape as triangleLayout and lineLayout, which is
    /// why the triangle methods reuse it.
    /// </summary>
    private struct LineVertex
    {
        public Vector3 Postion;
        public Vector4 Color;
    }
    
    public static void Init()
    {
        ///////////////////////////////////
        // TRIANGLES
        triangleBatchShader = new(
            ResourceLoader.LoadText("Assets/LineBatch2D.vs"),
            ResourceLoader.LoadText("Assets/LineBatch2D.fs"));

        // Same layout as the lines, and this batch is built from the same shader sources as the
        // line batch.
        BufferLayout triangleLayout = new(
            new LayoutElement(Shader.DataType.Vector3f,  "v_position"),
            new LayoutElement(Shader.DataType.Vector4f,  "v_color"));

        triangleBatch = new(maxTrianglesVertices, triangleLayout, Primitive.Triangle);
        triangleBatch.SetShader(triangleBatchShader);

        /////////////////////////////////////////////////////////////
        // LINES

        lineBatchShader = new(
            ResourceLoader.LoadText("Assets/LineBatch2D.vs"),
            ResourceLoader.LoadText("Assets/LineBatch2D.fs"));

        BufferLayout lineLayout = new(
            new LayoutElement(Shader.DataType.Vector3f,  "v_position"),
            new LayoutElement(Shader.DataType.Vector4f,  "v_color"));

        lineBatch = new(maxLinesVertices, lineLayout, Primitive.Line);
        lineBatch.SetShader(lineBatchShader);

        // RECTS
        
        rectBatchShader = new(
            ResourceLoader.LoadText("Assets/RectBatch2D.vs"),
            ResourceLoader.LoadText("Assets/RectBatch2D.fs"));     

        BufferLayout rectLayout = new(
            new LayoutElement(Shader.DataType.Vector3f,  "v_position",false),
            new LayoutElement(Shader.DataType.Vector4f,  "v_color",   false),
            new LayoutElement(Shader.DataType.Vector2f,  "v_texCoord",false),
            new LayoutElement(Shader.DataType.Int,       "v_textureID"));

        // Of the three batches, only this one is given an index capacity in addition to a vertex
        // capacity.
        rectBatch = new(maxRectVertices, maxRectIncides, rectLayout, Primitive.Triangle);
        rectBatch.SetShader(rectBatchShader);

        whiteTexture = new(1, 1, TextureSampling.Smooth());
        // Every byte is 0xff, so the single pixel is opaque white whatever the channel order.
        uint whiteColor = 0xffffffff;
        unsafe
        {
            // Uploads 4 bytes for the 1×1 texture, read from a local that stays valid for the
            // duration of the call.
            whiteTexture.SetData(&whiteColor, sizeof(uint));
        }
    }

    public static void Begin(Camera camera, Transform transform)
    {
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatchShader, "PrimitiveRender não inicializado...");
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(lineBatchShader, "PrimitiveRender não inicializado...");
        Report.IfNull(rectBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(rectBatchShader, "PrimitiveRender não inicializado...");

        // Unlike PrimitiveRenderer, nothing here saves or changes the depth-test state.
        GPUContext.GL.LineWidth(10.0f);

        Matrix4x4 projection_view = camera.GetProjectionViewMatrix(transform);

        triangleBatchShader.Bind();
        triangleBatchShader.SetMatrix4f("uv_projectionView", projection_view);
        triangleBatchShader.SetMatrix4f("uv_transform", Matrix4x4.Identity);
        triangleBatch.Begin();

        lineBatchShader.Bind();
        lineBatchShader.SetMatrix4f("uv_projectionView", projection_view);
        lineBatchShader.SetMatrix4f("uv_transform", Matrix4x4.Identity);
        lineBatch.Begin();

        rectBatchShader.Bind();
        rectBatchShader.SetMatrix4f("uv_projectionView", projection_view);
        rectBatchShader.SetMatrix4f("uv_transform", Matrix4x4.Identity);
        rectBatch.Begin();
        // Adds the white texture to the freshly begun rect batch before any DrawRect call.
        rectBatch.AddTexture(whiteTexture);
    }

    public static void End()
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(rectBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        triangleBatch.End();
        lineBatch.End();
        rectBatch.End();

    }

    public static void SendToGPU()
    {
    }

    public static void Draw()
    {
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");
        Report.IfNull(rectBatch, "PrimitiveRender não inicializado...");

        triangleBatch.Flush();
        lineBatch.Flush();
        rectBatch.Flush();
    }

    ////////////////////////////////////
    // TRIANGLES

    public static void DrawTriangles(float[] vertices)
    {
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        // The raw floats must follow triangleLayout at 7 per vertex: one triangle is 21 floats, or
        // 84 bytes.
        if (!triangleBatch.HasVertexSpace((uint)(vertices.Length * sizeof(float))))
        {
            triangleBatch.Flush();
        }

        unsafe
        {
            fixed(float *vertexPtr = vertices)
                triangleBatch.AddVertices(vertexPtr, (uint)(vertices.Length * sizeof(float)));
        }
    }

    public static unsafe void DrawTriangles(List<Vector2> vertices, Vector4 color)
    {
        Report.IfNull(triangleBatch, "PrimitiveRender não inicializado...");

        // Room is measured in bytes at 28 per vertex, so three vertices ask for 84.
        if (!triangleBatch.HasVertexSpace((uint)(vertices.Count * sizeof(LineVertex))))
        {
            triangleBatch.Flush();
        }

        // A new array is allocated on each call, sized to the list; each vertex gets z = 1 and the
        // single color.
        LineVertex[] verticesList = new LineVertex[vertices.Count];
        for (int i = 0; i < vertices.Count; i++)
        {
            verticesList[i].Postion = new Vector3(vertices[i].X, vertices[i].Y, 1.0f);
            verticesList[i].Color = color;
        }

        unsafe
        {
            fixed(LineVertex *vertexPtr = verticesList)
                triangleBatch.AddVertices(vertexPtr, (uint)(vertices.Count * sizeof(LineVertex)));
        }
    }

    ////////////////////////////////////
    // LINES

    public static unsafe void DrawLine(Vector2 point1, Vector2 point2, Vector4 color)
    {
        Report.IfNull(lineBatch, "PrimitiveRender não inicializado...");

        if (!lineBatch.HasVertexSpace((uint)(2 * sizeof(LineVertex))))
        {
            lineBatch.Flush();
        }

        // Lines are given z = 1, like the vertices built by the list-based DrawTriangles.
        lineVertices[0].Postion = new Vector3(point1.X, point1.Y, 1.0f);
        lineVertices[0].Color = color;

        lineVertices[1].Postion = new Vector3(point2.X, point2.Y, 1.0f);
        lineVertices[1].Color = color;

        unsafe
        {
            fixed (LineVertex* vertexPtr = lineVertices)
                lineBatch.AddVertices(vertexPtr, (uint)(2 * sizeof(LineVertex)));
        }
    }

    ////////////////////////////////////
    // RECTS

    public static void DrawRect(Vector2 position, Vector2 size, Vector4 color)
    {
        // Color-only rects use the 1×1 white texture with the default UVs.
        DrawRect(position, size, color, whiteTexture, textureCoordinates);
    }

    public static void DrawRect(Vector2 position, Vector2 size, Texture texture)
    {
        DrawRect(position, size, new Vector4(1, 1, 1, 1),  texture, textureCoordinates);
    }

    public static void DrawRect(Vector2 position, Vector2 size, SubTexture texture)
    {
        // A SubTexture supplies its texture and the four UVs of its region, with a white color.
        DrawRect(position, size, new Vector4(1, 1, 1, 1), texture.GetTexture(), texture.GetTextureCoordinates());
    }

    /// <summary>
    /// textureCoordinates here is the parameter, not the static field, and must hold at least four
    /// entries in the corner order of topLeftverticesPosition.
    /// </summary>
    public static unsafe void DrawRect(Vector2 position, Vector2 size, Vector4 color, Texture texture, Vector2[] textureCoordinates)
    {
        Report.IfNull(rectBatch, "PrimitiveRender não inicializado...");

        // A full batch is flushed first, so the texture below takes its slot in the new one.
        if (!rectBatch.HasSpace((uint)(4 * sizeof(RectVertex)), (4/2*3) * sizeof(uint)))
        {
            rectBatch.Flush();
        }

        // The returned ID is written into all four vertices so the rect's vertices carry which
        // texture to use.
        int textureID = rectBatch.AddTexture(texture);

        // Position and size become translation and scale, with z fixed at 1 and no rotation.
        Transform transform = new Transform(new Vector3(position.X, position.Y , 1), Quaternion.Identity, new Vector3(size.X, size.Y, 1));
        rectVertices[0].Postion = transform.ApplyPoint(topLeftverticesPosition[0]);
        rectVertices[0].Color = color;
        rectVertices[0].UV = textureCoordinates[0];
        rectVertices[0].TextureID = textureID;
        
        rectVertices[1].Postion = transform.ApplyPoint(topLeftverticesPosition[1]);
        rectVertices[1].Color = color;
        rectVertices[1].UV = textureCoordinates[1];
        rectVertices[1].TextureID = textureID;
        
        rectVertices[2].Postion = transform.ApplyPoint(topLeftverticesPosition[2]);
        rectVertices[2].Color = color;
        rectVertices[2].UV = textureCoordinates[2];
        rectVertices[2].TextureID = textureID;
        
        rectVertices[3].Postion = transform.ApplyPoint(topLeftverticesPosition[3]);
        rectVertices[3].Color = color;
        rectVertices[3].UV = textureCoordinates[3];
        rectVertices[3].TextureID = textureID;

        for (int i = 0; i < 6; i++)
        {
            // The base indices are shifted by the batch's current index offset: an offset of 8
            // gives 8, 9, 10, 10, 11, 8.
            indices[i] = rectBatch.GetIndexOffset() + baseIndices[i];
        }

        unsafe
        {
            fixed(RectVertex *vertexPtr = rectVertices)
                rectBatch.AddVertices(vertexPtr, (uint)(4 * sizeof(RectVertex)));
            
            // (4/2*3) is integer arithmetic: 2 × 3 = 6 indices, or 24 bytes.
            fixed(uint *indicesPtr = indices)
                rectBatch.AddIndices(indicesPtr, (4/2*3) * sizeof(uint));
        }
    }

    ////////////////////////////////////
    // TEXT

    public static void DrawText(Vector2 position, string text, Font font)
    {
        // The pen moves only along x; y stays at position.Y for every glyph.
        float xPos = position.X;
        for (int i=0; i < text.Length; i++)
        {
            CharInfo info = font.GetChar(text[i]);
            // Each glyph is placed by its bearings: with the pen at 100 and a BearingX of 2, the
            // quad's x is 102.
            DrawRect(new Vector2(xPos + info.BearingX, position.Y - info.BearingY), new Vector2(info.Width, info.Height), info.Subtexture);
            // Advance, not Width, moves the pen: an Advance of 10 puts the next glyph's pen at
            // 110.
            xPos += info.Advance;
        }
    }
}
