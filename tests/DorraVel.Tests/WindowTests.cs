/*
 * Run the whole program in the test process and check what its window draws and how its controls
 * respond. ProgramWindow starts Program.Main on a thread of its own and waits until the Avalonia
 * application, the main view and the 3D view are up. Every test in the Window collection shares it
 * until it shuts the program down. The tests reach the program's objects only through the UI
 * dispatcher. They take screenshots with ImageMagick's import command, render single controls to
 * bitmaps, and run GL code in a context that shares objects with the view's.
 */
using System.Diagnostics;
using System.Globalization;
using System.Numerics;
using System.Runtime.CompilerServices;
using Arch.Core.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media.Imaging;
using Avalonia.OpenGL;
using Avalonia.Rendering.Composition;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorraVel.Components;
using DorraVel.Geometry;
using DorraVel.Renderer;
using DorraVel.Views;
using Solribex.Presentation.View.Components.Avalonia;
using Solribex.Presentation.View.DorraVel.Views;
using StbImageSharp;
using Xunit;

namespace DorraVel.Tests;

/// <summary>
/// The program started as Program.Main starts it, on its own UI thread, under the display that
/// DISPLAY names; it shuts down when the window tests are done.
/// </summary>
public sealed class ProgramWindow : IDisposable
{
    private readonly Thread thread = new(() => Program.Main([]));

    public MainView MainView { get; }
    public TractorConfiguration Map3D { get; }

    public ProgramWindow()
    {
        thread.Start();
        // Dispatcher.UIThread belongs to the thread that set the application up, so it is only
        // touched once Application.Current exists.
        Wait(() => Application.Current?.ApplicationLifetime != null);
        MainView = OnUI(() => (MainView)((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!.Content!);
        Map3D = OnUI(() => MainView.FindControl<TractorConfiguration>("map3d")!);
        // The condition runs on the UI thread at every poll, so the tests start only once the 3D
        // view has its camera controller.
        Wait(() => OnUI(() => Map3D.CameraController != null));
    }

    public static T OnUI<T>(Func<T> action) => Dispatcher.UIThread.Invoke(action);

    /// <summary>
    /// Polls every 100 ms and fails the test once 30 seconds have passed without the condition
    /// holding.
    /// </summary>
    private static void Wait(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "the program did not start");
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        OnUI(() => ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).TryShutdown());
        // Waits at most 10 seconds for the program's thread; Dispose returns even if the thread
        // has not ended.
        thread.Join(TimeSpan.FromSeconds(10));
    }
}

/// <summary>
/// As a collection fixture, one ProgramWindow is created for all tests in the Window collection and
/// disposed after the last of them.
/// </summary>
[CollectionDefinition("Window")]
public class WindowCollection : ICollectionFixture<ProgramWindow> { }

[Collection("Window")]
public class WindowTests(ProgramWindow program)
{
    private static T OnUI<T>(Func<T> action) => ProgramWindow.OnUI(action);

    /// <summary>
    /// RGB pixels, decoded the right way up whatever flip the loaders left set.
    /// </summary>
    private static ImageResult Decode(byte[] png)
    {
        // The flip flag is a static setting of StbImageSharp shared by every decode, so it is
        // cleared here each time.
        StbImage.stbi_set_flip_vertically_on_load(0);
        return ImageResult.FromMemory(png, ColorComponents.RedGreenBlue);
    }

    private static (byte, byte, byte) Pixel(ImageResult image, int x, int y)
    {
        // Rows are packed three bytes per pixel. In an image 100 pixels wide, pixel (2, 1) starts
        // at (1 · 100 + 2) · 3 = 306.
        int i = (y * image.Width + x) * 3;
        return (image.Data[i], image.Data[i + 1], image.Data[i + 2]);
    }

