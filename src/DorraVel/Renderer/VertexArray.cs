/*
 * Wraps a GL vertex array object that records how each added vertex buffer's layout maps onto
 * shader attribute locations, together with an optional index buffer, the primitive type and a
 * vertex count for drawing. AddVertexBuffer reads the buffer's layout, so the layout must be set
 * before the buffer is added. Attribute locations are handed out in sequence across all buffers,
 * so the order of the calls fixes the locations the shader must declare. The instance also holds
 * references to its buffers, which keeps them alive as long as it is alive.
 */
using Silk.NET.OpenGLES;

namespace DorraVel.Renderer
{
    public class VertexArray
    {
        uint vao;
        uint count;
        /// <summary>
        /// Next free attribute location; it is shared by all added buffers and is not reset per
        /// buffer.
        /// </summary>
        uint vertexBufferIndex;

        Primitive primitive;

        /// <summary>
        /// Keeps the buffers reachable while this array is, so their finalizers do not delete GL
        /// buffers the array still reads from.
        /// </summary>
        List<VertexBuffer> vertexBuffers;
        IndexBuffer indexBuffer;

        public VertexArray(Primitive primitive)
        {
            uint[] ids = new uint[1];
            GPUContext.GL.GenVertexArrays(1, ids);

            vao = ids[0];
            this.primitive = primitive;
            vertexBuffers = new();
            count = 0;
            vertexBufferIndex = 0;
        }

        ~VertexArray()
        {
            uint[] ids = [vao];
            GPUContext.Delete(gl => gl.DeleteVertexArrays(1, ids));
        }

        public void Bind()
        {
            GPUContext.GL.BindVertexArray(vao);
        }

        public void Unbind()
        {
            GPUContext.GL.BindVertexArray(0);
        }

        public unsafe void AddVertexBuffer(VertexBuffer vertexBuffer)
        {
            // The VAO must be bound first, with the buffer bound as ARRAY_BUFFER, because
            // VertexAttribPointer records the currently bound array buffer into the VAO's
            // attribute.
            GPUContext.GL.BindVertexArray(vao);
            vertexBuffer.Bind();
            BufferLayout layout = vertexBuffer.GetLayout();

            // Example: a Vector3f position followed by a Vector2f coordinate take locations 0 and
            // 1; a second buffer holding one Matrix4f then takes locations 2 through 5.
            foreach (var element in layout.Elements())
            {
                switch (element.Type)
                {
                    case Shader.DataType.Float:
                    case Shader.DataType.Vector2f:
                    case Shader.DataType.Vector3f:
                    case Shader.DataType.Vector4f:
                        {
                            GPUContext.GL.EnableVertexAttribArray(vertexBufferIndex);
                            // Offset is the element's byte offset within one vertex, passed as a
                            // pointer-typed value, as GL expects when a buffer is bound.
                            void* offset = (void*)element.Offset;

                            GPUContext.GL.VertexAttribPointer(vertexBufferIndex,
                                element.GetComponentCount(),
                                ShaderTypeToOpenGLType(element.Type),
                                element.Normalized,
                                layout.GetStride(),
                                offset);
                            vertexBufferIndex++;
                            break;
                        }
                    case Shader.DataType.Int:
                    case Shader.DataType.Vector2i:
                    case Shader.DataType.Vector3i:
                    case Shader.DataType.Vector4i:
                    case Shader.DataType.Bool:
                        {
                            GPUContext.GL.EnableVertexAttribArray(vertexBufferIndex);
                            void* offset = (void*)element.Offset;

                            GPUContext.GL.VertexAttribIPointer(vertexBufferIndex,
                                element.GetComponentCount(),
                                ShaderTypeToOpenGLType(element.Type),
                                layout.GetStride(),
                                offset);
                            vertexBufferIndex++;
                            break;
                        }
                    case Shader.DataType.Matrix3f:
                    case Shader.DataType.Matrix4f:
                        {
                            // The component count serves as both the number of columns and the
                            // size of each one, so a count of 4 gives four vec4 attributes at byte
                            // offsets +0, +16, +32 and +48 from the element's start.
                            int components = element.GetComponentCount();

                            for (int i = 0; i < components; i++)
                            {
                                GPUContext.GL.EnableVertexAttribArray(vertexBufferIndex);
                                void* offset = (void*)(element.Offset + sizeof(float) * components * i);

                                GPUContext.GL.VertexAttribPointer(vertexBufferIndex,
                                    components,
                                    ShaderTypeToOpenGLType(element.Type),
                                    element.Normalized,
                                    layout.GetStride(),
                                    offset);
                                // A divisor of 1 advances these attributes once per instance
                                // instead of once per vertex, so matrix elements act as
                                // per-instance data.
                                GPUContext.GL.VertexAttribDivisor(vertexBufferIndex, 1);
                                vertexBufferIndex++;
                            }
                            break;
                        }
                    // An unknown type takes no attribute location, so the next element gets the
                    // location this one would have had.
                    default:
                        System.Diagnostics.Debug.WriteLine(false, "Shader.DataType não conhecido!");
                        break;
                }
            }
            // The count comes from the most recently added buffer only: 96 bytes at a 24-byte
            // stride give 4 vertices, and a stride of 0 throws DivideByZeroException.
            count = vertexBuffer.GetSize() / layout.GetStride();
            vertexBuffers.Add(vertexBuffer);

        }

        public void SetIndexBuffer(IndexBuffer indexBuffer)
        {
            // The element array binding is part of VAO state, so binding the index buffer while
            // this VAO is bound stores it there for later draws.
            GPUContext.GL.BindVertexArray(vao);
            indexBuffer.Bind();
            this.indexBuffer = indexBuffer;
        }

        public bool HasIndexBuffer()
        {
            // Null until SetIndexBuffer has been called.
            return indexBuffer != null;
        }

        public IndexBuffer GetIndexBuffer()
        {
            return indexBuffer;
        }

        public VertexBuffer GetVertexBuffer(int index)
        {
            return vertexBuffers[index];
        }

        public uint GetCount()
        {
            return count;
        }

        public Primitive GetPrimitive()
        {
            return primitive;
        }

        private VertexAttribPointerType ShaderTypeToOpenGLType(Shader.DataType type)
        {
            switch (type)
            {
                case Shader.DataType.Float: return VertexAttribPointerType.Float;
                case Shader.DataType.Vector2f: return VertexAttribPointerType.Float;
                case Shader.DataType.Vector3f: return VertexAttribPointerType.Float;
                case Shader.DataType.Vector4f: return VertexAttribPointerType.Float;
                case Shader.DataType.Matrix3f: return VertexAttribPointerType.Float;
                case Shader.DataType.Matrix4f: return VertexAttribPointerType.Float;
                case Shader.DataType.Int: return VertexAttribPointerType.Int;
                case Shader.DataType.Vector2i: return VertexAttribPointerType.Int;
                case Shader.DataType.Vector3i: return VertexAttribPointerType.Int;
                case Shader.DataType.Vector4i: return VertexAttribPointerType.Int;
                case Shader.DataType.Bool: return VertexAttribPointerType.Int;
            }

            // Reached only for None or an unlisted value; debug builds stop at the assert, and
            // release builds return 0.
            System.Diagnostics.Debug.Assert(false, "Shader::DataType não conhecido!");
            return 0;
        }
    }
}
