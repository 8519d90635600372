// Stand-in for the Arch.Relationships package: each entity keeps its relationships of kind T with
// other entities as a component, enumerable as pairs whose Key is the other entity.
using System.Collections;
using Arch.Core;

namespace Arch.Relationships;

public class Relationship<T> : IEnumerable<KeyValuePair<Entity, T>>
{
    internal readonly List<KeyValuePair<Entity, T>> Pairs = [];

    /// <summary>
    /// Enumerates the live pairs, so changing them while they are walked throws.
    /// </summary>
    public IEnumerator<KeyValuePair<Entity, T>> GetEnumerator() => Pairs.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class EntityRelationshipExtensions
{
    public static void AddRelationship<T>(this Entity source, Entity target)
    {
        var world = World.Of(source);
        if (!world.Has<Relationship<T>>(source))
            world.Set(source, new Relationship<T>());
        var pairs = world.Get<Relationship<T>>(source).Pairs;
        pairs.RemoveAll(pair => pair.Key == target);
        pairs.Add(new(target, default!));
    }

    public static void RemoveRelationship<T>(this Entity source, Entity target)
    {
        var world = World.Of(source);
        if (!world.Has<Relationship<T>>(source))
            return;
        var pairs = world.Get<Relationship<T>>(source).Pairs;
        pairs.RemoveAll(pair => pair.Key == target);
        if (pairs.Count == 0)
            world.Remove<Relationship<T>>(source);
    }

    public static bool HasRelationship<T>(this Entity source) => World.Of(source).Has<Relationship<T>>(source);

    public static ref Relationship<T> GetRelationships<T>(this Entity source) => ref World.Of(source).Get<Relationship<T>>(source);
}
