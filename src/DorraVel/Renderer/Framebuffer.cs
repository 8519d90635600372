/*
 * Declares a framebuffer class with an empty constructor and no members.
 */
namespace DorraVel.Renderer;

public unsafe class Framebuffer
{
    public Framebuffer()
    {
    }
}
