/*
 * Collects vertex and index bytes on the CPU in pinned arrays, then uploads and draws them with
 * one draw call. Begin resets the write pointers and counters; callers check HasSpace, add a
 * texture, then call AddVertices and AddIndices; Flush (or End) uploads through SendToGPU, binds
 * the collected texture slots, draws and calls Begin again. Sizes are tracked in bytes: each index
 * is 4 bytes and each vertex is vertexStride bytes. Statistics add up across flushes until
 * ResetStatistics clears them.
 */
namespace DorraVel.Renderer;

public unsafe class Batch
{
    private static uint maxTextureSlots = 32;

    private VertexBuffer vertexBuffer;
    private IndexBuffer indexBuffer;
    private VertexArray vertexArray;
    private float[] vertices;
    private uint[] indices;
    private byte* vertexPtr;
    private byte* indexPtr;
    private uint vertexSize;
    private uint indexSize;
    private uint maxVertexSize;
    private uint maxIndexSize;
    private uint vertexStride;
    private Texture[] texturesSlots;
    private uint currentTextureSlot;
    private Shader shader;
    private BatchStatistics statistics;

    public Batch(uint vertexCount, uint indexCount, BufferLayout bufferLayout, Primitive primitive)
    {
        vertexStride = bufferLayout.GetStride();
        // Capacity in bytes, not vertices: 100 vertices at a 36-byte stride give 3600 bytes.
        maxVertexSize = vertexCount * vertexStride;
        // Indices are uint, 4 bytes each, so 150 indices give 600 bytes.
        maxIndexSize = indexCount * 4;

        vertexBuffer = new VertexBuffer(vertexCount * vertexStride, Buffer.Type.DynamicDraw, bufferLayout);
        vertexArray = new VertexArray(primitive);
        vertexArray.AddVertexBuffer(vertexBuffer);

        // With an index count of zero, no index buffer or index array is created, and Draw counts
        // vertices instead of indices.
        if (indexCount != 0)
        {
            indexBuffer = new IndexBuffer(indexCount * 4, Buffer.Type.DynamicDraw);
            vertexArray.SetIndexBuffer(indexBuffer);
            indices = GC.AllocateArray<uint>((int)indexCount, pinned: true);
        }

        // Sized in floats, which assumes a stride that is a multiple of 4 bytes. A 36-byte stride
        // with 100 vertices gives 900 floats. Pinned, so the pointers Begin keeps stay valid.
        vertices = GC.AllocateArray<float>((int)(vertexCount * (vertexStride / 4)), pinned: true);
        texturesSlots = new Texture[16];
    }

    /// <summary>
    /// maxIndexSize stays 0 here, so HasIndexSpace and HasSpace reject any positive index size.
    /// </summary>
    public Batch(uint vertexCount, BufferLayout bufferLayout, Primitive primitive)
    {
        vertexStride = bufferLayout.GetStride();
        maxVertexSize = vertexCount * vertexStride;

        vertexBuffer = new VertexBuffer(vertexCount * vertexStride, Buffer.Type.DynamicDraw, bufferLayout);
        vertexArray = new VertexArray(primitive);
        vertexArray.AddVertexBuffer(vertexBuffer);

        vertices = GC.AllocateArray<float>((int)(vertexCount * (vertexStride / 4)), pinned: true);
        texturesSlots = new Texture[16];
    }

    ~Batch()
    {
    }

    /// <summary>
    /// The pointers are kept after the fixed blocks end. They stay valid because the arrays are
    /// allocated pinned.
    /// </summary>
    public void Begin()
    {
        fixed (void* vertices = this.vertices)
        {
            vertexPtr = (byte*)vertices;
        }

        fixed (void* indices = this.indices)
        {
            indexPtr = (byte*)indices;
        }

        // Both sizes are byte counts from the start of the arrays, so after this reset the next
        // Add overwrites the previous batch's data.
        vertexSize = 0;
        indexSize = 0;
        currentTextureSlot = 0;
    }

    public void End()
    {
        Flush();
    }

