/*
 * Hosts a GPU-drawn 3D scene inside an Avalonia control: a scripted camera, a loaded model, a
 * textured particle emitter, a grid and a 2D outline overlay. OnInit loads shaders, a font and
 * assets, builds the scene with its camera entity and controller, and creates the emitter.
 * OnRender draws each frame in a fixed order: scripts, scene transforms and meshes, particle
 * simulation and drawing, the grid, then the 2D layer. OnResize rebuilds both cameras so their
 * projections match the new size in physical pixels.
 */
using System.Numerics;
using System.Diagnostics;
using Arch.Core;
using Arch.Core.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.OpenGL;
using Silk.NET.OpenGLES;
using DorraVel.Renderer;
using DorraVel.Components;
using DorraVel.Geometry;
using DorraVel.Systems;
using DorraVel.Util;
using Solribex.Presentation.View.DorraVel.Scripts;

namespace DorraVel.Views;
    
public class TractorConfiguration : GPUAcceleratedComponent
{
    /// <summary>
    /// Registers Angle as a direct Avalonia property backed by the angle field. The setter raises
    /// change notification through SetAndRaise.
    /// </summary>
    public static readonly DirectProperty<TractorConfiguration, float> AngleProperty =
        AvaloniaProperty.RegisterDirect<TractorConfiguration, float>(
            nameof(Angle), o => o.Angle, (o, v) => o.Angle = v);

    public float Angle
    {
        get => angle;
        set => SetAndRaise(AngleProperty, ref angle, value);
    }

    private Scene scene = null!;
    private Shader gridShader = null!;
    private Shader particleShader = null!;
    private Shader particleRenderShader = null!;
    private OrthographicCamera orthographicCamera = null!;
    private Entity camera;
    private DescribeAnimation describeAnimation = null!;
    private Font fontRoboto = null!;
    private Emitter emitter = null!;
    private List<Vector2> vertices = null!;
    private Texture particleTexture = null!;
    private float angle = 0;

    /// <summary>
    /// Random seed sent once to the particle simulation shader in OnInit.
    /// </summary>
    private Vector3 seed;

    /// <summary>
    /// Drives the camera entity; null until OnInit has run.
    /// </summary>
    internal CameraController? CameraController { get; private set; }

    public TractorConfiguration()
    {
        // The resource loader is pointed at this assembly before OnInit loads any asset through
        // it.
        ResourceLoader.Init(typeof(TractorConfiguration).Assembly);
    }
        
    protected override void OnInit()
    {
        Debug.WriteLine(typeof(TractorConfiguration).Assembly.FullName);

        // Sizes are in physical pixels: bounds times pixel density, rounded. For example, a 400 by
        // 300 control at density 2 gives 800 by 600.
        orthographicCamera = new(
            (float)Math.Round(Bounds.Width * ScreenMetrics.PixelDensity), 
            (float)Math.Round(Bounds.Height * ScreenMetrics.PixelDensity), 
            0.1f, 1000);

        gridShader = new(
            ResourceLoader.LoadText("Assets/Grid.vs"),
            ResourceLoader.LoadText("Assets/Grid.fs"));

        particleRenderShader = new(
            ResourceLoader.LoadText("Assets/ParticleRender.vs"),
            ResourceLoader.LoadText("Assets/ParticleRender.fs"));
        
        particleShader = new(
            ResourceLoader.LoadText("Assets/Particle.vs"),
            ResourceLoader.LoadText("Assets/Particle.fs"), 
            outVariables: ["outType", "outPosition", "outVelocity", "outLifetime", "outSize", "outLife", "outColor", "outAngularVelocity", "outRotation"]);

        // Each component of the seed is drawn uniformly from -10 up to, but not including, 10.
        seed = GenerateRandomNumberGeneratorSeed();

        particleShader.Bind();

        particleShader.SetVector3f("initialRandomGeneratorSeed", seed);

        particleRenderShader.Unbind();

        var fontDataRoboto = ResourceLoader.LoadFont("Assets/Roboto-Regular.ttf");
        
        fontRoboto = new(fontDataRoboto);

        describeAnimation = new("UV Sphere", 100, fontRoboto);

        scene = new();

        scene.Bind();

        camera = scene.CreateEntity("Camera");

        // The aspect ratio uses the same rounded pixel sizes, for example 800 / 600 ≈ 1.33.
        camera.Add<Camera>(new PerspectiveCamera(MathF.PI / 4, 
            (float)(Math.Round(Bounds.Width * ScreenMetrics.PixelDensity) / Math.Round(Bounds.Height * ScreenMetrics.PixelDensity)), 0.1f, 1000));
        
        ref var cameraTransform = ref camera.Get<TransformComponent>();
        cameraTransform.localTransform.Position = new(5,5,5);
        cameraTransform.localTransform.LookAt(new(0,0,0), new(0,1,0));
        // World is copied from local directly, so the camera has a usable pose before any
        // hierarchy pass runs.
        cameraTransform.worldTransform = cameraTransform.localTransform;

        scene.MainCamera = camera;

        // Adding the controller as a ScriptComponet makes ScriptSystem call its OnUpdate each
        // frame. OnCreate is called once here by hand.
        CameraController = new() { Entity = camera };
        camera.Add(new ScriptComponet { behaviour = CameraController });
        CameraController.OnCreate();

        var model = ResourceLoader.LoadModel("Assets/Arrow.gltf");

        scene.Append(model);

        // Outline corners are given in unit coordinates scaled by 800, so (-0.5, -0.5) becomes
        // (-400, -400).
        var outline = new Vector2[] {
            new Vector2(-0.5f, -0.5f) * 800,
            new Vector2(-0.5f, 0.5f) * 800,
            new Vector2(0, 0.25f) * 800,
            new Vector2(-0.25f, 0) * 800,
            new Vector2(0, -0.25f) * 800,
            new Vector2(-0.65f, -0.25f) * 800
        };

        // The outline is turned into triangle vertices with mitered joints and butt end caps,
        // which OnRender draws through Renderer2D.
        vertices = Polyline2D.Create(outline, 10, Polyline2D.JointStyle.MITER, Polyline2D.EndCapStyle.BUTT, false);

        DebugSystem.ListEntities();

        emitter = new(50);
        particleTexture = new(ResourceLoader.LoadImage("Assets/smoke.png"), TextureSampling.Smooth());
    }

