/*
 * Runs the current scene's particle emitters in two passes over entities that hold both a
 * transform and an emitter component. Update binds the simulation shader, writes each emitter's
 * spawn ranges and the frame time as uniforms, then advances that emitter. Render binds the
 * drawing shader with the main camera's projection-view matrix and draws each emitter with its
 * texture and world matrix. Both passes use static shaders that only Init loads, so Init must run
 * before either pass.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Silk.NET.OpenGLES;
using DorraVel.Components;
using DorraVel.Renderer;
using DorraVel.Util;

namespace DorraVel.Systems;

public class ParticleSystem
{
    private static bool initalized;

    private static Shader particleShader;
    private static Shader particleRenderShader;

    public static void Init()
    {
        // The flag makes repeated Init calls load the shaders only once.
        if (!initalized)
        {
            initalized = true;

            LoadShaders();
        }
    }

    public static void Update()
    {
        particleShader.Bind();
    
        Scene.CurrentScene.NativeContext.Query(new QueryDescription().WithAll<TransformComponent, EmitterComponent>(),
        (ref TransformComponent transformComponent, ref EmitterComponent emitter) =>
        {
            particleShader.SetVector3f("generatedPositionMin", emitter.MinPosition);
            particleShader.SetVector3f("generatedPositionRange", emitter.PositionRange);

            particleShader.SetFloat("generatedLifetimeMin", emitter.MinLife);
            particleShader.SetFloat("generatedLifetimeRange", emitter.LifeRange);

            particleShader.SetVector3f("generatedVelocityMin", emitter.MinVelocity);
            particleShader.SetVector3f("generatedVelocityRange", emitter.VelocityRange);

            // Angular velocity is fixed at one for every emitter rather than read from the
            // component.
            particleShader.SetFloat("generatedAngularVelocityMin", 1);
            particleShader.SetFloat("generatedAngularVelocityRange", 1);

            particleShader.SetFloat("generatedSizeMin", emitter.MinSize);
            particleShader.SetFloat("generatedSizeRange", emitter.SizeRange);
            particleShader.SetFloat("deltaTime", Time.DeltaTime);

            // The simulation runs with an identity model matrix; the entity's world matrix is
            // applied only when drawing.
            particleShader.SetMatrix4f("model", System.Numerics.Matrix4x4.Identity);

            emitter.Emitter.Update();
        });
            
        particleShader.Unbind();
    }

    public static void Render()
    {
        ref var camera = ref Scene.CurrentScene.MainCamera.Get<Camera>();
        ref var cameraTransform = ref Scene.CurrentScene.MainCamera.Get<TransformComponent>();

        // Depth testing is off while particles draw and is turned back on afterwards, so later
        // draws in the frame are depth tested again.
        GPUContext.GL.Disable(EnableCap.DepthTest);

        particleRenderShader.Bind();

        particleRenderShader.SetMatrix4f("projectionView", camera.GetProjectionViewMatrix(cameraTransform.worldTransform));
        
        Scene.CurrentScene.NativeContext.Query(new QueryDescription().WithAll<TransformComponent, EmitterComponent>(),
        (ref TransformComponent transformComponent, ref EmitterComponent emitter) =>
        {
            particleRenderShader.SetMatrix4f("model", transformComponent.worldTransform.ToMatrix());
            emitter.Texture.Bind();

            emitter.Emitter.Render();

            emitter.Texture.Unbind();
        });

        particleRenderShader.Unbind();

        GPUContext.GL.Enable(EnableCap.DepthTest);
    }

    private static void LoadShaders()
    {
        particleRenderShader = new(
            ResourceLoader.LoadText("Assets/ParticleRender.vs"),
            ResourceLoader.LoadText("Assets/ParticleRender.fs"));
        
        // The simulation shader is given the names of its output variables, in this order.
        particleShader = new(
            ResourceLoader.LoadText("Assets/Particle.vs"),
            ResourceLoader.LoadText("Assets/Particle.fs"), 
            outVariables: ["outType", "outPosition", "outVelocity", "outLifetime", "outSize", "outLife", "outColor", "outAngularVelocity", "outRotation"]);
    }
}
