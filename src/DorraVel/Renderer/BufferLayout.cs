/*
 * Describes the per-vertex layout of a buffer as an ordered list of elements. The constructor
 * copies the elements and gives each one its byte offset; the stride is the sum of the element
 * sizes, so elements are packed with no padding.
 */
using System.Collections.Generic;

namespace DorraVel.Renderer;

public class BufferLayout
{
    private List<LayoutElement> elements;
    private uint stride;

    public BufferLayout(params LayoutElement[] values)
    {
        elements = new List<LayoutElement>();
        for (int i = 0; i < values.Length; i++)
        {
            elements.Add(values[i]);
        }

        CalculateOffsetsAndStride();
    }

    public IEnumerable<LayoutElement> Elements()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            yield return elements[i];
        }
    }

    public uint GetStride()
    {
        return stride;
    }

    private void CalculateOffsetsAndStride()
    {
        uint offset = 0;
        stride = 0;
        foreach (LayoutElement element in elements)
        {
            // Offsets accumulate in order: sizes 12, 12 and 4 give offsets 0, 12 and 24 and a
            // stride of 28.
            element.Offset = offset;
            offset += element.Size;
            stride += element.Size;
        }
    }
}
