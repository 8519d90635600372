/*
 * Writes the name and the world position, rotation and scale of each entity in the current scene
 * that has both a tag and a transform to the debug output.
 */
using System.Diagnostics;
using Arch.Core;
using Arch.Core.Extensions;
using DorraVel.Components;

namespace DorraVel.Systems;

public static class DebugSystem
{
    public static void ListEntities()
    {
        Scene.CurrentScene.NativeContext.Query(new QueryDescription().WithAll<TagComponent, TransformComponent>(), (ref TagComponent tag, ref TransformComponent transform) =>
        {
            Debug.WriteLine(tag.Name);
            Debug.WriteLine("Position: " + transform.worldTransform.Position.ToString());
            Debug.WriteLine("Rotation: " + transform.worldTransform.Rotation.ToString());
            Debug.WriteLine("Scale: " + transform.worldTransform.Scale.ToString());
        });
    }
}
