using Silk.NET.OpenGLES;

namespace DorraVel.Renderer;

/// <summary>
/// Holds one GL API instance for the whole process. It is null until SetGPUContext runs.
/// </summary>
public static class GPUContext
{
    private static GL gl;

    public static GL GL => gl;

    public static void SetGPUContext(GL gl)
    {
        // Repeated calls are ignored once a context is stored.
        if (GPUContext.gl == null)
            GPUContext.gl = gl;
    }
}
