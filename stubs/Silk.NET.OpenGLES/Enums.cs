// Stand-in for the Silk.NET.OpenGLES package's enums: only the members DorraVel uses, each taking
// its value from the same member of Silk.NET.OpenGL.
using Gl = Silk.NET.OpenGL;

namespace Silk.NET.OpenGLES;

public enum BlendingFactor
{
    SrcAlpha = Gl.BlendingFactor.SrcAlpha,
    OneMinusSrcAlpha = Gl.BlendingFactor.OneMinusSrcAlpha,
}

public enum BufferTargetARB
{
    ArrayBuffer = Gl.BufferTargetARB.ArrayBuffer,
    ElementArrayBuffer = Gl.BufferTargetARB.ElementArrayBuffer,
    TransformFeedbackBuffer = Gl.BufferTargetARB.TransformFeedbackBuffer,
}

public enum BufferUsageARB
{
    StaticDraw = Gl.BufferUsageARB.StaticDraw,
    DynamicDraw = Gl.BufferUsageARB.DynamicDraw,
    StaticCopy = Gl.BufferUsageARB.StaticCopy,
    DynamicCopy = Gl.BufferUsageARB.DynamicCopy,
}

[Flags]
public enum ClearBufferMask
{
    ColorBufferBit = Gl.ClearBufferMask.ColorBufferBit,
    DepthBufferBit = Gl.ClearBufferMask.DepthBufferBit,
}

public enum DrawElementsType
{
    UnsignedInt = Gl.DrawElementsType.UnsignedInt,
}

public enum EnableCap
{
    Blend = Gl.EnableCap.Blend,
    DepthTest = Gl.EnableCap.DepthTest,
    RasterizerDiscard = Gl.EnableCap.RasterizerDiscard,
}

public enum GLEnum
{
    Nearest = Gl.GLEnum.Nearest,
    Linear = Gl.GLEnum.Linear,
    NearestMipmapNearest = Gl.GLEnum.NearestMipmapNearest,
    LinearMipmapNearest = Gl.GLEnum.LinearMipmapNearest,
    NearestMipmapLinear = Gl.GLEnum.NearestMipmapLinear,
    LinearMipmapLinear = Gl.GLEnum.LinearMipmapLinear,
    ClampToEdge = Gl.GLEnum.ClampToEdge,
    MirroredRepeat = Gl.GLEnum.MirroredRepeat,
    Repeat = Gl.GLEnum.Repeat,
    R32f = Gl.GLEnum.R32f,
    RG32f = Gl.GLEnum.RG32f,
    Rgb32f = Gl.GLEnum.Rgb32f,
    Rgba32f = Gl.GLEnum.Rgba32f,
    LinkStatus = Gl.GLEnum.LinkStatus,
    TransformFeedback = Gl.GLEnum.TransformFeedback,
    Triangles = Gl.GLEnum.Triangles,
}

public enum InternalFormat
{
    Rgba = Gl.InternalFormat.Rgba,
}

public enum PixelFormat
{
    Red = Gl.PixelFormat.Red,
    RG = Gl.PixelFormat.RG,
    Rgb = Gl.PixelFormat.Rgb,
    Rgba = Gl.PixelFormat.Rgba,
}

public enum PixelType
{
    UnsignedByte = Gl.PixelType.UnsignedByte,
    Float = Gl.PixelType.Float,
}

public enum PrimitiveType
{
    Points = Gl.PrimitiveType.Points,
}

public enum ShaderType
{
    FragmentShader = Gl.ShaderType.FragmentShader,
    VertexShader = Gl.ShaderType.VertexShader,
}

public enum TextureParameterName
{
    TextureMinFilter = Gl.TextureParameterName.TextureMinFilter,
    TextureMagFilter = Gl.TextureParameterName.TextureMagFilter,
    TextureWrapS = Gl.TextureParameterName.TextureWrapS,
    TextureWrapT = Gl.TextureParameterName.TextureWrapT,
    TextureWrapR = Gl.TextureParameterName.TextureWrapR,
    TextureBaseLevel = Gl.TextureParameterName.TextureBaseLevel,
    TextureMaxLevel = Gl.TextureParameterName.TextureMaxLevel,
}

public enum TextureTarget
{
    Texture2D = Gl.TextureTarget.Texture2D,
    TextureCubeMap = Gl.TextureTarget.TextureCubeMap,
    TextureCubeMapPositiveX = Gl.TextureTarget.TextureCubeMapPositiveX,
}

public enum TextureUnit
{
    Texture0 = Gl.TextureUnit.Texture0,
}

public enum TransformFeedbackBufferMode
{
    InterleavedAttribs = Gl.TransformFeedbackBufferMode.InterleavedAttribs,
}

public enum VertexAttribPointerType
{
    Int = Gl.VertexAttribPointerType.Int,
    Float = Gl.VertexAttribPointerType.Float,
}
