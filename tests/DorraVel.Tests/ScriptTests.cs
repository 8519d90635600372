/*
 * Checks DorraVel scripts and helpers. Each scene test creates and binds a new Scene, attaches
 * scripts with Attach, and advances frames through ScriptSystem.Update. The camera tests trace
 * CameraController's blend between the back and top-down poses and its zoom. The other tests cover
 * the order of StateMachine transitions, the Simulator's telemetry and GPS feed against the
 * shipped track, and a Direction script turning towards the nearest flag.
 */
using System.Globalization;
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using DorraVel;
using DorraVel.Components;
using DorraVel.Systems;
using DorraVel.Views;
using Solribex.Presentation.View.DorraVel.Map3D;
using Solribex.Presentation.View.DorraVel.Scripts;
using Solribex.Presentation.View.DorraVel.Util;
using Xunit;

namespace DorraVel.Tests;

public class ScriptTests
{
    /// <summary>
    /// Attaches a script to a new entity of a bound scene, as TractorConfiguration does.
    /// </summary>
    private static Entity Attach(Scene scene, string name, Behaviour behaviour)
    {
        // The script's Entity must be set before OnCreate runs, because Behaviour's Get and Parent
        // both go through it.
        var entity = scene.CreateEntity(name);
        behaviour.Entity = entity;
        entity.Add(new ScriptComponet { behaviour = behaviour });
        behaviour.OnCreate();
        return entity;
    }

