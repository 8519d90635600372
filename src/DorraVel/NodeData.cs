/*
 * Plain data for a loaded model. NodeData forms a named tree with parent links and a local
 * Transform, and carries mesh and material lists that are paired by index.
 */
using System.Numerics;

namespace DorraVel;

public struct MaterialData
{
    public Vector4 Albedo;
    public float Metallic;
    public float Roughness;
    public float AO;

    /// <summary>
    /// These defaults apply on new MaterialData(), but not on default(MaterialData), which leaves
    /// every field at zero.
    /// </summary>
    public MaterialData ()
    {
        Albedo = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        Metallic = 0.5f;
        Roughness = 0.5f;
        AO = 1.0f;
    }
}

public class NodeData
{

    public string Name;
    public Transform Transform;

    public List<MeshData> Meshes;
    public List<MaterialData> Materials;

    public NodeData Parent;
    public List<NodeData> Childern;

    public NodeData(string name)
    {
        Name = name;
        Childern = new List<NodeData>();
        Materials = new List<MaterialData>();
        Meshes = new List<MeshData>();
        Parent = null;

        Transform = new Transform();
    }

}
