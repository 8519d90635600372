// Stand-in for the Arch package, which this machine's NuGet feed does not serve: a world of
// entities whose components are stored per type and returned by ref, and queries over them.
namespace Arch.Core;

public readonly record struct Entity(int Id, int WorldId);

public delegate void ForEach<T0>(ref T0 t0);
public delegate void ForEach<T0, T1>(ref T0 t0, ref T1 t1);
public delegate void ForEach<T0, T1, T2>(ref T0 t0, ref T1 t1, ref T2 t2);

/// <summary>
/// Only an All set is kept here, so a query matches entities that have every listed type. Arch's
/// QueryDescription also carries Any, None and Exclusive sets.
/// </summary>
public struct QueryDescription
{
    public Type[] All = [];

    public QueryDescription() { }

    public QueryDescription WithAll<T0>() => new() { All = [typeof(T0)] };
    public QueryDescription WithAll<T0, T1>() => new() { All = [typeof(T0), typeof(T1)] };
    public QueryDescription WithAll<T0, T1, T2>() => new() { All = [typeof(T0), typeof(T1), typeof(T2)] };
}

public class World
{
    private interface IStorage
    {
        bool Has(int id);
        void Remove(int id);
    }

    private class Storage<T> : IStorage
    {
        public T[] Values = new T[16];
        public bool[] Present = new bool[16];

        public bool Has(int id) => id < Present.Length && Present[id];

        public void Remove(int id)
        {
            if (Has(id))
            {
                Present[id] = false;
                Values[id] = default!;
            }
        }

        public void Set(int id, T value)
        {
            if (id >= Values.Length)
            {
                Array.Resize(ref Values, Math.Max(id + 1, Values.Length * 2));
                Array.Resize(ref Present, Values.Length);
            }
            Values[id] = value;
            Present[id] = true;
        }
    }

    private static readonly List<World> worlds = [];

    private readonly Dictionary<Type, IStorage> storages = [];
    private readonly int id;
    private int entityCount;

    private World(int id) => this.id = id;

    public static World Create()
    {
        lock (worlds)
        {
            var world = new World(worlds.Count);
            worlds.Add(world);
            return world;
        }
    }

    internal static World Of(Entity entity) => worlds[entity.WorldId];

    /// <summary>
    /// Only a two-component Create is offered here. Arch's World also creates entities with other
    /// numbers of components.
    /// </summary>
    public Entity Create<T0, T1>(T0 t0, T1 t1)
    {
        var entity = new Entity(entityCount++, id);
        Set(entity, t0);
        Set(entity, t1);
        return entity;
    }

    private Storage<T> StorageOf<T>()
    {
        if (!storages.TryGetValue(typeof(T), out var storage))
            storages[typeof(T)] = storage = new Storage<T>();
        return (Storage<T>)storage;
    }

    public bool Has<T>(Entity entity) => storages.TryGetValue(typeof(T), out var storage) && storage.Has(entity.Id);

    public ref T Get<T>(Entity entity)
    {
        var storage = StorageOf<T>();
        if (!storage.Has(entity.Id))
            throw new InvalidOperationException($"Entity {entity.Id} has no {typeof(T).Name}.");
        return ref storage.Values[entity.Id];
    }

    /// <summary>
    /// In this stub, Set also adds a component the entity lacks, growing the storage as needed.
    /// Arch's Set only replaces a component the entity already has.
    /// </summary>
    public void Set<T>(Entity entity, T component) => StorageOf<T>().Set(entity.Id, component);

    public void Remove<T>(Entity entity) => StorageOf<T>().Remove(entity.Id);

    private IEnumerable<int> Matching(QueryDescription description)
    {
        for (int i = 0; i < entityCount; i++)
            if (description.All.All(type => storages.TryGetValue(type, out var storage) && storage.Has(i)))
                yield return i;
    }

    public void Query<T0>(in QueryDescription description, ForEach<T0> forEach)
    {
        var s0 = StorageOf<T0>();
        foreach (var i in Matching(description))
            forEach(ref s0.Values[i]);
    }

    public void Query<T0, T1>(in QueryDescription description, ForEach<T0, T1> forEach)
    {
        var s0 = StorageOf<T0>();
        var s1 = StorageOf<T1>();
        foreach (var i in Matching(description))
            forEach(ref s0.Values[i], ref s1.Values[i]);
    }

    public void Query<T0, T1, T2>(in QueryDescription description, ForEach<T0, T1, T2> forEach)
    {
        var s0 = StorageOf<T0>();
        var s1 = StorageOf<T1>();
        var s2 = StorageOf<T2>();
        foreach (var i in Matching(description))
            forEach(ref s0.Values[i], ref s1.Values[i], ref s2.Values[i]);
    }
}
