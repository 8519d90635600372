/*
 * Texture sampling filter and wrap modes, each numbered sequentially from zero by default.
 */
namespace DorraVel.Renderer
{
    public enum TextureFilter
    {
        Nearest,
        Linear,
        NearestMipmapNearest,
        LinearMipmapNearest,
        NearestMipmapLinear,
        LinearMipmapLinear
    }
}

namespace DorraVel.Renderer
{
    public enum TextureClamp
    {
        ClampToEdge,
        MirroredRepeat,
        Repeat
    }
}
