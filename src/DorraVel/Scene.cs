/*
 * Wraps an Arch ECS world that holds an entity hierarchy under one root entity. Each parent link
 * is stored twice, as ParentOf on the parent and ChildOf on the child, and every method here that
 * moves an entity updates both. CreateEntity attaches new entities to the root. Append turns a
 * NodeData tree into entities, giving each mesh its own child entity with GPU buffers and a
 * material. SetVisible and FindEntitiesStartsWith walk ParentOf links downward from any entity.
 * Bind publishes a scene through the static CurrentScene, which stays null until the first Bind.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;

using DorraVel.Components;
using DorraVel.Renderer;

using static DorraVel.Renderer.VertexArray;
using Buffer = DorraVel.Renderer.Buffer;

namespace DorraVel;

public class Scene
{
    private static Scene currentScene;

    private World world = null;
    private Entity root;

    public static Scene CurrentScene => Scene.currentScene;
    
    public Entity Root => root;

    public Entity MainCamera { get; set; }

    internal World NativeContext => world;

    public Scene()
    {
        world = World.Create();
        // The root has no parent link. Append reads its worldTransform when a NodeData tree is
        // attached directly to it.
        root = world.Create(new TagComponent("Root"), new TransformComponent());
    }

    /// <summary>
    /// Every entity starts with a TagComponent and a TransformComponent, which FindEntitiesStarts
    /// and Append read. Each entity begins as a child of the root until it is reparented.
    /// </summary>
    public Entity CreateEntity (string name)
    {
        TransformComponent transform = new TransformComponent();

        TagComponent tag = new TagComponent(name);

        Entity entity = world.Create(tag, transform);

        //by default all new entities are parented to the root
        root.AddRelationship<ParentOf>(entity);
        entity.AddRelationship<ChildOf>(root);

        return entity;
    }

    public Entity Append(NodeData node)
    {
        return Append(node, root);
    }


    /// <summary>
    /// Detaches the child from every current parent before attaching it to the new one, so the
    /// child ends with exactly one ChildOf link.
    /// </summary>
    public void MakeParent(Entity parent, Entity child)
    {

        //remove from parent
        // Walks a copy, since the loop removes from the relationships it reads.
        ref Relationship<ChildOf> childOfs = ref child.GetRelationships<ChildOf>();
        foreach (var childOf in childOfs.ToList())
        {
            childOf.Key.RemoveRelationship<ParentOf>(child);
            child.RemoveRelationship<ChildOf>(childOf.Key);
        }

        //then readd to the new parent
        parent.AddRelationship<ParentOf>(child);
        child.AddRelationship<ChildOf>(parent);
    }

    /// <summary>
    /// this.root is the scene root, while parent is the entity being appended to.
    /// </summary>
    private Entity Append(NodeData node, Entity parent)
    {
        //create node entity
        Entity nodeEntity = CreateEntity(node.Name);

        // worldTransform is the local transform composed with the parent's world transform as
        // stored right now. Parents must therefore be appended before their children, which the
        // recursion below ensures.
        ref TransformComponent nodeTransform = ref nodeEntity.Get<TransformComponent>();
        nodeTransform.localTransform = node.Transform;
        nodeTransform.worldTransform = node.Transform.Apply(parent.Get<TransformComponent>().worldTransform);

        //reparent
        this.root.RemoveRelationship<ParentOf>(nodeEntity);
        nodeEntity.RemoveRelationship<ChildOf>(this.root);

        parent.AddRelationship<ParentOf>(nodeEntity);
        nodeEntity.AddRelationship<ChildOf>(parent);


        //create meshs
        for (int i = 0; i < node.Meshes.Count; i++)
        {
            // Each mesh becomes its own child entity and takes Materials[i], so the NodeData needs
            // one material per mesh.
            Entity mesh = CreateEntity(node.Meshes[i].Name);

            MeshComponent meshComponent = new MeshComponent();
            // Components are structs stored in the world. The edits below go through the reference
            // from Get, because changing a local copy would not reach the stored component.
            mesh.Add(meshComponent);

            ref MeshComponent ptr = ref mesh.Get<MeshComponent>();
            ptr.VertexArray = MeshToVertexArray(node.Meshes[i]);
            ptr.Visible = true;

            MaterialComponent materialComponent = new MaterialComponent();
            mesh.Add(materialComponent);

            ref MaterialComponent ptmat = ref mesh.Get<MaterialComponent>();
            ptmat.Albedo = node.Materials[i].Albedo;
            ptmat.Metallic = node.Materials[i].Metallic;
            ptmat.Roughness = node.Materials[i].Roughness;
            ptmat.AO = node.Materials[i].AO;

            //reparent
            this.root.RemoveRelationship<ParentOf>(mesh);
            mesh.RemoveRelationship<ChildOf>(this.root);

            nodeEntity.AddRelationship<ParentOf>(mesh);
            mesh.AddRelationship<ChildOf>(nodeEntity);
        }

        //further child nodes
        for(int i = 0; i < node.Childern.Count; i++)
        {
            // nodeEntity is passed as the parent, and its worldTransform is already set above, so
            // children can compose with it.
            Append(node.Childern[i], nodeEntity);
        }

        return nodeEntity;
    }

    /// <summary>
    /// Sets Visible on this entity if it has a mesh, then on every descendant through ParentOf.
    /// Entities without a MeshComponent are passed through unchanged.
    /// </summary>
    public void SetVisible (Entity root, bool isVisible)
    {
        if (root.Has<MeshComponent>())
        {
            ref MeshComponent meshComponent = ref root.Get<MeshComponent>();
            meshComponent.Visible = isVisible;

        }

        if(root.HasRelationship<ParentOf>())
        {
            ref Relationship<ParentOf> children = ref root.GetRelationships<ParentOf>();

            foreach (var child in children)
            {
                SetVisible(child.Key, isVisible);
            }
        }
    }

    public List<Entity> FindEntitiesStartsWith(Entity root, string name)
    {
        List<Entity> entities = new List<Entity>();

        FindEntitiesStarts(root, name, entities);

        return entities;
    }

    /// <summary>
    /// Walks the tree in pre-order, so a match is added before its descendants. Every visited
    /// entity must carry a TagComponent. StartsWith with a string argument compares using the
    /// current culture.
    /// </summary>
    private void FindEntitiesStarts(Entity root, string name, List<Entity> entities)
    {
        var tg = root.Get<TagComponent>();
        if(tg.Name.StartsWith(name))
        {
            entities.Add(root);
        }

        if (root.HasRelationship<ParentOf>())
        {
            ref Relationship<ParentOf> children = ref root.GetRelationships<ParentOf>();

            foreach (var child in children)
            {
                FindEntitiesStarts(child.Key, name, entities);
            }
        }

    }

    public void Bind()
    {
        Scene.currentScene = this;
    }

    /// <summary>
    /// Uploads the vertex and index arrays as static buffers whose layout is two three-float
    /// attributes, position then normal, which must match the field order of VertexData. Byte sizes
    /// are element count times the marshalled size, so 36 uint indices give 144 bytes. The fixed
    /// blocks pin the arrays only while the buffers are built.
    /// </summary>
    private unsafe VertexArray MeshToVertexArray (MeshData data)
    {

        int vertexSize = System.Runtime.InteropServices.Marshal.SizeOf<VertexData>();
        int indicesSize = System.Runtime.InteropServices.Marshal.SizeOf<uint>();

        VertexArray vertexArray;

        BufferLayout layout = new BufferLayout(
        [
            new LayoutElement (Shader.DataType.Vector3f, "v_position"),
            new LayoutElement (Shader.DataType.Vector3f, "v_normal"),

        ]);

        fixed (void* ptr = data.Vertices)
        fixed (void* iptr = data.Indices)
        {
            VertexBuffer vertexBuffer = new VertexBuffer(ptr, (uint)(data.Vertices.Length * vertexSize), Buffer.Type.StaticDraw, layout);
            IndexBuffer indexBuffer = new IndexBuffer(iptr, (uint)(data.Indices.Length * indicesSize), Buffer.Type.StaticDraw);

            vertexArray = new VertexArray(Primitive.Triangle);
            vertexArray.AddVertexBuffer(vertexBuffer);
            vertexArray.SetIndexBuffer(indexBuffer);
        }


        return vertexArray;
    }
}
