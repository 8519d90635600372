/*
 * Choice between perspective and orthographic camera projection.
 */
using Silk.NET.Core.Native;
using Silk.NET.OpenGLES;
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using DorraVel.Util;

namespace DorraVel.Renderer;

public enum CameraType
{
	Perspective,
	Orthographic
}
