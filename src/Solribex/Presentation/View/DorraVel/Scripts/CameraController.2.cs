using System.Numerics;
using DorraVel.Components;
using DorraVel.Renderer;
using DorraVel.Util;

namespace Solribex.Presentation.View.DorraVel.Scripts;

/// <summary>
/// Ortographic is spelled that way in this enum; code that refers to it must use this name.
/// </summary>
enum CameraView {
	Perspective,
	Ortographic
}

enum CameraState {
	ReadKey,
	Animation,
}
