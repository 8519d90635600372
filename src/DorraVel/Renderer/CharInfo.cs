/*
 * Per-character metrics as integers, together with the SubTexture assigned to that character.
 */
using System.Numerics;
using StbTrueTypeSharp;
using static StbTrueTypeSharp.StbTrueType;

namespace DorraVel.Renderer;

public struct CharInfo
{
	public int Width;
	public int Height;
	public int Advance;
	public int BearingX;
	public int BearingY;
	public SubTexture Subtexture;
}
