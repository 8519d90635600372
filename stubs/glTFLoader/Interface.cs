// Stand-in for the glTF2Loader package, which this machine's NuGet feed does not serve: reads a
// .gltf file with System.Text.Json into the Schema types that DorraVel's ResourceLoader uses.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace glTFLoader;

public static class Interface
{
    private static readonly JsonSerializerOptions options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() },
    };

    public static Schema.Gltf LoadModel(string filePath) =>
        JsonSerializer.Deserialize<Schema.Gltf>(File.ReadAllText(filePath), options)
        ?? throw new InvalidDataException("Empty glTF file: " + filePath);
}
