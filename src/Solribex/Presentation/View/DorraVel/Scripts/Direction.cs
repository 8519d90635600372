/*
 * Each frame, finds which of five fixed flag points lies nearest the parent's world position. It
 * converts that flag into the parent's local space and turns this child to face it.
 */
using Arch.Core.Extensions;
using System.Numerics;
using DorraVel;
using DorraVel.Components;

namespace Solribex.Presentation.View.DorraVel.Scripts;

public class Direction : Behaviour
{
    Vector3[] flags = {
        new Vector3(0.0f, 0.0f, -15.0f),
        new Vector3(0.0f, 0.0f, 15.0f),
        new Vector3(15.0f, 0.0f, 0.0f),
        new Vector3(-15.0f, 0.0f, 0.0f),
        new Vector3(0.0f, 0.0f, 0.0f),
    };

    public Vector3 FindNearFlag(Vector3 point)
    {
        // Ties keep the earlier flag because the comparison is strict; for example, the point
        // (10,0,2) picks (15,0,0) at about 5.39 over the origin at about 10.2.
        float smaller = Vector3.Distance(point, flags[0]);
        Vector3 result = flags[0];
        for (int i = 1; i < flags.Length; i++)
        {
            float distance = Vector3.Distance(point, flags[i]);
            if (distance < smaller) { 
                smaller = distance;
                result = flags[i];
            }
        }
        return result;
    }
    
    public override void OnUpdate()
    {
        ref var transform = ref Get<TransformComponent>();
        var parentTransform = Parent().Get<TransformComponent>();
        Vector3 closestFlag = FindNearFlag(parentTransform.worldTransform.Position);
        Vector3 closestFlagRelative = parentTransform.worldTransform.ToRelative(closestFlag);

        // The child is not turned when it sits within 0.1 of the flag, since looking at a point
        // that close gives no stable direction.
        if (Vector3.Distance(closestFlagRelative, transform.localTransform.Position) > 0.1) {
            transform.localTransform.LookAt(closestFlagRelative, new Vector3(0, 1, 0));
        }
    }
}
