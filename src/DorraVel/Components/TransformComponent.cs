/*
 * Pairs local and world transforms. The one-argument constructor starts world equal to local until
 * the hierarchy pass updates it.
 */
namespace DorraVel.Components;

public struct TransformComponent
{
    public Transform localTransform;
    public Transform worldTransform;

    public TransformComponent()
    {
        localTransform = new();
        worldTransform = new();
    }

    public TransformComponent(Transform transform)
    {
        localTransform = transform;
        worldTransform = localTransform;
    }
}
