/*
 * Holds one particle emitter's data: the emitter and the texture drawn with it, plus a color and
 * minimum-plus-range pairs for lifetime, velocity, size and spawn position. These all stay zero
 * until set.
 */
using System.Numerics;
using DorraVel.Renderer;

namespace DorraVel.Components;

public struct EmitterComponent
{
    public Emitter Emitter;
    public Texture Texture;

    public Vector4 Color = new(0);

    public float MinLife = 0;
    public float LifeRange = 0;

    public Vector3 MinVelocity = new(0);
    public Vector3 VelocityRange = new(0);

    public float MinSize = 0;
    public float SizeRange = 0;

    public Vector3 MinPosition = new(0);
    public Vector3 PositionRange = new(0);

    public EmitterComponent(Emitter emitter, Texture texture)
    { 
        Emitter = emitter;
        Texture = texture;
    }
}
