// Stand-in for the loader's entity registry: map IDs to the module's types and the way each is created.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Registry;

public delegate Entity EntityLoader(Level level, LevelData levelData, Vector2 offset, EntityData entityData);

public static class EntityRegistry {
    private static readonly Dictionary<string, EntityLoader> loaders = new();
    private static readonly Dictionary<string, List<Type>> typesBySid = new();
    private static readonly Dictionary<Type, List<string>> sidsByType = new();

    public static IEnumerable<string> KnownSids => loaders.Keys;

    public static List<Type> GetKnownTypesFromSid(string sid) => typesBySid.TryGetValue(sid, out var list) ? list : new List<Type>();
    public static List<string> GetKnownSidsFromType(Type type) => sidsByType.TryGetValue(type, out var list) ? list : new List<string>();

    /// <summary>Registers every [CustomEntity] class of the assembly.</summary>
    public static void Register(Assembly assembly) {
        foreach (Type type in assembly.GetTypes())
            foreach (CustomEntityAttribute attr in type.GetCustomAttributes<CustomEntityAttribute>(false))
                foreach (string id in attr.IDs) Register(type, id);
    }

    public static void Register(Type type, string id) {
        string sid = id, generator = null;
        int eq = id.IndexOf('=');
        if (eq >= 0) {
            sid = id.Substring(0, eq).Trim();
            generator = id.Substring(eq + 1).Trim();
        }
        EntityLoader loader = generator != null ? FromGenerator(type, generator) : FromConstructor(type);
        if (loader == null) {
            Logger.Log(LogLevel.Warn, "EntityRegistry", $"Found no way to create {type.FullName} for {sid}");
            return;
        }
        loaders[sid] = loader;
        if (!typesBySid.TryGetValue(sid, out var types)) typesBySid[sid] = types = new();
        if (!types.Contains(type)) types.Add(type);
        if (!sidsByType.TryGetValue(type, out var sids)) sidsByType[type] = sids = new();
        if (!sids.Contains(sid)) sids.Add(sid);
    }

    private static EntityLoader FromGenerator(Type type, string name) {
        MethodInfo m = type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
            null, new[] { typeof(Level), typeof(LevelData), typeof(Vector2), typeof(EntityData) }, null);
        return m == null ? null : (level, data, offset, e) => (Entity)Invoke(() => m.Invoke(null, new object[] { level, data, offset, e }));
    }

    private static EntityLoader FromConstructor(Type type) {
        ConstructorInfo c;
        if ((c = type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) })) != null)
            return (level, data, offset, e) => (Entity)Invoke(() => c.Invoke(new object[] { e, offset, new EntityID(data.Name, e.ID) }));
        if ((c = type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2) })) != null)
            return (level, data, offset, e) => (Entity)Invoke(() => c.Invoke(new object[] { e, offset }));
        if ((c = type.GetConstructor(new[] { typeof(Level), typeof(LevelData), typeof(Vector2), typeof(EntityData) })) != null)
            return (level, data, offset, e) => (Entity)Invoke(() => c.Invoke(new object[] { level, data, offset, e }));
        if ((c = type.GetConstructor(new[] { typeof(EntityData) })) != null)
            return (level, data, offset, e) => (Entity)Invoke(() => c.Invoke(new object[] { e }));
        if ((c = type.GetConstructor(new[] { typeof(Vector2) })) != null)
            return (level, data, offset, e) => (Entity)Invoke(() => c.Invoke(new object[] { e.Position + offset }));
        if ((c = type.GetConstructor(Type.EmptyTypes)) != null)
            return (level, data, offset, e) => (Entity)Invoke(() => c.Invoke(null));
        return null;
    }

    private static object Invoke(Func<object> call) {
        try {
            return call();
        } catch (TargetInvocationException e) {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    /// <summary>Creates the entity for a map element; false when its ID is unknown.</summary>
    public static bool TryCreate(Level level, LevelData levelData, Vector2 offset, EntityData data, out Entity entity) {
        entity = null;
        if (!loaders.TryGetValue(data.Name, out EntityLoader loader)) return false;
        entity = loader(level, levelData, offset, data);
        if (entity != null) entity.SourceData = data;
        return true;
    }
}
