/*
 * Counts draw work (draw calls, objects, vertices and indices). Totals combine field by field with
 * + and scale with *.
 */
namespace DorraVel.Renderer;

public struct BatchStatistics
{
    public uint DrawCalls;
    public uint ObjectCount;
    public uint VertexCount;
    public uint IndexCount;

    public static BatchStatistics operator +(BatchStatistics a, BatchStatistics b)
    {
        return new BatchStatistics()
        {
            DrawCalls = a.DrawCalls + b.DrawCalls,
            ObjectCount = a.ObjectCount + b.ObjectCount,
            VertexCount = a.VertexCount + b.VertexCount,
            IndexCount = a.IndexCount + b.IndexCount
        };
    }

    /// <summary>
    /// Scales each count by m, so 2 draw calls times 3 gives 6. In an unchecked context, uint
    /// overflow wraps around.
    /// </summary>
    public static BatchStatistics operator *(BatchStatistics a, uint m)
    {
        return new BatchStatistics()
        {
            DrawCalls = a.DrawCalls * m,
            ObjectCount = a.ObjectCount * m,
            VertexCount = a.VertexCount * m,
            IndexCount = a.IndexCount * m
        };
    }
}
