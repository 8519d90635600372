/*
 * Thin static wrappers over GPUContext.GL for frame setup, clearing, viewport, flushing, and
 * drawing a VertexArray either indexed or unindexed.
 */
using System.Drawing;
using Silk.NET.OpenGLES;

namespace DorraVel.Renderer;

public static class RendererCommand
{
    public static void DefaultNativeContext()
    {
        GPUContext.GL.Enable(EnableCap.Blend);
        GPUContext.GL.Enable(EnableCap.DepthTest);
        // Standard alpha blending: the result is src × alpha + dst × (1 − alpha).
        GPUContext.GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);

        // Clears to opaque gray 60, 60, 60 and clears the depth buffer as well.
        GPUContext.GL.ClearColor(Color.FromArgb(255, 60, 60, 60));
        GPUContext.GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
    }

    public static void DispatchTriangles(uint count)
    {
        // count is in triangles: a count of 5 draws 15 vertices from whatever vertex array is
        // bound.
        GPUContext.GL.DrawArrays(GLEnum.Triangles, 0, 3 * count);
    }

    public static void Draw(VertexArray vertexArray)
    {
        // With an index buffer the count is its index count; otherwise it is the vertex array's
        // count.
        uint count = vertexArray.HasIndexBuffer() ? vertexArray.GetIndexBuffer().GetCount() : vertexArray.GetCount();
        Draw(vertexArray, count);
    }

    public static void Draw(VertexArray vertexArray, uint count)
    {
        if (count == 0)
            return;

        IndexBuffer? buffer = vertexArray.GetIndexBuffer();
        vertexArray.Bind();

        unsafe
        {
            // A null pointer means offset 0 into the bound element buffer, read as 32-bit indices;
            // the primitive enum is cast straight to PrimitiveType, so its values must equal GL's.
            if (buffer != null)
                GPUContext.GL.DrawElements((PrimitiveType)vertexArray.GetPrimitive(), count, DrawElementsType.UnsignedInt, null);
            else
                GPUContext.GL.DrawArrays((PrimitiveType)vertexArray.GetPrimitive(), 0, count);
        }
    }

    public static void Flush()
    {
        GPUContext.GL.Flush();
    }

    public static void ClearBuffers(float r, float g, float b, float a)
    {
        // Components from 0 to 1 are scaled and truncated, so 0.5 gives 127; values outside that
        // range produce numbers that Color.FromArgb rejects with ArgumentException.
        GPUContext.GL.ClearColor(Color.FromArgb(
                                            (int)(a * 255), 
                                            (int)(r * 255),
                                            (int)(g * 255), 
                                            (int)(b * 255)));

        GPUContext.GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
    }

    public static void ClearBuffers(int r, int g, int b, int a)
    {
        // Components run from 0 to 255; Color.FromArgb throws ArgumentException outside that
        // range.
        GPUContext.GL.ClearColor(Color.FromArgb(a, r, g, b));

        GPUContext.GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
    }

    public static void Viewport(int x, int y, int width, int height)
    {
        GPUContext.GL.Viewport(new Rectangle(x, y, width, height));
    }
}
