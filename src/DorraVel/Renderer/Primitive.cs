/*
 * Drawing primitives whose numbers match the OpenGL mode constants, e.g. Triangle = 4.
 */
namespace DorraVel.Renderer
{
    public enum Primitive
    {
        Triangle = 4,
        Line = 1,
        LineLoop = 2,
        LineStrip = 3,
        Point = 0
    }
}