    public void Draw()
    {
        shader?.Bind();
        // With an index buffer the count is indexSize / 4 (600 bytes give 150 indices); without
        // one it is vertexSize / vertexStride (720 bytes at stride 36 give 20 vertices).
        RendererCommand.Draw(vertexArray, vertexArray.HasIndexBuffer() ? indexSize / 4 : vertexSize / vertexStride);
    }

    public void SendToGPU()
    {
        vertexArray.Bind();
        // Indices are uploaded only when some were added, and only the filled part of the array.
        if (indexSize != 0)
        {
            fixed (void* indices = this.indices)
            {
                indexBuffer?.SetData(indices, indexSize);
            }
        }

        fixed (void* vertices = this.vertices)
        {
            // Only the first vertexSize bytes are uploaded, not the full capacity.
            vertexBuffer.SetData(vertices, vertexSize);
        }
    }

    public void Flush()
    {
        SendToGPU();

        // Slot i is bound to texture unit i, which matches the sampler indices that SetShader
        // writes.
        for (uint i = 0; i < currentTextureSlot; i++)
        {
            texturesSlots[i].Bind(i);
        }

        Draw();
        // Begin starts the batch over so it can be refilled; the statistics are not reset.
        Begin();

        statistics.DrawCalls++;
    }

    public uint GetIndexOffset()
    {
        // The number of vertices already written, which new indices must be offset by: after 720
        // bytes at stride 36 the next quad's indices start at 20.
        return vertexSize / vertexStride;
    }

    public bool HasVertexSpace(uint size)
    {
        return vertexSize + size <= maxVertexSize;
    }

    public bool HasIndexSpace(uint size)
    {
        return indexSize + size <= maxIndexSize;
    }

    public bool HasSpace(uint vertexSize, uint indexSize)
    {
        return (this.vertexSize + vertexSize) <= maxVertexSize && (this.indexSize + indexSize <= maxIndexSize);
    }

    public void AddVertices(void* data, uint size)
    {
        // Nothing here checks the remaining space, so callers must check HasVertexSpace first.
        // Each call counts as one object in the statistics.
        System.Buffer.MemoryCopy(data, vertexPtr, maxVertexSize, size);
        vertexPtr += size;
        vertexSize += size;

        statistics.ObjectCount++;
        statistics.VertexCount += size / vertexStride;
    }

    public void AddIndices(void* data, uint size)
    {
        System.Buffer.MemoryCopy(data, indexPtr, maxIndexSize, size);
        indexPtr += size;
        indexSize += size;

        // Counts indices, at 4 bytes each.
        statistics.IndexCount += size / 4;
    }

    private int FindTexture(Texture texture)
    {
        // Textures are matched by GPU ID, and only among the slots used since the last Begin.
        for (int i = 0; i < currentTextureSlot; i++)
        {
            if (texturesSlots[i].GetID() == texture.GetID())
                return i;
        }

        return -1;
    }

    /// <summary>
    /// A texture whose ID is already present reuses its slot. Otherwise it takes the next one; when
    /// all 16 are in use the batch is flushed first, so callers add a texture before its vertices.
    /// </summary>
    public int AddTexture(Texture texture)
    {
        int textureIndex = FindTexture(texture);

        if (textureIndex == -1)
        {
            // Flush ends in Begin, which sets currentTextureSlot back to 0, so the new texture
            // then lands in slot 0.
            if (currentTextureSlot == texturesSlots.Length)
                Flush();
            texturesSlots[currentTextureSlot++] = texture;
            return (int)(currentTextureSlot - 1);
        }

        return textureIndex;
    }

    public void SetShader(Shader shader)
    {
        this.shader = shader;

        // Fills 0..31 so that sampler uf_textures[i] reads texture unit i. The shader is bound
        // first because uniforms are set on the bound program.
        int[] textureIDS = new int[maxTextureSlots];
        for (uint i = 0; i < maxTextureSlots; i++)
        {
            textureIDS[i] = (int)i;
        }

        shader.Bind();
        shader.SetIntArray("uf_textures", textureIDS, maxTextureSlots);
    }

    public void ResetStatistics()
    {
        statistics.DrawCalls = 0;
        statistics.ObjectCount = 0;
        statistics.VertexCount = 0;
        statistics.IndexCount = 0;
    }

    public BatchStatistics GetStatistics()
    {
        return statistics;
    }
}
