/*
 * Particle state covering position, velocity, life values, size, color and rotation with its rate
 * of change.
 */
using System.Numerics;
using Silk.NET.OpenGLES;
using System;

namespace DorraVel.Renderer;

public struct Particle
{
	private enum Type
	{
		Generator,
		Normal
	}

	public int type;

	public Vector3 position;
	public Vector3 velocity;

	public float lifeTime;
	public float size;
	public float life;
	public Vector4 color;

	public float angularVelocity;
	public float rotation;
}