    [Fact]
    public void ProgramDrawsTheSceneAndViewMovesTheCamera()
    {
        var scene = OnUI(() => Scene.CurrentScene);
        Assert.Single(OnUI(() => scene.FindEntitiesStartsWith(scene.Root, "Arrow").Where(entity => entity.Has<MeshComponent>()).ToList()));
        // Gives the view time to draw frames and fill in the FPS readout before it is read.
        Thread.Sleep(2000);

        var fps = OnUI(() => program.MainView.FindControl<TextBlock>("fps")!.Text!);
        Assert.StartsWith("FPS: ", fps);
        Assert.True(double.Parse(fps["FPS: ".Length..], NumberStyles.Number, CultureInfo.CurrentCulture) > 0);

        var (shot, origin, size) = Screenshot();
        // The most frequent colour over every pixel of the 3D view's area is taken as its
        // background.
        var background = Enumerable.Range(0, (int)size.Height).SelectMany(y => Enumerable.Range(0, (int)size.Width)
                .Select(x => Pixel(shot, origin.X + x, origin.Y + y)))
            .GroupBy(pixel => pixel).MaxBy(group => group.Count())!.Key;
        Assert.Equal(((byte)33, (byte)33, (byte)33), background);

        AssertOutlineIsWhite(shot, origin, size);

        var view = OnUI(() => program.MainView.GetLogicalDescendants().OfType<Button>().First(button => (button.Content as TextBlock)?.Text == "View"));
        // Raising Click runs the button's handlers without any pointer input. The camera then has
        // four seconds to reach its new position.
        OnUI(() => { view.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); return true; });
        Thread.Sleep(4000);
        var camera = OnUI(() => scene.MainCamera.Get<TransformComponent>().worldTransform.Position);
        Assert.True(Vector3.Distance(new Vector3(0, 10, 0.1f), camera) < 1e-3f, camera.ToString());
    }

    private (ImageResult, PixelPoint, Size) Screenshot()
    {
        // The view's top-left corner in screen pixels and its size are read in one UI call, so
        // both come from the same layout.
        var (origin, size) = OnUI(() => (program.Map3D.PointToScreen(new Point()), program.Map3D.Bounds.Size));
        var path = Path.Combine(Path.GetTempPath(), "dorravel-window.png");
        // import grabs the whole root window of the display into a PNG, so the program's window
        // must be on screen and unobscured.
        Process.Start("import", ["-window", "root", path])!.WaitForExit();
        return (Decode(File.ReadAllBytes(path)), origin, size);
    }

    /// <summary>
    /// The outline's fourth segment, in the orthographic camera's pixels centred on the view.
    /// </summary>
    private static void AssertOutlineIsWhite(ImageResult shot, PixelPoint origin, Size size)
    {
        // The same stroke as in the polyline test. Vertices 18 to 23 are the fourth segment's
        // quad, from (-200, 0) to (0, -200), taken as its two triangles.
        var outline = Polyline2D.Create(Polyline2DTests.Outline, 10, Polyline2D.JointStyle.MITER, Polyline2D.EndCapStyle.BUTT, false);
        foreach (var triangle in outline.Skip(18).Take(6).Chunk(3))
        {
            var centre = (triangle[0] + triangle[1] + triangle[2]) / 3;
            // Each triangle's centroid lies inside the stroke. It is moved from view units, with
            // the origin at the centre and Y up, to screen pixels with Y down: in an 800 by 600
            // view, the centroid (-100, -100) maps to origin plus (300, 400).
            var pixel = Pixel(shot, origin.X + (int)(size.Width / 2 + centre.X), origin.Y + (int)(size.Height / 2 - centre.Y));
            Assert.True(pixel.Item1 > 250 && pixel.Item2 > 250 && pixel.Item3 > 250, $"{pixel} at {centre}");
        }
    }

    [Fact]
    public void ResizeRebuildsBothCameras()
    {
        var window = OnUI(() => (Window)program.MainView.Parent!);
        // The window is resized on the UI thread and given 1.5 seconds to lay out and redraw; the
        // 3D view must then fill it at 820 by 520.
        OnUI(() => (window.Width, window.Height) = (820, 520));
        Thread.Sleep(1500);

        var (shot, origin, size) = Screenshot();
        Assert.Equal(new Size(820, 520), size);
        AssertOutlineIsWhite(shot, origin, size);
        var projection = OnUI(() => Scene.CurrentScene.MainCamera.Get<Camera>().GetProjectionMatrix());
        // For a perspective projection, M22 / M11 is the aspect ratio, so the rebuilt main camera
        // must use 820 / 520 ≈ 1.577. The outline check above shows the orthographic camera
        // followed the new size too.
        Assert.Equal(820.0 / 520, projection.M22 / projection.M11, 3);
    }

    [Fact]
    public void ExpanderButtonBarsOpenAlongTheirDirection()
    {
        var bars = OnUI(() => program.MainView.GetLogicalDescendants().OfType<ExpanderButtonBar>().ToList());
        foreach (var bar in bars)
        {
            var toggle = OnUI(() => bar.GetVisualDescendants().OfType<ToggleButton>().First());
            // 300 ms pass after checking the toggle before the bar's state and layout are read.
            OnUI(() => toggle.IsChecked = true);
            Thread.Sleep(300);
            var (expanded, direction, toggleBounds, items) = OnUI(() => (bar.IsExpanded, bar.ExpandDirection, toggle.Bounds,
                bar.Items.Cast<Button>().Select(button => new Rect(button.TranslatePoint(new Point(), bar)!.Value, button.Bounds.Size)).ToList()));
            Assert.True(expanded);
            for (int i = 0; i < items.Count; i++)
            {
                // A bar that opens to the right lays its items in one row after the toggle, each
                // starting at or past the previous one's right edge. Any other bar must stack its
                // items in one column above the toggle, each at or below the previous one's
                // bottom.
                if (direction == ExpanderButtonBarExpandDirection.ToRight)
                {
                    Assert.True(items[i].Left >= toggleBounds.Right);
                    Assert.Equal(items[0].Top, items[i].Top);
                    Assert.True(i == 0 || items[i].Left >= items[i - 1].Right);
                }
                else
                {
                    Assert.True(items[i].Bottom <= toggleBounds.Top);
                    Assert.Equal(items[0].Left, items[i].Left);
                    Assert.True(i == 0 || items[i].Top >= items[i - 1].Bottom);
                }
            }
            // OpenLength must leave at least 70 units per item, so three items need 210 or more.
            Assert.True(OnUI(() => items.Count * 70 <= bar.OpenLength));

            OnUI(() => toggle.IsChecked = false);
            Thread.Sleep(300);
            Assert.False(OnUI(() => bar.IsExpanded || bar.Items.Cast<Button>().Any(button => button.IsEffectivelyVisible)));
        }
        Assert.Equal(2, bars.Count);
    }

    /// <summary>
    /// Runs the action on the UI thread in a GL context of its own that shares the view's objects.
    /// </summary>
    private void InSharedContext(Action<Silk.NET.OpenGL.GL> action) => Dispatcher.UIThread.InvokeAsync(async () =>
    {
        // The compositor behind the 3D view is asked for the GL texture-sharing feature, and the
        // context it creates shares objects such as textures with the view's. GetResult blocks the
        // test thread until the UI thread has finished the whole async body.
        var compositor = ElementComposition.GetElementVisual(program.Map3D)!.Compositor;
        var sharing = (IOpenGlTextureSharingRenderInterfaceContextFeature)(await compositor.TryGetRenderInterfaceFeature(typeof(IOpenGlTextureSharingRenderInterfaceContextFeature)))!;
        using var context = sharing.CreateSharedContext()!;
        // Silk.NET's desktop GL is loaded through the shared context's own proc-address lookup
        // while that context is current. The context is released and disposed when the action
        // returns.
        using (context.MakeCurrent())
            action(Silk.NET.OpenGL.GL.GetApi(context.GlInterface.GetProcAddress));
    }).GetAwaiter().GetResult();

    /// <summary>
    /// The Texture is made in a method that is never inlined, so no reference to it lingers in the
    /// test's frame and it is unreachable once its ID is returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static uint DroppedTexture() => new Texture(1, 1, TextureSampling.Hard()).GetID();

    [Fact]
    public void FontsBatchesAndTexturesOutsideTheViewsFrame()
    {
        uint texture = 0;
        InSharedContext(gl =>
        {
            var font = new Font(ResourceLoader.LoadFont("Assets/Roboto-Regular.ttf"));
            Assert.True(font.TextWidth("UV") > 0);
            // A tab and a trailing newline add no width to the measured text.
            Assert.Equal(font.TextWidth("UV"), font.TextWidth("U\tV\n"));

            // The rect batch has 16 texture slots and room for 20000 rects; past either it is
            // flushed first, so nothing is written past its arrays.
            Renderer2D.Begin(new OrthographicCamera(100, 100, 0.1f, 1000), new());
            for (int i = 0; i < 17; i++)
                Renderer2D.DrawRect(Vector2.Zero, Vector2.One, new Texture(1, 1, TextureSampling.Hard()));
            for (int i = 0; i < 20001; i++)
                Renderer2D.DrawRect(Vector2.Zero, Vector2.One, Vector4.One);
            Renderer2D.End();

            // Three vertices short of full, the triangle batch is flushed before a quad's six, so
            // no upload runs past its buffer. The draws go to a framebuffer of this context's own.
            gl.BindFramebuffer(Silk.NET.OpenGL.FramebufferTarget.Framebuffer, gl.GenFramebuffer());
            gl.FramebufferTexture2D(Silk.NET.OpenGL.FramebufferTarget.Framebuffer, Silk.NET.OpenGL.FramebufferAttachment.ColorAttachment0,
                Silk.NET.OpenGL.TextureTarget.Texture2D, new Texture(1, 1, TextureSampling.Hard()).GetID(), 0);
            PrimitiveRenderer.Init();
            // Errors left from earlier calls are drained first, so the check after End sees only
            // errors raised by the primitive draws.
            while (gl.GetError() != Silk.NET.OpenGL.GLEnum.NoError) { }
            PrimitiveRenderer.Begin(new OrthographicCamera(100, 100, 0.1f, 1000), new());
            Vector3[] quad = [Vector3.Zero, Vector3.UnitX, Vector3.One, Vector3.UnitY];
            // With six vertices per quad, 9999 quads fill 59994. The triangle brings the count to
            // 59997, three short of 60000, so the last quad forces a flush before its upload.
            for (int i = 0; i < 9999; i++)
                PrimitiveRenderer.DrawPolygon(quad, Vector4.One);
            PrimitiveRenderer.DrawPolygon(quad[..3], Vector4.One);
            PrimitiveRenderer.DrawPolygon(quad, Vector4.One);
            PrimitiveRenderer.End();
            Assert.Equal(Silk.NET.OpenGL.GLEnum.NoError, gl.GetError());

            texture = DroppedTexture();
            Assert.True(gl.IsTexture(texture));
        });

        // A collected texture is deleted in the view's next frame, where a context is current.
        GC.Collect();
        // The test waits for finalizers to finish before it gives the view 500 ms to draw its next
        // frame.
        GC.WaitForPendingFinalizers();
        Thread.Sleep(500);
        InSharedContext(gl => Assert.False(gl.IsTexture(texture)));
    }

    /// <summary>
    /// Lays the control out at the given size and renders it offscreen rather than through the
    /// window. The result goes through PNG into the same RGB form as the screenshots.
    /// </summary>
    private static ImageResult Render(Control control, int width, int height)
    {
        control.Measure(new Size(width, height));
        control.Arrange(new Rect(0, 0, width, height));
        using var bitmap = new RenderTargetBitmap(new PixelSize(width, height));
        bitmap.Render(control);
        using var stream = new MemoryStream();
        bitmap.Save(stream);
        return Decode(stream.ToArray());
    }

    /// <summary>
    /// Compares columns left up to right and rows top up to bottom, both ends exclusive, and stops
    /// at the first pixel that differs.
    /// </summary>
    private static bool Differs(ImageResult a, ImageResult b, int left, int right, int top, int bottom) =>
        Enumerable.Range(top, bottom - top).Any(y => Enumerable.Range(left, right - left).Any(x => Pixel(a, x, y) != Pixel(b, x, y)));

    [Fact]
    public void GaugesRedrawWhenTheirValuesChange()
    {
        OnUI(() =>
        {
            var tachometer = new TachometerUI { MinAngle = 70, MaxAngle = 290, MinLimit = 10, MaxLimit = 80 };
            var empty = Render(tachometer, 300, 220);
            tachometer.Percentage = 100;
            var full = Render(tachometer, 300, 220);
            // The needle swings from the lower left to the lower right; the arc stays.
            Assert.True(Differs(empty, full, 0, 100, 110, 220));
            Assert.True(Differs(empty, full, 200, 300, 110, 220));
            Assert.False(Differs(empty, full, 0, 300, 0, 60));

            var lightbar = new LightbarUI();
            var onLine = Render(lightbar, 600, 100);
            lightbar.Distance = 0.3;
            var right = Render(lightbar, 600, 100);
            lightbar.Distance = -0.3;
            var left = Render(lightbar, 600, 100);
            // The lamp row: lamps light on the side of the distance's sign.
            Assert.True(Differs(onLine, right, 320, 600, 0, 40));
            Assert.False(Differs(onLine, right, 0, 280, 0, 40));
            Assert.True(Differs(onLine, left, 0, 280, 0, 40));
            Assert.False(Differs(onLine, left, 320, 600, 0, 40));
            // OnUI takes a function, so the block returns a dummy value.
            return true;
        });
    }
}
