/*
 * Holds the surface settings read by the PBR pass. The default is light grey, half metallic, half
 * rough, with an AO of one.
 */
using System.Numerics;

namespace DorraVel.Components;

public struct MaterialComponent
{
    public Vector4 Albedo;
    public float Metallic;
    public float Roughness;
    public float AO;

    public MaterialComponent()
    {
        Albedo = new(0.8f, 0.8f, 0.8f, 1);
        Metallic = 0.5f;
        Roughness = 0.5f;
        AO = 1;
    }
}
