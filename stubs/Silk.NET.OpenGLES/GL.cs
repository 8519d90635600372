// Stand-in for the Silk.NET.OpenGLES package, which this machine's NuGet feed does not serve: the
// GL class and the enums that DorraVel calls, each call handed on to Silk.NET.OpenGL's GL.
using System.Drawing;
using Silk.NET.OpenGL;
using Gl = Silk.NET.OpenGL;

namespace Silk.NET.OpenGLES;

/// <summary>
/// Only the calls listed here exist, unlike the Silk.NET.OpenGLES GL, which has many more members
/// and overloads. No enums are declared in this namespace, so the enum names in these signatures
/// resolve to Silk.NET.OpenGL's through the using above. Every cast to the Gl alias is therefore to
/// the same type, GetError hands back desktop GLEnum values, and callers pass desktop enums where
/// the real package takes its own.
/// </summary>
public unsafe class GL
{
    private readonly Gl.GL gl;

    private GL(Gl.GL gl) => this.gl = gl;

    public static GL GetApi(Func<string, nint> getProcAddress) => new(Gl.GL.GetApi(getProcAddress));

    public void ActiveTexture(TextureUnit texture) => gl.ActiveTexture((Gl.TextureUnit)texture);
    public void AttachShader(uint program, uint shader) => gl.AttachShader(program, shader);
    public void BeginTransformFeedback(PrimitiveType mode) => gl.BeginTransformFeedback((Gl.PrimitiveType)mode);
    public void BindBuffer(BufferTargetARB target, uint buffer) => gl.BindBuffer((Gl.BufferTargetARB)target, buffer);
    public void BindBufferBase(BufferTargetARB target, uint index, uint buffer) => gl.BindBufferBase((Gl.BufferTargetARB)target, index, buffer);
    public void BindTexture(TextureTarget target, uint texture) => gl.BindTexture((Gl.TextureTarget)target, texture);
    public void BindTransformFeedback(GLEnum target, uint id) => gl.BindTransformFeedback((Gl.GLEnum)target, id);
    public void BindVertexArray(uint array) => gl.BindVertexArray(array);
    public void BlendFunc(BlendingFactor sfactor, BlendingFactor dfactor) => gl.BlendFunc((Gl.BlendingFactor)sfactor, (Gl.BlendingFactor)dfactor);
    public void BufferData(BufferTargetARB target, uint size, void* data, BufferUsageARB usage) => gl.BufferData((Gl.BufferTargetARB)target, size, data, (Gl.BufferUsageARB)usage);
    public void BufferSubData(BufferTargetARB target, int offset, uint size, void* data) => gl.BufferSubData((Gl.BufferTargetARB)target, offset, size, data);
    public void Clear(ClearBufferMask mask) => gl.Clear((Gl.ClearBufferMask)mask);
    public void ClearColor(Color color) => gl.ClearColor(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
    public void CompileShader(uint shader) => gl.CompileShader(shader);
    public uint CreateProgram() => gl.CreateProgram();
    public uint CreateShader(ShaderType type) => gl.CreateShader((Gl.ShaderType)type);
    public void DeleteBuffers(uint n, uint[] buffers) => gl.DeleteBuffers(n, (ReadOnlySpan<uint>)buffers);
    public void DeleteProgram(uint program) => gl.DeleteProgram(program);
    public void DeleteShader(uint shader) => gl.DeleteShader(shader);
    public void DeleteQueries(uint n, uint[] ids) => gl.DeleteQueries(n, (ReadOnlySpan<uint>)ids);
    public void DeleteTransformFeedbacks(uint n, uint[] ids) => gl.DeleteTransformFeedbacks(n, (ReadOnlySpan<uint>)ids);
    public void DeleteTextures(uint n, uint[] textures) => gl.DeleteTextures(n, (ReadOnlySpan<uint>)textures);
    public void DeleteVertexArrays(uint n, uint[] arrays) => gl.DeleteVertexArrays(n, (ReadOnlySpan<uint>)arrays);
    public void DetachShader(uint program, uint shader) => gl.DetachShader(program, shader);
    public void Disable(EnableCap cap) => gl.Disable((Gl.EnableCap)cap);
    public void DrawArrays(PrimitiveType mode, int first, uint count) => gl.DrawArrays((Gl.PrimitiveType)mode, first, count);
    public void DrawArrays(GLEnum mode, int first, uint count) => gl.DrawArrays((Gl.PrimitiveType)mode, first, count);
    public void DrawElements(PrimitiveType mode, uint count, DrawElementsType type, void* indices) => gl.DrawElements((Gl.PrimitiveType)mode, count, (Gl.DrawElementsType)type, indices);
    public void Enable(EnableCap cap) => gl.Enable((Gl.EnableCap)cap);
    public void EnableVertexAttribArray(uint index) => gl.EnableVertexAttribArray(index);
    public void EndTransformFeedback() => gl.EndTransformFeedback();
    public void Flush() => gl.Flush();
    public uint GenBuffer() => gl.GenBuffer();
    public void GenBuffers(uint n, uint[] buffers) => gl.GenBuffers(n, buffers.AsSpan());
    public void GenQueries(uint n, uint[] ids) => gl.GenQueries(n, ids.AsSpan());
    public void GenTextures(uint n, uint[] textures) => gl.GenTextures(n, textures.AsSpan());
    public void GenTransformFeedbacks(uint n, uint[] ids) => gl.GenTransformFeedbacks(n, ids.AsSpan());
    public void GenVertexArrays(uint n, uint[] arrays) => gl.GenVertexArrays(n, arrays.AsSpan());
    public void GenerateMipmap(TextureTarget target) => gl.GenerateMipmap((Gl.TextureTarget)target);
    public GLEnum GetError() => (GLEnum)gl.GetError();
    public void GetProgram(uint program, GLEnum pname, out int value) => gl.GetProgram(program, (Gl.GLEnum)pname, out value);
    public string GetProgramInfoLog(uint program) => gl.GetProgramInfoLog(program);
    public string GetShaderInfoLog(uint shader) => gl.GetShaderInfoLog(shader);
    public int GetUniformLocation(uint program, string name) => gl.GetUniformLocation(program, name);
    public bool IsEnabled(EnableCap cap) => gl.IsEnabled((Gl.EnableCap)cap);
    public void LineWidth(float width) => gl.LineWidth(width);
    public void LinkProgram(uint program) => gl.LinkProgram(program);
    public void ShaderSource(uint shader, string source) => gl.ShaderSource(shader, source);
    public void TexImage2D(TextureTarget target, int level, int internalformat, uint width, uint height, int border, PixelFormat format, PixelType type, void* pixels) =>
        gl.TexImage2D((Gl.TextureTarget)target, level, internalformat, width, height, border, (Gl.PixelFormat)format, (Gl.PixelType)type, pixels);
    public void TexParameter(TextureTarget target, TextureParameterName pname, int param) => gl.TexParameter((Gl.TextureTarget)target, (Gl.TextureParameterName)pname, param);
    public void TexSubImage2D(TextureTarget target, int level, int xoffset, int yoffset, uint width, uint height, PixelFormat format, PixelType type, void* pixels) =>
        gl.TexSubImage2D((Gl.TextureTarget)target, level, xoffset, yoffset, width, height, (Gl.PixelFormat)format, (Gl.PixelType)type, pixels);
    public void TransformFeedbackVaryings(uint program, uint count, string[] varyings, TransformFeedbackBufferMode bufferMode) =>
        gl.TransformFeedbackVaryings(program, count, varyings, (Gl.TransformFeedbackBufferMode)bufferMode);
    public void Uniform1(int location, int v0) => gl.Uniform1(location, v0);
    public void Uniform1(int location, uint v0) => gl.Uniform1(location, v0);
    public void Uniform1(int location, float v0) => gl.Uniform1(location, v0);
    public void Uniform2(int location, float v0, float v1) => gl.Uniform2(location, v0, v1);
    public void Uniform3(int location, float v0, float v1, float v2) => gl.Uniform3(location, v0, v1, v2);
    public void Uniform4(int location, float v0, float v1, float v2, float v3) => gl.Uniform4(location, v0, v1, v2, v3);
    public void UniformMatrix4(int location, uint count, bool transpose, float* value) => gl.UniformMatrix4(location, count, transpose, value);
    public void UseProgram(uint program) => gl.UseProgram(program);
    public void VertexAttribDivisor(uint index, uint divisor) => gl.VertexAttribDivisor(index, divisor);
    public void VertexAttribIPointer(uint index, int size, VertexAttribPointerType type, uint stride, void* pointer) =>
        gl.VertexAttribIPointer(index, size, (Gl.VertexAttribIType)type, stride, pointer);
    public void VertexAttribPointer(uint index, int size, VertexAttribPointerType type, bool normalized, uint stride, void* pointer) =>
        gl.VertexAttribPointer(index, size, (Gl.VertexAttribPointerType)type, normalized, stride, pointer);
    public void Viewport(Rectangle rectangle) => gl.Viewport(rectangle.X, rectangle.Y, (uint)rectangle.Width, (uint)rectangle.Height);
}
