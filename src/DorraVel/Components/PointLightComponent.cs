/*
 * Point light data holding a three-component color and one float intensity value.
 */
using System.Numerics;
using DorraVel.Renderer;

namespace DorraVel.Components;

internal struct PointLightComponent
{
	public Vector3 color;
	public float intencity;
}
