/*
 * Data records for loaded resources: byte or float images with size and format, font metrics with
 * raw bytes, and meshes of vertices and indices.
 */
using System.Numerics;
using System.Runtime.InteropServices.JavaScript;
using StbTrueTypeSharp;
using static StbTrueTypeSharp.StbTrueType;
using glTFLoader;
using static glTFLoader.Interface;
using static StbImageSharp.StbImage;

namespace DorraVel;

/// <summary>
/// Each value is the channel count minus one, so names with equal channel counts share it, e.g.
/// RGBA = 3 for four channels.
/// </summary>
public enum ImageFormat
{
	G = 0,
	R = 0,

	GA = 1,
	RG = 1,

	RGB = 2,
	RGBA = 3,
}

public struct FontData
{
	public float FontSize;
	public float Scale;
	public int Ascent;
	public int Descent;
	public int LineHeight;
	public stbtt_fontinfo Info;
	public byte[] Data;
}

public struct ImageData
{
	public ImageFormat ImageFormat;
	public byte[] Data;
	public uint Width;
	public uint Height;
}

public struct FloatImageData
{
	public ImageFormat ImageFormat;
	public float[] Data;
	public uint Width;
	public uint Height;
}

public struct VertexData
{
	public Vector3 position;
	public Vector3 normal;
}

public struct MeshData
{
	public string Name;
	public VertexData[] Vertices;
	public uint[] Indices;
}
