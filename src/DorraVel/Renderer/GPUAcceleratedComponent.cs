/*
 * Base Avalonia control that sets up the shared OpenGL ES context and the renderer systems when GL
 * starts, then drives a render loop. Each frame it restarts the frame timer, logs pending GL
 * errors, runs deletions queued by finalizers, sets the viewport in device pixels, calls the
 * subclass's OnRender, flushes and requests the next frame. Subclasses supply OnInit, OnRender and
 * OnResize. FPS is published through property-change notification so that bindings can show it.
 */
using System.ComponentModel;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.OpenGL;
using Avalonia.OpenGL.Controls;
using Silk.NET.OpenGLES;
using DorraVel.Systems;
using DorraVel.Util;

namespace DorraVel.Renderer;

public abstract class GPUAcceleratedComponent : OpenGlControlBase, INotifyPropertyChanged
{
    private float fps = 0;

    protected override void OnOpenGlInit(GlInterface glInterface)
    {
        string info = $"Renderer: {glInterface.GetString(GlConsts.GL_RENDERER)}\n" +
                      $"Version: {glInterface.GetString(GlConsts.GL_VERSION)}";
        Debug.WriteLine(info);

        GL gl = GL.GetApi(glInterface.GetProcAddress);
        // SetGPUContext keeps only the first GL instance, so later controls reuse it.
        GPUContext.SetGPUContext(gl);

        RendererCommand.DefaultNativeContext();

        RenderSystem.Init();
        ParticleSystem.Init();
        Renderer2D.Init();

        // Subclass setup runs only after the renderer and particle systems have been initialised.
        OnInit();
        // A control put back into the tree runs this again; the handler stays attached once.
        SizeChanged -= OnSizeChanged;
        SizeChanged += OnSizeChanged;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        OnResize((float)e.NewSize.Width, (float)e.NewSize.Height);
    }

    protected override void OnOpenGlRender(GlInterface gl, int fb)
    {
        Time.End();
        Time.Begin();
        CheckError(gl);
        // Deletions queued by finalizers run here, where the GL context is current.
        GPUContext.RunPendingDeletes();

        // Bounds are scaled by ScreenMetrics.PixelDensity and rounded: a width of 400 at density
        // 1.5 gives 600 pixels.
        RendererCommand.Viewport(0, 0, (int)System.Math.Round(Bounds.Width * ScreenMetrics.PixelDensity), (int)System.Math.Round(Bounds.Height * ScreenMetrics.PixelDensity));
        OnRender();
        RendererCommand.Flush();
        RequestNextFrameRendering();

        // Computed from the last frame alone: a delta of 0.016 seconds gives 62.5.
        FPS = 1 / Time.DeltaTime;
    }

    private static void CheckError(GlInterface glInterface)
    {
        int error;
        // GetError returns 0 when no error is left, so the loop drains every queued error and
        // prints its numeric code.
        while ((error = glInterface.GetError()) != 0)
            Debug.WriteLine(error);
    }

    protected abstract void OnInit();
    protected abstract void OnRender();
    protected abstract void OnResize(float width, float height);

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public float FPS
    {
        get => fps;
        set
        {
            // Listeners are notified only when the value actually changes.
            if (value != fps)
            {
                fps = value;
                OnPropertyChanged("FPS");
            }
        }
    }
}
