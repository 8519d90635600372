/*
 * Lists buffer usage kinds as an enum, beside an array of OpenGL ES usage values kept in the same
 * order, so an enum value's position selects its usage.
 */
using Silk.NET.OpenGLES;

namespace DorraVel.Renderer;

public class Buffer
{
    public static BufferUsageARB[] BufferType =
    {
        BufferUsageARB.StaticDraw,
        BufferUsageARB.DynamicDraw,
        BufferUsageARB.StaticCopy,
        BufferUsageARB.DynamicCopy
    };

    public enum Type
    {
        StaticDraw,
        DynamicDraw,
        StaticCopy,
        DynamicCopy,
        DynamicStorege
    }
}
