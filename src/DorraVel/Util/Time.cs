using System.Diagnostics;

namespace DorraVel.Util;

/// <summary>
/// Frame timer: the time between Begin and End becomes DeltaTime, in seconds.
/// </summary>
public static class Time
{
    private static readonly Stopwatch stopwatch = new();
    private static float deltaTime = 0;

    public static float DeltaTime => deltaTime;

    /// <summary>
    /// Start a timer until calling End();
    /// </summary>
    public static void Begin()
    {
        stopwatch.Restart();
        stopwatch.Start();
    }
    
    /// <summary>
    /// Stop a timer begun by calling Begin();
    /// </summary>
    public static void End()
    {
        stopwatch.Stop();
        // Ticks divided by Frequency gives seconds; 500000 ticks at 10000000 per second is 0.05.
        deltaTime = (float)stopwatch.ElapsedTicks / Stopwatch.Frequency;
    }
}
