/*
 * Places this entity at the simulated GPS position. A timer fetches a new sample every 100 ms on
 * another thread, and OnUpdate applies the latest sample: X maps to X, negated Y maps to Z, and
 * the heading becomes yaw.
 */
using System.Numerics;
using System.Timers;
using Solribex.Presentation.View.DorraVel.Map3D;
using DorraVel;
using DorraVel.Components;

namespace Solribex.Presentation.View.DorraVel.Scripts;

public class Cursor : Behaviour
{
    private Vector3 currentPosition = new();
    private readonly object positionLock = new();

    public override void OnCreate()
    {
        // After the samples run out, GPSPosition returns zero, so the entity goes back to the
        // origin with no rotation.
        System.Timers.Timer timer = new System.Timers.Timer(100);
        timer.Elapsed += TimerElapsed;
        timer.Start();
    }

    public override void OnUpdate()
    {
        // One sample is read whole under the lock, since the timer writes it on another thread.
        Vector3 position;
        lock (positionLock)
            position = currentPosition;
        var x = position.X;
        var y = -position.Y;
        ref var transform = ref Get<TransformComponent>();
        // The heading in Z is negated to become yaw about the vertical axis.
        transform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(-position.Z, 0, 0);
        transform.localTransform.Position = new Vector3(x, 0, y);
    }

    private void TimerElapsed(object? sender, ElapsedEventArgs e)
    {
        var position = Simulator.GPSPosition();
        lock (positionLock)
            currentPosition = position;
    }
}
