// Stand-in for the glTF2Loader package's Schema: the glTF 2.0 objects and fields that DorraVel reads,
// with the defaults that the glTF specification gives to absent fields.
namespace glTFLoader.Schema;

public class Gltf
{
    public Buffer[]? Buffers { get; set; }
    public BufferView[] BufferViews { get; set; } = [];
    public Accessor[] Accessors { get; set; } = [];
    public Mesh[] Meshes { get; set; } = [];
    public Material[] Materials { get; set; } = [];
    public Node[] Nodes { get; set; } = [];
    public Scene[] Scenes { get; set; } = [];
}

public class Buffer
{
    public string Uri { get; set; } = "";
}

public class BufferView
{
    public int Buffer { get; set; }
    public int ByteOffset { get; set; }
    public int ByteLength { get; set; }
    public int? ByteStride { get; set; }
}

/// <summary>
/// This Accessor has no ByteOffset, so an accessor's byteOffset in the file is dropped on reading.
/// glTF2Loader's Accessor keeps it, with a default of 0.
/// </summary>
public class Accessor
{
    public enum ComponentTypeEnum
    {
        BYTE = 5120,
        UNSIGNED_BYTE = 5121,
        SHORT = 5122,
        UNSIGNED_SHORT = 5123,
        UNSIGNED_INT = 5125,
        FLOAT = 5126,
    }

    public enum TypeEnum
    {
        SCALAR,
        VEC2,
        VEC3,
        VEC4,
        MAT2,
        MAT3,
        MAT4,
    }

    public int? BufferView { get; set; }
    public ComponentTypeEnum ComponentType { get; set; }
    public int Count { get; set; }
    public TypeEnum Type { get; set; }
}

public class Mesh
{
    public string? Name { get; set; }
    public MeshPrimitive[] Primitives { get; set; } = [];
}

public class MeshPrimitive
{
    public Dictionary<string, int> Attributes { get; set; } = [];
    public int? Indices { get; set; }
    public int? Material { get; set; }
}

public class Material
{
    public MaterialPbrMetallicRoughness PbrMetallicRoughness { get; set; } = new();
}

public class MaterialPbrMetallicRoughness
{
    public float[] BaseColorFactor { get; set; } = [1, 1, 1, 1];
    public float MetallicFactor { get; set; } = 1;
    public float RoughnessFactor { get; set; } = 1;
}

/// <summary>
/// A node's matrix field is dropped here. glTF2Loader's Node keeps it.
/// </summary>
public class Node
{
    public string? Name { get; set; }
    public int[]? Children { get; set; }
    public int? Mesh { get; set; }
    public float[] Translation { get; set; } = [0, 0, 0];
    public float[] Rotation { get; set; } = [0, 0, 0, 1];
    public float[] Scale { get; set; } = [1, 1, 1];
}

public class Scene
{
    public string? Name { get; set; }
    public int[] Nodes { get; set; } = [];
}
