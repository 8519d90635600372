using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using DorraVel.Components;

namespace DorraVel;

/// <summary>
/// A script attached to one entity through a ScriptComponet; ScriptSystem calls OnUpdate every
/// frame, and whoever attaches it calls OnCreate once.
/// </summary>
public abstract class Behaviour
{
    public Entity Entity { get; set; }

    public virtual void OnCreate() { }

    public virtual void OnUpdate() { }

    protected ref T Get<T>() => ref Entity.Get<T>();

    /// <summary>
    /// The entity this one hangs below in the scene.
    /// </summary>
    protected Entity Parent() => Entity.GetRelationships<ChildOf>().First().Key;
}
