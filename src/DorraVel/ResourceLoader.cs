/*
 * Copies the assembly's embedded resources into the system temp directory, then loads glTF models,
 * text, images and fonts from there. Every public loader resolves its path against that temp
 * directory, so Init must have extracted the files first. LoadModel reads the glTF file and its
 * external buffers. ParseScane, ParseSceneTree and ParseSceneNode then rebuild the first scene as
 * a NodeData tree, and ParseMeshData turns each primitive into a MeshData with a paired
 * MaterialData. The image and font loaders decode through StbImageSharp and StbTrueTypeSharp into
 * ImageData, FloatImageData and FontData.
 */
using System.Diagnostics;
using System.Text.Json;

using Arch.Core;

using Avalonia;
using Avalonia.Media.Imaging;

using glTFLoader;

using Silk.NET.OpenGLES;

using StbImageSharp;
using StbTrueTypeSharp;
using static StbTrueTypeSharp.StbTrueType;
using static System.Net.Mime.MediaTypeNames;

using DorraVel.Components;
using DorraVel.Renderer;

using static DorraVel.Renderer.Shader;

using Schema = glTFLoader.Schema;
using Buffer = System.Buffer;

namespace DorraVel;

public static class ResourceLoader
{
    /// <summary>
    /// This is the shared root for extraction and loading. Path.Combine ignores it when a caller
    /// passes an already rooted path.
    /// </summary>
    private static string tempPath = Path.GetTempPath();
    
    /// <summary>
    /// Walks every manifest resource except the one named !AvaloniaResources, and writes each to a
    /// temp file whose relative path is rebuilt from the resource name.
    /// </summary>
    public static void Init (System.Reflection.Assembly assembly)
    {
        Debug.WriteLine("Init system in temporary path: " + tempPath);
        var assets = assembly.GetManifestResourceNames();
        foreach(var asset in assets)
        {
            if (asset == "!AvaloniaResources")
                continue;

            var embeddedPath = asset;
            var assemblyName = assembly.GetName().Name;

            Debug.WriteLine("In: " + asset);

            var filePath = asset;
            // Resource names use dots where folders were. For an assembly named DorraVel,
            // DorraVel.Assets.Shaders.pbr.vert becomes Assets.Shaders.pbr.vert, then
            // Assets/Shaders/pbr/vert. The last separator is then turned back into a dot, giving
            // Assets/Shaders/pbr.vert.
            filePath = filePath.Replace(assemblyName + ".", "");
            filePath = filePath.Replace('.', '/');
            var idx = filePath.LastIndexOf('/');
            // idx is -1 when no dot remained after the prefix was removed, and the name is then
            // used unchanged as the path.
            if (idx >= 0)
            {
                filePath = filePath.Substring(0, idx) + "." + filePath.Substring(idx + 1);
            }

            Debug.WriteLine("Embedded Path: " + embeddedPath);
            Debug.WriteLine("File Path: " + filePath);

            GenerateTempFiles(assembly, embeddedPath, filePath);
        }
    }

    /// <summary>
    /// Creates the target folder on demand, and FileMode.Create overwrites any existing file, so
    /// calling Init again refreshes the temp copies.
    /// </summary>
    private static void GenerateTempFiles(System.Reflection.Assembly assembly, string embeddedPath, string filePath)
    {
        var directory = Path.GetDirectoryName(Path.Combine(tempPath, filePath));
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);

