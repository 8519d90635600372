/*
 * Mesh component pairing a vertex array with a flag for whether it is drawn.
 */
using System.Numerics;
using Silk.NET.OpenGLES;
using Arch.Core;
using Arch.Core.Extensions;
using DorraVel.Components;
using DorraVel.Renderer;

namespace DorraVel.Components;

/// <summary>
/// Something to draw
/// </summary>
public struct MeshComponent
{
    public VertexArray VertexArray;
    public bool Visible;
}
