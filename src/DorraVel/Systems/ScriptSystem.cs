/*
 * Calls OnUpdate on each ScriptComponet's behaviour in the current scene, skipping any whose
 * behaviour is null.
 */
using Arch.Core;
using DorraVel.Components;

namespace DorraVel.Systems;

public static class ScriptSystem
{
    public static void Update()
    {
        Scene.CurrentScene.NativeContext.Query(new QueryDescription().WithAll<ScriptComponet>(),
        (ref ScriptComponet scriptComponet) =>
        {
            scriptComponet.behaviour?.OnUpdate();
        });
    }
}
