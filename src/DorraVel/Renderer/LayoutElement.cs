/*
 * Describes one named vertex attribute: its shader data type, a normalized flag, its byte size
 * computed once at construction, and an Offset this class leaves at 0. GetComponentCount and
 * GetSize map each Shader.DataType to a component count and a byte size. An unknown type trips a
 * debug assertion and gives 0.
 */
using System.Diagnostics;

namespace DorraVel.Renderer;

public class LayoutElement
{
    public LayoutElement(Shader.DataType type, string name, bool normalized = false)
    {
        this.Type = type;
        this.Name = name;
        this.Normalized = normalized;
        // Size is cached here, so assigning Type later leaves it stale unless GetSize is stored
        // again.
        this.Size = GetSize();
    }

    public int GetComponentCount()
    {
        // Matrix types report the components of one 3- or 4-wide vector, not all 9 or 16 floats,
        // whereas GetSize counts every float.
        switch (Type)
        {
            case Shader.DataType.Float:    return 1;
            case Shader.DataType.Vector2f:  return 2;
            case Shader.DataType.Vector3f:  return 3;
            case Shader.DataType.Vector4f:  return 4;
            case Shader.DataType.Matrix3f:   return 3; // 3* float3
            case Shader.DataType.Matrix4f:   return 4; // 4* float4
            case Shader.DataType.Int:      return 1;
            case Shader.DataType.Vector2i:    return 2;
            case Shader.DataType.Vector3i:    return 3;
            case Shader.DataType.Vector4i:    return 4;
            case Shader.DataType.Bool:     return 1;
        }
        // Debug.Assert is removed from release builds, so there the 0 is returned without notice.
        Debug.Assert(false, "Shader.DataType não conhecido!");
        return 0;
    }

    public uint GetSize()
    {
        switch (Type)
        {
            case Shader.DataType.Float:    return 1 * sizeof(float);
            case Shader.DataType.Vector2f:  return 2 * sizeof(float);
            case Shader.DataType.Vector3f:  return 3 * sizeof(float);
            case Shader.DataType.Vector4f:  return 4 * sizeof(float);
            // A Matrix3f takes 3 × 3 × 4 = 36 bytes and a Matrix4f takes 4 × 4 × 4 = 64.
            case Shader.DataType.Matrix3f:   return 3 * 3 * sizeof(float);
            case Shader.DataType.Matrix4f:   return 4 * 4 * sizeof(float);
            case Shader.DataType.Int:      return 1 * sizeof(int);
            case Shader.DataType.Vector2i:    return 2 * sizeof(int);
            case Shader.DataType.Vector3i:    return 3 * sizeof(int);
            case Shader.DataType.Vector4i:    return 4 * sizeof(int);
            // sizeof(bool) is 1 in C#, so a Bool attribute occupies a single byte.
            case Shader.DataType.Bool:     return 1 * sizeof(bool);
        }
        Debug.Assert(false, "Shader::DataType não conhecido!");
        return 0;
    }
    
    public string Name;
    public Shader.DataType Type;
    public uint Size;
    /// <summary>
    /// Not set by this class; it stays 0 until other code assigns it.
    /// </summary>
    public uint Offset;
    public bool Normalized;
}
