/*
 * Owns one GL array buffer of fixed byte size, together with the layout that VertexArray reads to
 * set up attributes. Storage is allocated once in the constructor, with or without initial data,
 * and SetData later overwrites parts of it in place.
 */
using Silk.NET.OpenGLES;

namespace DorraVel.Renderer
{
    public class VertexBuffer
    {
        uint vbo;
        uint size;
        BufferLayout layout;

        public unsafe VertexBuffer(void* vertices, uint size, Buffer.Type type, BufferLayout layout)
        {
            uint[] ids = new uint[1];
            GPUContext.GL.GenBuffers(1, ids);

            vbo = ids[0];
            GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
            // The size is in bytes, and Buffer.Type indexes Buffer.BufferType to select the usage
            // argument passed to BufferData.
            GPUContext.GL.BufferData(BufferTargetARB.ArrayBuffer, size, vertices, Buffer.BufferType[(int)type]);

            this.size = size;
            this.layout = layout;
        }

        public unsafe VertexBuffer(uint size, Buffer.Type type, BufferLayout layout)
        {
            uint[] ids = new uint[1];
            GPUContext.GL.GenBuffers(1, ids);

            vbo = ids[0];
            GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
            // A null pointer allocates size bytes with undefined contents, which SetData fills
            // later.
            GPUContext.GL.BufferData(BufferTargetARB.ArrayBuffer, size, null, Buffer.BufferType[(int)type]);

            this.size = size;
            this.layout = layout;
        }

        /// <summary>
        /// Deleted on the render thread, since the finalizer thread has no current GL context.
        /// </summary>
        ~VertexBuffer()
        {
            uint[] ids = [vbo];
            GPUContext.Delete(gl => gl.DeleteBuffers(1, ids));
        }

        public void Bind()
        {
            GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
        }

        public void Unbind()
        {
            GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, 0);
        }

        public void SetLayout(BufferLayout layout)
        {
            // A VertexArray reads the layout only when the buffer is added, so changing it
            // afterwards does not alter attributes that array has already recorded.
            this.layout = layout;
        }

        public uint GetID()
        {
            return vbo;
        }

        public BufferLayout GetLayout()
        {
            return layout;
        }

        public uint GetSize()
        {
            // The size given at construction; SetData never changes it.
            return size;
        }

        public unsafe void SetData(void* data, uint size)
        {
            // A zero-byte update is skipped. Writes start at byte 0 and must fit within the
            // allocated size, or GL rejects them with an error.
            if (size == 0)
                return;
            GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
            GPUContext.GL.BufferSubData(BufferTargetARB.ArrayBuffer, 0, size, data);

        }

        /// <summary>
        /// This write starts at offset bytes, so offset plus size must not exceed the allocation;
        /// for example, 16 bytes at offset 32 in a 64-byte buffer update bytes 32 through 47.
        /// </summary>
        public unsafe void SetData(void* data, uint size, int offset)
        {
            GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
            GPUContext.GL.BufferSubData(BufferTargetARB.ArrayBuffer, offset, size, data);
        }

    }
}
