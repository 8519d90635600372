/*
 * Draws the current scene's meshes with the PBR shader, lit by an irradiance map, a prefiltered
 * environment map and a lookup table. Init runs once: it loads the three maps and then compiles
 * the shader. Each Update first walks the parent-child hierarchy from the scene root to refresh
 * world transforms. It then binds the shader, the camera matrices and the maps, and draws every
 * visible entity that has a transform, mesh and material. Update relies on Init having filled the
 * static shader and textures.
 */
using System.Diagnostics;
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using DorraVel.Components;
using DorraVel.Renderer;

namespace DorraVel.Systems
{
    public static class RenderSystem
    {
        private static bool initalized;
        private static Shader pbrShader;

        private static Texture irradianceMap;
        private static Texture environmentMap;
        private static Texture lookupTable;

        public static void Init()
        {
            if (!initalized)
            {
                initalized = true;

                LoadIlluminationMaps();
                LoadShaders();
            }
        }

        public static void Update()
        {
            // Transforms are refreshed before drawing so that each model matrix reflects this
            // frame's hierarchy.
            TransformsUpdate(Scene.CurrentScene.Root);

            RenderUpdate();
        }

        /// <summary>
        /// Recursively sets each descendant's world transform from its local transform applied to
        /// its parent's world transform, depth first. The root's own world transform is read here
        /// but never changed.
        /// </summary>
        private static void TransformsUpdate(Entity root)
        {
            if (root.HasRelationship<ParentOf>())
            {
                ref var relationships = ref root.GetRelationships<ParentOf>();

                var enumerator = relationships.GetEnumerator();
                
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;

                    // The parent is read by value for each child. Only the child's component is
                    // taken by reference, so that the write lands in the stored component.
                    var transformComponentParent = root.Get<TransformComponent>();

                    ref var transformComponent = ref current.Key.Get<TransformComponent>();

                    transformComponent.worldTransform = transformComponent.localTransform.Apply(transformComponentParent.worldTransform);

                    
                    // Recursing after the child's world transform is set means grandchildren see
                    // the updated parent value.
                    TransformsUpdate(current.Key);
                }
            }
        }

        private static void RenderUpdate()
        {
            ref var camera = ref Scene.CurrentScene.MainCamera.Get<Camera>();
            ref var cameraTransform = ref Scene.CurrentScene.MainCamera.Get<TransformComponent>();

            pbrShader.Bind();

            pbrShader.SetMatrix4f("projectionView", camera.GetProjectionViewMatrix(cameraTransform.worldTransform));
            pbrShader.SetVector3f("cameraPosition", cameraTransform.worldTransform.Position);

            // Each sampler uniform is set to the same unit its texture is bound to. Changing one
            // without the other samples the wrong map.
            pbrShader.SetInteger("irradianceMap", 1);
            irradianceMap.Bind(1);

            pbrShader.SetInteger("prefilterMap", 2);
            environmentMap.Bind(2);

            pbrShader.SetInteger("brdfLUT", 3);
            lookupTable.Bind(3);

            Scene.CurrentScene.NativeContext.Query(new QueryDescription().WithAll<TransformComponent, MeshComponent, MaterialComponent>(),
            (ref TransformComponent transform, ref MeshComponent mesh, ref MaterialComponent material) =>
            {
                // Meshes whose Visible flag is false are skipped entirely, and none of their
                // uniforms are set.
                if(mesh.Visible)
                {
                    pbrShader.SetMatrix4f("model", transform.worldTransform.ToMatrix());
                    pbrShader.SetVector4f("color", material.Albedo);
                    pbrShader.SetFloat("metallic", material.Metallic);
                    pbrShader.SetFloat("roughness", material.Roughness);
                    pbrShader.SetFloat("ao", material.AO);

                    RendererCommand.Draw(mesh.VertexArray);
                }
            });


            pbrShader.Unbind();
        }

        private static void LoadShaders()
        {
            pbrShader = new(
                vertexShaderSource: ResourceLoader.LoadText("Assets/PBR.vs"),
                fragmentShaderSource: ResourceLoader.LoadText("Assets/PBR.fs"));
        }

        private static void LoadIlluminationMaps()
        {
            // Each GetError write logs any pending GL error after a loading stage.
            Debug.WriteLine(GPUContext.GL.GetError());

            var faceDirections = new string[] { "px", "nx", "ny", "py", "pz", "nz" };

            FloatImageData[] irradianceFaces = new FloatImageData[6];

            // Face i is loaded from the file named by faceDirections[i], so the array order fixes
            // which image fills which face slot.
            for (int i = 0; i < 6; i++)
                irradianceFaces[i] = ResourceLoader.LoadFloatImage($"Assets/Irradiance_Map/{faceDirections[i]}.hdr");

            Debug.WriteLine(GPUContext.GL.GetError());

            TextureSampling irradianceMapSampling = new()
            {
                MagnificationFilter = TextureFilter.Nearest,
                MinificationFilter = TextureFilter.Nearest,
                UseMipmap = false,
                Clamp = TextureClamp.ClampToEdge
            };

            irradianceMap = new(irradianceFaces, irradianceMapSampling);

            Debug.WriteLine(GPUContext.GL.GetError());

            Debug.WriteLine(GPUContext.GL.GetError());

            FloatImageData[][] environmentFaces =
            [
                new FloatImageData[6],
                new FloatImageData[6],
                new FloatImageData[6],
                new FloatImageData[6]
            ];

            // Mips 0 to 3 are loaded, one array each; an empty extra level would leave the cube map
            // incomplete.
            for (int mip = 0; mip < 4; mip++)
                for (int i = 0; i < 6; i++)
                    environmentFaces[mip][i] = ResourceLoader.LoadFloatImage($"Assets/Environment_Map/{faceDirections[i]}_mip{mip}.hdr");

            environmentMap = new(environmentFaces, TextureSampling.Skybox());

            Debug.WriteLine(GPUContext.GL.GetError());

            var lookupTableImage = ResourceLoader.LoadFloatImage("Assets/lookupTable.hdr");

            TextureSampling lutSampling = new()
            {
                MagnificationFilter = TextureFilter.Nearest,
                MinificationFilter = TextureFilter.Nearest,
                UseMipmap = false,
                Clamp = TextureClamp.ClampToEdge
            };

            // The lookup table is a single image with nearest filtering, no mipmaps and edge
            // clamping, the same settings as the irradiance map.
            lookupTable = new(lookupTableImage, lutSampling);

            Debug.WriteLine(GPUContext.GL.GetError());
        }
    }
}
