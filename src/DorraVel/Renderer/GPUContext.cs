using System.Collections.Concurrent;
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

    /// <summary>
    /// Deletions asked for by finalizers, which run on a thread without a current GL context.
    /// </summary>
    private static readonly ConcurrentQueue<Action<GL>> pendingDeletes = new();

    public static void Delete(Action<GL> delete)
    {
        pendingDeletes.Enqueue(delete);
    }

    /// <summary>
    /// Runs the queued deletions; called on the render thread while the context is current.
    /// </summary>
    public static void RunPendingDeletes()
    {
        while (pendingDeletes.TryDequeue(out var delete))
            delete(gl);
    }
}