    /// <summary>
    /// Matches poses to within a distance of 1e-3, since they come out of float blending and
    /// rotation. For example, (0, 9.9995, 0.1) passes for (0, 10, 0.1).
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");

    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            ScriptSystem.Update();
    }

    [Fact]
    public void ChangeViewBlendsToTheTopDownPoseAndBack()
    {
        var scene = new Scene();
        scene.Bind();
        var camera = Attach(scene, "Camera", new CameraController());
        var controller = (CameraController)camera.Get<ScriptComponet>().behaviour;

        controller.ChangeView();
        Run(30);
        // After 30 frames the camera must be part way between the two poses, with Y strictly
        // between the back pose's 2 and the top-down 10.
        var halfway = camera.Get<TransformComponent>().localTransform.Position;
        Run(40);

        var topDown = camera.Get<TransformComponent>().localTransform;
        Assert.True(halfway.Y > 2 && halfway.Y < 10);
        Near(new(0, 10, 0.1f), topDown.Position);
        // The rotated +Z must equal the normalised position, so the camera's -Z faces the origin.
        // From (0, 10, 0.1) that axis points almost straight up.
        Near(Vector3.Normalize(topDown.Position), Vector3.Transform(Vector3.UnitZ, topDown.Rotation));

        controller.ChangeView();
        Run(70);
        // A second ChangeView blends back, and 70 frames later the camera is at the starting pose.
        Near(new(0, 2, 5), camera.Get<TransformComponent>().localTransform.Position);
    }

    [Fact]
    public void ZoomScalesThePositionExceptWhileBlending()
    {
        var scene = new Scene();
        scene.Bind();
        var camera = Attach(scene, "Camera", new CameraController());
        var controller = (CameraController)camera.Get<ScriptComponet>().behaviour;

        controller.ZoomIn();
        // ZoomIn scales (0, 2, 5) by 0.9 to give (0, 1.8, 4.5). ZoomOut then scales by 1.1 to (0,
        // 1.98, 4.95), so the two do not cancel.
        Near(new(0, 1.8f, 4.5f), camera.Get<TransformComponent>().localTransform.Position);
        controller.ZoomOut();
        Near(new(0, 1.98f, 4.95f), camera.Get<TransformComponent>().localTransform.Position);

        controller.ChangeView();
        Run(2);
        var blending = camera.Get<TransformComponent>().localTransform.Position;
        controller.ZoomIn();
        controller.ZoomOut();
        // Two frames into a view change the camera is mid-blend. Zooming then must leave the
        // position exactly unchanged, which is why Assert.Equal is used rather than Near.
        Assert.Equal(blending, camera.Get<TransformComponent>().localTransform.Position);
    }

    [Fact]
    public void StateMachineRunsExitThenEntryOnAChange()
    {
        var calls = new List<string>();
        // The first node listed is entered on the first Update. State 0's update only sets
        // CurrentState to 1, and that change must run exit 0 and then enter 1 before state 1's
        // update.
        var machine = new StateMachine<int>(
            new StateNode<int>(0, state => calls.Add("enter 0"), state => state.CurrentState = 1, state => calls.Add("exit 0")),
            new StateNode<int>(1, state => calls.Add("enter 1"), state => calls.Add("update 1"), state => calls.Add("exit 1")));

        machine.Update();
        machine.Update();

        Assert.Equal(["enter 0", "exit 0", "enter 1", "update 1"], calls);
        Assert.True(machine.InState(1));
    }

    [Fact]
    public void SimulatorFeedsTheShippedTrackToACursor()
    {
        ResourceLoader.Init(typeof(TractorConfiguration).Assembly);
        // Each track line holds three invariant-culture numbers. The third is a heading converted
        // from degrees to radians and kept in Z, so 90 becomes about 1.5708.
        var track = ResourceLoader.LoadText("Assets/gps.txt").Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Split(',').Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray())
            .Select(v => new Vector3(v[0], v[1], v[2] * MathF.PI / 180))
            .ToList();

        Simulator.Init();

        var quads = Simulator.TelimetriaPoligono().ToList();
        var lines = Simulator.TelimetriaLinha().ToList();
        Assert.NotEmpty(quads);
        Assert.Equal(4 * quads.Count, lines.Count);
        Assert.All(quads, quad => Assert.Equal(4, quad.Count));
        Assert.Equal(quads[0][0], lines[0][0]);
        Assert.Equal(quads[0][0], lines[3][1]);
        // Before any frame runs, GPSPosition is the track's first sample.
        Near(track[0], Simulator.GPSPosition());

        var scene = new Scene();
        scene.Bind();
        var cursor = Attach(scene, "Cursor", new Cursor());
        // The sleep lets time pass before the single frame. The check below therefore accepts any
        // sample after the first rather than one fixed sample.
        Thread.Sleep(250);
        ScriptSystem.Update();

        var transform = cursor.Get<TransformComponent>().localTransform;
        // A sample (x, y, heading) maps to the position (x, 0, -y); for example, (3, 4, h) must
        // put the cursor at (3, 0, -4).
        var sample = track.Skip(1).First(sample => Vector3.Distance(new(sample.X, 0, -sample.Y), transform.Position) < 1e-3f);
        // The rotation must be a yaw of minus the heading. |dot| is compared with 1 to four places
        // because q and -q describe the same rotation.
        Assert.Equal(1, MathF.Abs(Quaternion.Dot(Quaternion.CreateFromYawPitchRoll(-sample.Z, 0, 0), transform.Rotation)), 4);

        // The empty loop only re-evaluates GPSPosition, at most track.Count times, and stops early
        // once it reads zero. The assert then requires that zero.
        for (int i = 0; i < track.Count && Simulator.GPSPosition() != Vector3.Zero; i++) { }
        Assert.Equal(Vector3.Zero, Simulator.GPSPosition());
    }

    [Fact]
    public void DirectionTurnsTowardsTheFlagNearestItsParent()
    {
        var scene = new Scene();
        scene.Bind();
        var tractor = scene.CreateEntity("Tractor");
        // The flag (15, 0, 0) minus this position gives (3, 0, -1). Undoing the quarter turn about
        // +Y maps that offset to the (1, 0, 3) used below.
        tractor.Get<TransformComponent>().worldTransform = new Transform(new(12, 0, 1), Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathF.PI / 2), new(1));
        var arrow = Attach(scene, "Arrow", new Direction());
        scene.MakeParent(tractor, arrow);

        ScriptSystem.Update();

        // The nearest flag is (15, 0, 0), at (1, 0, 3) in the tractor's turned frame; the arrow's
        // -Z points at it.
        var rotation = arrow.Get<TransformComponent>().localTransform.Rotation;
        Near(Vector3.Normalize(new(1, 0, 3)), Vector3.Transform(-Vector3.UnitZ, rotation));
    }
}
