// Stand-in for the Arch package's entity extensions: component access on the entity's own world.
namespace Arch.Core.Extensions;

public static class EntityExtensions
{
    public static ref T Get<T>(this Entity entity) => ref World.Of(entity).Get<T>(entity);

    public static bool Has<T>(this Entity entity) => World.Of(entity).Has<T>(entity);

    public static void Add<T>(this Entity entity, T component) => World.Of(entity).Set(entity, component);

    public static void Set<T>(this Entity entity, ref T component) => World.Of(entity).Set(entity, component);
}
