/*
 * Holds a single process-wide pixel density that any code may read or change, starting at 1.
 */
using Avalonia.Controls;

namespace DorraVel;

public static class ScreenMetrics
{
    public static float PixelDensity = 1;
}