            Console.WriteLine("Create directory: " + directory);
        }

        using (var asset = assembly.GetManifestResourceStream(embeddedPath))
        {
            string tempFile = Path.Combine(tempPath, filePath);
            using (var fileStream = File.Open(tempFile, FileMode.Create))
            {
                asset.CopyTo(fileStream);
            }
        }
    }

    /// <summary>
    /// Gives the number of scalars per accessor element, for example 3 for VEC3 and 16 for MAT4.
    /// Multiplied by the accessor's Count, it sizes the float arrays in ParseMeshData. Unlisted
    /// types give 0, which yields an empty array.
    /// </summary>
    private static uint GetComponentCount(glTFLoader.Schema.Accessor.TypeEnum type)
    {
        switch (type)
        {
            case Schema.Accessor.TypeEnum.SCALAR:   return 1;
            case Schema.Accessor.TypeEnum.VEC2:     return 2;
            case Schema.Accessor.TypeEnum.VEC3:     return 3;
            case Schema.Accessor.TypeEnum.VEC4:     return 4;
            case Schema.Accessor.TypeEnum.MAT2:     return 4;
            case Schema.Accessor.TypeEnum.MAT3:     return 9;
            case Schema.Accessor.TypeEnum.MAT4:     return 16;
        }
        return 0;
    }

    /// <summary>
    /// Buffer URIs are resolved against the glTF file's own folder inside the temp tree. Each
    /// buffer is read fully into memory in index order, so bufferView.Buffer can index the list
    /// directly.
    /// </summary>
    public static NodeData LoadModel (string filePath)
    {
        var gltf = glTFLoader.Interface.LoadModel(Path.Combine(tempPath, filePath));

        List<byte[]> buffers = new List<byte[]>();

        var directory = Path.GetDirectoryName(Path.Combine(tempPath, filePath));

        // When Buffers is null, the lifted comparison with null is false, so the loop is skipped
        // and no buffers are read.
        for (int i = 0; i < gltf.Buffers?.Length; i++)
        {
            
            glTFLoader.Schema.Buffer buffer = gltf.Buffers[i];
            Debug.WriteLine("URI: " + buffer.Uri);
            string bufferPath = Path.Combine(directory, buffer.Uri);
            buffers.Add(File.ReadAllBytes(bufferPath));
        }

        NodeData root = ParseScane(gltf, buffers);

        return root;
    }

    /// <summary>
    /// Only Scenes[0] is converted, and indexing throws if the file has no scenes. Its top-level
    /// nodes become children of a separate root NodeData named after that scene.
    /// </summary>
    private static NodeData ParseScane (Schema.Gltf gltf, List<byte[]> buffers)
    {
        NodeData root = new NodeData(gltf.Scenes[0].Name);

        for (int i = 0; i < gltf.Scenes[0].Nodes.Length; i++)
        {
            NodeData node = ParseSceneTree(gltf, gltf.Nodes[gltf.Scenes[0].Nodes[i]], buffers);
            node.Parent = root;
            root.Childern.Add(node);
        }

        return root;
    }

    /// <summary>
    /// Works depth-first. The node itself is built, then each child index into gltf.Nodes is parsed
    /// recursively and linked both ways through Parent and Childern. A node index listed twice is
    /// parsed twice into separate NodeData objects.
    /// </summary>
    private static NodeData ParseSceneTree(Schema.Gltf gltf, Schema.Node node, List<byte[]> buffers)
    {
        NodeData nodeData = ParseSceneNode(gltf, node, buffers);
        
        if(node.Children != null)
        {
            for(int i = 0; i < node.Children.Length; i++)
            {
                NodeData childern = ParseSceneTree(gltf, gltf.Nodes[node.Children[i]], buffers);
                childern.Parent = nodeData;
                nodeData.Childern.Add(childern);
            }
        }

        return nodeData;
    }

    /// <summary>
    /// Copies translation, rotation and scale into the node's Transform. glTF stores rotation as x,
    /// y, z, w, which matches the argument order of the Quaternion constructor. Nodes without a
    /// mesh keep the empty mesh and material lists made by the NodeData constructor.
    /// </summary>
    private static NodeData ParseSceneNode (Schema.Gltf gltf, Schema.Node node, List<byte[]> buffers)
    {
        NodeData data = new NodeData(node.Name);

        Transform transform = new Transform();
        transform.Position = new System.Numerics.Vector3(node.Translation[0], node.Translation[1], node.Translation[2]);
        transform.Rotation = new System.Numerics.Quaternion(node.Rotation[0], node.Rotation[1], node.Rotation[2], node.Rotation[3]);
        transform.Scale = new System.Numerics.Vector3(node.Scale[0], node.Scale[1], node.Scale[2]);

        data.Transform = transform;

        if(node.Mesh != null)
        {
            
            //mesh
            Schema.Mesh mesh = gltf.Meshes[(int)node.Mesh];
            // Both lists are replaced together, so Meshes[i] and Materials[i] still describe the
            // same primitive.
            var entry = ParseMeshData(mesh, gltf, buffers);
            data.Meshes = entry.Item1;
            data.Materials = entry.Item2;

        }

        return data;
    }

    /// <summary>
    /// Produces one MeshData and one MaterialData per primitive. Both are added in the same
    /// iteration, so index i in each list refers to the same primitive. ParseSceneNode unpacks the
    /// tuple.
    /// </summary>
    private static Tuple <List<MeshData>, List<MaterialData>> ParseMeshData (Schema.Mesh mesh, Schema.Gltf gltf, List<byte[]> buffers)
    {
        List<MeshData> data = new List<MeshData>();
        List<MaterialData> materials = new List<MaterialData>();

        for (int i = 0; i < mesh.Primitives.Length; i++)
        {
            
            MeshData meshData = new MeshData();
            // A single primitive takes the mesh name unchanged. A mesh named Body with three
            // primitives gives Body (0), Body (1) and Body (2).
            meshData.Name = mesh.Primitives.Length == 1 ? mesh.Name : mesh.Name + " ("+ i +")";

            //primitive
            Schema.MeshPrimitive primitive = mesh.Primitives[i];
            //features 
            //position
            float[]? positions = null;
            //normal
            float[]? normals = null;

            if(primitive.Attributes.ContainsKey("POSITION"))
            {
                Schema.Accessor positionAccessor = gltf.Accessors[primitive.Attributes["POSITION"]];
                // The array is sized in scalars from the accessor, so 24 VEC3 positions give 72
                // floats.
                positions = new float[positionAccessor.Count * GetComponentCount(positionAccessor.Type)];
            
                if(positionAccessor.BufferView.HasValue)
                {
                    Schema.BufferView bufferView = gltf.BufferViews[(int)positionAccessor.BufferView];
                    byte[] buffer = buffers[bufferView.Buffer];

                    if(bufferView.ByteStride.HasValue)
                    {
                            //interleaved
                            Debug.WriteLine("Intervaled");
                            Debug.Assert(false, "Intervaled");
                    }
                    else
                    {
                        // BlockCopy counts bytes and copies the whole buffer view from its byte
                        // offset. The 72 floats above take 288 bytes, and the copy throws if the
                        // view is longer than the array.
                        Buffer.BlockCopy(buffer, bufferView.ByteOffset, positions, 0, bufferView.ByteLength);
                    }
                }
            }

            if(primitive.Attributes.ContainsKey("NORMAL"))
            {
                Schema.Accessor normalAccessor = gltf.Accessors[primitive.Attributes["NORMAL"]];
                normals = new float[normalAccessor.Count * GetComponentCount(normalAccessor.Type)];

                if (normalAccessor.BufferView.HasValue)
                {
                    Schema.BufferView bufferView = gltf.BufferViews[(int)normalAccessor.BufferView];
                    byte[] buffer = buffers[bufferView.Buffer];

                    if (bufferView.ByteStride.HasValue)
                    {
                        //interleaved
                        Debug.WriteLine("Intervaled");
                        Debug.Assert(false, "Intervaled");
                    }
                    else
                    {
                        // This is the same byte copy as for positions. The vertex loop below reads
                        // normals with the position index, so this array must hold at least as
                        // many floats as positions.
                        Buffer.BlockCopy(buffer, bufferView.ByteOffset, normals, 0, bufferView.ByteLength);
                    }
                }
            }

            // Both attributes are required, and a primitive lacking either one aborts the whole
            // model load.
            if (positions == null || normals == null)
                throw new InvalidDataException("Invalid mesh format");

            //process position + normal 
            VertexData[] vertices = new VertexData[positions.Length / 3];
            // Each step of 3 fills one vertex. For example, k = 6 writes vertex 2 from
            // positions[6..8] and normals[6..8], which assumes three-component positions and
            // normals.
            for (int k = 0; k < positions.Length; k += 3)
            {
                vertices[k / 3].position.X = positions[k];
                vertices[k / 3].position.Y = positions[k + 1];
                vertices[k / 3].position.Z = positions[k + 2];

                vertices[k / 3].normal.X = normals[k];
                vertices[k / 3].normal.Y = normals[k + 1];
                vertices[k / 3].normal.Z = normals[k + 2];
            }

            meshData.Vertices = vertices;

            //next is index data
            if (primitive.Indices.HasValue)
            {
                Schema.Accessor indexAccessor = gltf.Accessors[(int)primitive.Indices];
                if (indexAccessor.BufferView.HasValue)
                {
                    Schema.BufferView bufferView = gltf.BufferViews[(int)indexAccessor.BufferView];
                    byte[] buffer = buffers[bufferView.Buffer];

                    uint[]? indices = null;

                    // 16-bit indices are copied at two bytes each, then widened, so meshes carry
                    // uint[] indices whatever the source type.
                    if (indexAccessor.ComponentType == Schema.Accessor.ComponentTypeEnum.UNSIGNED_SHORT)
                    {
                        ushort[] v = new ushort[indexAccessor.Count];
                        Buffer.BlockCopy(buffer, bufferView.ByteOffset, v, 0, bufferView.ByteLength);

                        indices = v.Select(x => (uint)x).ToArray();
                    }
                    else if (indexAccessor.ComponentType == Schema.Accessor.ComponentTypeEnum.UNSIGNED_INT)
                    {
                        uint[] v = new uint[indexAccessor.Count];
                        Buffer.BlockCopy(buffer, bufferView.ByteOffset, v, 0, bufferView.ByteLength);

                        indices = v;
                    }
                    else
                    {
                        Debug.Assert(false, "Invalid index format ...");
                    }

                    meshData.Indices = indices;
                }
            }

            //next is material data
            MaterialData material = new MaterialData();
            // The material starts from the MaterialData defaults, so a primitive without a
            // material still adds an entry and keeps the material list aligned with the meshes.
            if (primitive.Material.HasValue)
            {
                Schema.Material materialSchema = gltf.Materials[(int)primitive.Material];
                material.Albedo = new System.Numerics.Vector4(
                    materialSchema.PbrMetallicRoughness.BaseColorFactor[0],
                    materialSchema.PbrMetallicRoughness.BaseColorFactor[1],
                    materialSchema.PbrMetallicRoughness.BaseColorFactor[2],
                    materialSchema.PbrMetallicRoughness.BaseColorFactor[3]);

                material.Metallic = materialSchema.PbrMetallicRoughness.MetallicFactor;
                material.Roughness = materialSchema.PbrMetallicRoughness.RoughnessFactor;
                // AO is fixed at 1 because the metallic-roughness block carries no occlusion
                // factor.
                material.AO = 1.0f;
            }
            else
            {
                Debug.Assert(false, "Using defuault material ...");
            }

            data.Add(meshData);
            materials.Add(material);
        }

        return new Tuple<List<MeshData>, List<MaterialData>>(data, materials);
    }


    /// <summary>
    /// Returns the whole file as one string, read from the temp tree.
    /// </summary>
    public static string LoadText(string filePath)
    {
        return File.ReadAllText (Path.Combine(tempPath, filePath));
    }
    
    /// <summary>
    /// Decoding forces four 8-bit channels, so Data holds Width * Height * 4 bytes in RGBA order
    /// whatever the source format.
    /// </summary>
    public static ImageData LoadImage(string filePath)
    {
        ImageData image = new ImageData();

        using FileStream fs = File.OpenRead(Path.Combine(tempPath, filePath));

        ImageResult imageResult = ImageResult.FromStream(fs, ColorComponents.RedGreenBlueAlpha);

        image.Data = imageResult.Data;
        image.Width = (uint)imageResult.Width;
        image.Height = (uint)imageResult.Height;
        image.ImageFormat = ImageFormat.RGBA;

        return image;
    }

    public static FloatImageData LoadFloatImage(string filePath)
    {
        FloatImageData image = new FloatImageData();

        using FileStream fs = File.OpenRead(Path.Combine(tempPath, filePath));
        using MemoryStream mems = new MemoryStream();

        fs.CopyTo(mems);
        mems.Position = 0;

        // Row 0 of the result is the image's bottom row. The flag is library-wide state that is
        // not reset here, so it stays in effect for later StbImageSharp decodes.
        StbImage.stbi_set_flip_vertically_on_load(1);
        
        // Decodes to three float channels, so Data holds Width * Height * 3 values.
        ImageResultFloat imageResult = ImageResultFloat.FromStream(mems, ColorComponents.RedGreenBlue);

        image.Data = imageResult.Data;
        image.Width = (uint)imageResult.Width;
        image.Height = (uint)imageResult.Height;
        image.ImageFormat = ImageFormat.RGB;

        return image;
    }

    /// <summary>
    /// Loads a TrueType font for a fixed 32-pixel size, and returns its stb info together with
    /// metrics already converted to pixels.
    /// </summary>
    public unsafe static FontData LoadFont (string filePath)
    {
        FontData font = new FontData();
        font.FontSize = 32.0f;

        byte[] fileData = File.ReadAllBytes(Path.Combine(tempPath, filePath));
        byte[] fontData = GC.AllocateArray<byte>(fileData.Length, pinned: true);
        fileData.CopyTo(fontData, 0);

        stbtt_fontinfo info = new stbtt_fontinfo();
        // Later stb calls use pointers into fontData, so it is allocated pinned and kept on the
        // FontData so it stays alive.
        fixed (byte* p = fontData)
        {
            StbTrueType.stbtt_InitFont(info, p, 0);
        }

        int ascent, descent, lineGap;
        // These metrics come back in unscaled font units, with descent negative.
        StbTrueType.stbtt_GetFontVMetrics(info, &ascent, &descent, &lineGap);

        int lineHeight = ascent - descent + lineGap;

        // ScaleForPixelHeight maps ascent minus descent onto FontSize. An ascent of 1900 and a
        // descent of -500 give 32 / 2400, about 0.0133.
        float scale = StbTrueType.stbtt_ScaleForPixelHeight(info, font.FontSize);

        font.Scale  = scale;
        // Values are rounded to the nearest pixel, with halves away from zero. With the numbers
        // above, an ascent of 25.3 becomes 25, and a descent of -6.7 becomes -7 because 0.5 is
        // subtracted before truncation. A line height of 32 with no gap stays 32.
        font.Ascent = (int)(ascent * scale + 0.5f);
        font.Descent = (int)(descent * scale - 0.5f);
        font.LineHeight = (int)(lineHeight * scale + 0.5f);

        font.Info = info;
        font.Data = fontData;

        return font;
    }
}