    protected override void OnRender()
    {        
        RendererCommand.ClearBuffers(33, 33, 33, 255);

        // Scripts run first so the camera's new pose is drawn in this frame.
        ScriptSystem.Update();

        RenderSystem.Update();

        // The emitter update uses this control's own simulation shader and fixed generation
        // ranges, separate from ParticleSystem.
        particleShader.Bind();

        particleShader.SetVector3f("generatedPositionMin", new(0));
        particleShader.SetVector3f("generatedPositionRange", new(0));

        particleShader.SetFloat("generatedLifetimeMin", 2);
        particleShader.SetFloat("generatedLifetimeRange", 1);

        particleShader.SetVector3f("generatedVelocityMin", new Vector3(-0.2f, 1, -0.2f));
        particleShader.SetVector3f("generatedVelocityRange", new Vector3(0.8f, 0.2f, 0.4f));

        particleShader.SetFloat("generatedAngularVelocityMin", 1);
        particleShader.SetFloat("generatedAngularVelocityRange", 1);

        particleShader.SetFloat("generatedSizeMin", 0.1f);
        particleShader.SetFloat("generatedSizeRange", 0.03f);
        // Time.DeltaTime holds the span last measured between Time.Begin and Time.End, and it is
        // passed to the shader as the step for this update.
        particleShader.SetFloat("deltaTime", Time.DeltaTime);

        emitter.Update();

        particleShader.Unbind();
        
        // Particles draw without depth testing. It is restored before the grid, so the grid is
        // depth tested against the meshes.
        GPUContext.GL.Disable(EnableCap.DepthTest);

        particleRenderShader.Bind();

        // The camera pose is read after the scripts have run this frame.
        ref var mainCamera = ref camera.Get<Camera>();
        ref var cameraTransform = ref camera.Get<TransformComponent>();
        

        particleRenderShader.SetMatrix4f("projectionView", mainCamera.GetProjectionViewMatrix(cameraTransform.worldTransform));
        particleRenderShader.SetMatrix4f("model", Matrix4x4.Identity);

        particleTexture.Bind();
        
        emitter.Render();

        particleTexture.Unbind();

        particleRenderShader.Unbind();

        GPUContext.GL.Enable(EnableCap.DepthTest);

        gridShader.Bind();

        gridShader.SetMatrix4f("projectionView", mainCamera.GetProjectionViewMatrix(cameraTransform.worldTransform));
        gridShader.SetVector4f("cameraPos", new Vector4(cameraTransform.worldTransform.Position, 1));

        RendererCommand.DispatchTriangles(2);

        gridShader.Unbind();

        // The 2D overlay uses the orthographic camera and comes after all 3D passes.
        // describeAnimation updates between queueing the outline and Renderer2D.Draw.
        Renderer2D.Begin(orthographicCamera, new());

        Renderer2D.DrawTriangles(vertices, new(1));

        describeAnimation.Update();
        
        Renderer2D.Draw();

        Renderer2D.End();
    }

    protected override void OnResize(float width, float height)
    {
        orthographicCamera = new(
            MathF.Round(width * ScreenMetrics.PixelDensity),
            MathF.Round(height * ScreenMetrics.PixelDensity), 
            0.1f, 1000);

        // Replaces the camera entity's Camera component with a new perspective projection. For
        // example, 500 by 250 at density 2 gives an aspect of 1000 / 500 = 2.
        Camera camera = new PerspectiveCamera(
            MathF.PI / 4, 
            MathF.Round(width * ScreenMetrics.PixelDensity) / MathF.Round(height * ScreenMetrics.PixelDensity), 
            0.1f, 
            1000000);

        this.camera.Set(ref camera);
    }

    private static Random random = new();

    /// <summary>
    /// Returns a vector whose components each lie in [-10, 10).
    /// </summary>
    private static Vector3 GenerateRandomNumberGeneratorSeed()
    {
        var scale = 10;
        var min = -scale;
        var max = scale;

        return new Vector3(GetRandomFloat(min, max), GetRandomFloat(min, max), GetRandomFloat(min, max));
    }

    private static float GetRandomFloat(float minValue, float maxValue)
    {
        // Maps NextDouble's [0, 1) onto [min, max). For example, 0.25 with min -10 and max 10
        // gives 0.25 * 20 - 10 = -5.
        return (float)(random.NextDouble() * (maxValue - minValue) + minValue);
    }
}
