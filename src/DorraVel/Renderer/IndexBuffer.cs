/*
 * Owns a GL buffer object holding 32-bit unsigned indices. A constructor allocates its storage,
 * either filled or left empty, with a usage hint looked up in Buffer.BufferType. SetData
 * overwrites that storage from the start, Bind attaches it to the element-array target for indexed
 * draws, and the finalizer passes deletion of the handle to GPUContext.Delete.
 */
using Silk.NET.OpenGLES;

namespace DorraVel.Renderer;

public class IndexBuffer
{
    public unsafe IndexBuffer(void* indices, uint size, Buffer.Type type)
    {
        this.ibo = GPUContext.GL.GenBuffer();
        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, ibo);
        GPUContext.GL.BufferData(BufferTargetARB.ArrayBuffer, size, indices, Buffer.BufferType[(int)type]);
        // The count is in indices, not bytes: 24 bytes give 6, and a size that is not a multiple
        // of four is truncated.
        this.count = size / sizeof(uint);
    }

    public unsafe IndexBuffer(uint size, Buffer.Type type)
    {
        this.ibo = GPUContext.GL.GenBuffer();
        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, ibo);
        // A null source reserves size bytes without contents for SetData to fill later.
        GPUContext.GL.BufferData(BufferTargetARB.ArrayBuffer, size, null, Buffer.BufferType[(int)type]);
        this.count = size / sizeof(uint);
    }

    ~IndexBuffer()
    {
        // Copied to a local so the lambda captures the handle value rather than the object being
        // finalized.
        uint ibo = this.ibo;
        GPUContext.Delete(gl => gl.DeleteBuffers(1, [ibo]));
    }

    public void Bind()
    {
        GPUContext.GL.BindBuffer(BufferTargetARB.ElementArrayBuffer, ibo);
    }

    public void Unbind()
    {
        GPUContext.GL.BindBuffer(BufferTargetARB.ElementArrayBuffer, 0);
    }

    public uint GetCount()
    {
        return count;
    }

    public unsafe void SetData(void* data, uint size)
    {
        if (size == 0)
        {
            // An empty upload only zeroes the count and leaves the old bytes in place;
            // RendererCommand.Draw returns early on a count of 0.
            this.count = 0;
            return;
        }

        GPUContext.GL.BindBuffer(BufferTargetARB.ElementArrayBuffer, ibo);
        // Writes from offset 0 into the storage allocated at construction, so size must not exceed
        // that allocation; OpenGL rejects a write past the end.
        GPUContext.GL.BufferSubData(BufferTargetARB.ElementArrayBuffer, 0, size, data);
        this.count = size / sizeof(uint);
    }

    private uint ibo;
    private uint count;
}
