/*
 * Compiles a vertex and fragment shader pair into a GL program, optionally registering
 * transform-feedback outputs before linking, and sets uniforms on that program by name. Every GL
 * call goes through the shared GPUContext.GL, so construction and all setters must run on the
 * thread that owns that context. Bind must come before the setters, because glUniform writes to
 * the program currently in use. The compiled shader objects are deleted once the program is linked
 * or when any step fails, so the program id is the only GL object the instance keeps.
 */
using System.Numerics;
using Silk.NET.Core.Contexts;
using Silk.NET.Core;
using Silk.NET.Core.Native;

using Silk.NET.OpenGLES;

namespace DorraVel.Renderer
{
    public class Shader
    {
        /// <summary>
        /// Element types that a buffer layout can declare; VertexArray uses them to choose float,
        /// integer or per-instance matrix attribute setup.
        /// </summary>
        public enum DataType
        {
            None,
            Float,
            Vector2f,
            Vector3f,
            Vector4f,
            Int,
            Vector2i,
            Vector3i,
            Vector4i,
            Matrix3f,
            Matrix4f,
            Bool
        };

        private uint spo;

        public Shader(string vertexShaderSource, string fragmentShaderSource) : this(vertexShaderSource, fragmentShaderSource, new List<string>()) { }
        public Shader(string vertexShaderSource, string fragmentShaderSource, List<string> outVariables)
        {
            uint vertexShader = LoadShader(ShaderType.VertexShader, vertexShaderSource);
            uint fragmentShader;
            try
            {
                // If the fragment stage fails, the already compiled vertex shader is deleted
                // before the exception propagates.
                fragmentShader = LoadShader(ShaderType.FragmentShader, fragmentShaderSource);
            }
            catch
            {
                GPUContext.GL.DeleteShader(vertexShader);
                throw;
            }

            spo = GPUContext.GL.CreateProgram();
            GPUContext.GL.AttachShader(spo, vertexShader);
            GPUContext.GL.AttachShader(spo, fragmentShader);
            // GL applies transform-feedback varyings only at the next link, so this call must come
            // before LinkProgram. The named outputs are captured interleaved into a single buffer.
            if (outVariables.Count > 0)
                GPUContext.GL.TransformFeedbackVaryings(spo, (uint)outVariables.Count, outVariables.ToArray(), TransformFeedbackBufferMode.InterleavedAttribs);
            GPUContext.GL.LinkProgram(spo);

            // A zero link status throws with the program info log after deleting the compiled
            // shaders; the finalizer deletes the program.
            GPUContext.GL.GetProgram(spo, GLEnum.LinkStatus, out int success);
            if (success == 0)
            {
                string log = GPUContext.GL.GetProgramInfoLog(spo);
                GPUContext.GL.DeleteShader(vertexShader);
                GPUContext.GL.DeleteShader(fragmentShader);
                throw new Exception("Program failed to link with error: " + log);
            }

            // The linked program keeps its own binary, so the shader objects can be detached and
            // deleted right away.
            GPUContext.GL.DetachShader(spo, vertexShader);
            GPUContext.GL.DetachShader(spo, fragmentShader);
            GPUContext.GL.DeleteShader(vertexShader);
            GPUContext.GL.DeleteShader(fragmentShader);
        }

        /// <summary>
        /// The deletion is handed to the render thread, since the finalizer thread has no current
        /// GL context.
        /// </summary>
        ~Shader()
        {
            // Copying the id into a local lets the queued lambda capture only the number, not the
            // instance being finalized.
            uint spo = this.spo;
            GPUContext.Delete(gl => gl.DeleteProgram(spo));
        }

        public void Bind()
        {
            GPUContext.GL.UseProgram(spo);
        }

        public void Unbind()
        {
            GPUContext.GL.UseProgram(0);
        }

        public void SetBoolean(string name, bool value)
        {
            // GLSL booleans are set through the integer uniform call as 1 or 0. Each setter looks
            // up the location by name on every call. A name the linker dropped gives location -1,
            // and GL silently ignores uniform calls at that location.
            GPUContext.GL.Uniform1(GPUContext.GL.GetUniformLocation(spo, name), value ? 1 : 0);
        }

        public void SetInteger(string name, int value)
        {
            GPUContext.GL.Uniform1(GPUContext.GL.GetUniformLocation(spo, name), value);
        }

        public void SetUnsignedInteger(string name, uint value)
        {
            GPUContext.GL.Uniform1(GPUContext.GL.GetUniformLocation(spo, name), value);
        }

        public void SetFloat(string name, float value)
        {
            GPUContext.GL.Uniform1(GPUContext.GL.GetUniformLocation(spo, name), value);
        }

        public void SetVector2f(string name, Vector2 value)
        {
            GPUContext.GL.Uniform2(GPUContext.GL.GetUniformLocation(spo, name), value.X, value.Y);
        }

        public void SetVector3f(string name, Vector3 value)
        {
            GPUContext.GL.Uniform3(GPUContext.GL.GetUniformLocation(spo, name), value.X, value.Y, value.Z);
        }

        public void SetVector4f(string name, Vector4 value)
        {
            GPUContext.GL.Uniform4(GPUContext.GL.GetUniformLocation(spo, name), value.X, value.Y, value.Z, value.W);
        }

        public unsafe void SetMatrix4f(string name, Matrix4x4 value)
        {
            // The 16 floats are passed in memory order M11, M12 … M44 with transpose false, and GL
            // reads them column by column, so each row of the Matrix4x4 becomes a column of the
            // GLSL mat4.
            GPUContext.GL.UniformMatrix4(GPUContext.GL.GetUniformLocation(spo, name), 1, false, (float*)&value);
        }

        public void SetIntArray(string name, int[] values, uint count)
        {
            // Each element is set through its own indexed name: for example, name "weights" with
            // {3, 5} sets "weights[0]" to 3 and "weights[1]" to 5.
            for (int i = 0; i < values.Length; i++)
            {
                SetInteger($"{name}[{i}]", values[i]);
            }
        }

        private uint LoadShader(ShaderType type, string src)
        {
            uint shader = GPUContext.GL.CreateShader(type);
            GPUContext.GL.ShaderSource(shader, src);
            GPUContext.GL.CompileShader(shader);

            // Success is judged from the info log, not the compile status: any non-blank log
            // throws after the shader object is deleted.
            string log = GPUContext.GL.GetShaderInfoLog(shader);
            if (!string.IsNullOrWhiteSpace(log))
            {
                GPUContext.GL.DeleteShader(shader);
                throw new Exception($"Error compiling shader of type {type}, failed with error {log}");
            }

            return shader;
        }
    }
}
