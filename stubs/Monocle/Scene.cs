// Stand-in for Monocle's Scene, EntityList, Tracker and the [Tracked]/[TrackedAs] attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Monocle;

public class Scene : IEnumerable<Entity> {
    public bool Paused;
    public float TimeActive;
    public float RawTimeActive;
    public bool Focused;
    public EntityList Entities { get; }
    public Tracker Tracker { get; }
    public Entity HelperEntity { get; }
    public event Action OnEndOfFrame;

    public Scene() {
        Tracker = new Tracker();
        Entities = new EntityList(this);
        HelperEntity = new Entity();
        Entities.Add(HelperEntity);
    }

    public virtual void Begin() {
        Focused = true;
        foreach (Entity e in Entities.ToArray()) e.SceneBegin(this);
    }

    public virtual void End() {
        Focused = false;
        foreach (Entity e in Entities.ToArray()) e.SceneEnd(this);
    }

    public virtual void BeforeUpdate() {
        if (!Paused) TimeActive += Engine.DeltaTime;
        RawTimeActive += Engine.RawDeltaTime;
        Entities.UpdateLists();
    }

    public virtual void Update() {
        if (!Paused) Entities.Update();
    }

    public virtual void AfterUpdate() {
        Action endOfFrame = OnEndOfFrame;
        OnEndOfFrame = null;
        endOfFrame?.Invoke();
    }

    /// <summary>
    /// This and the other render hooks are empty here, while Monocle's Scene passes BeforeRender,
    /// Render and AfterRender on to its renderer list.
    /// </summary>
    public virtual void BeforeRender() { }
    public virtual void Render() { }
    public virtual void AfterRender() { }
    public virtual void HandleGraphicsReset() { }
    public virtual void HandleGraphicsCreate() { }
    public virtual void GainFocus() { }
    public virtual void LoseFocus() { }

    public bool OnInterval(float interval) =>
        (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);
    public bool OnInterval(float interval, float offset) =>
        Math.Floor((TimeActive - offset - Engine.DeltaTime) / interval) < Math.Floor((TimeActive - offset) / interval);
    public bool OnRawInterval(float interval) =>
        (int)((RawTimeActive - Engine.RawDeltaTime) / interval) < (int)(RawTimeActive / interval);

    public void Add(Entity entity) => Entities.Add(entity);
    public void Add(IEnumerable<Entity> entities) { foreach (Entity e in entities) Entities.Add(e); }
    public void Add(params Entity[] entities) { foreach (Entity e in entities) Entities.Add(e); }
    public void Remove(Entity entity) => Entities.Remove(entity);
    public void Remove(IEnumerable<Entity> entities) { foreach (Entity e in entities.ToList()) Entities.Remove(e); }
    public void Remove(params Entity[] entities) { foreach (Entity e in entities) Entities.Remove(e); }
    /// <summary>Gives the entity its depth as its order among the scene's entities.</summary>
    public void SetActualDepth(Entity entity) => entity.actualDepth = entity.Depth;

    /// <summary>
    /// Builds a new filtered list on each call, whereas Monocle returns the scene's own tag list
    /// for the tag's ID, which it keeps up to date.
    /// </summary>
    public List<Entity> this[BitTag tag] => Entities.Where(e => e.TagCheck(tag)).ToList();
    public List<Entity> GetEntitiesByTagMask(int mask) => Entities.Where(e => (e.Tag & mask) != 0).ToList();
    public List<Entity> GetEntitiesExcludingTagMask(int mask) => Entities.Where(e => (e.Tag & mask) == 0).ToList();

    public IEnumerator<Entity> GetEnumerator() => Entities.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    // Collision against the tracked entities of a type
    public bool CollideCheck<T>(Vector2 point) where T : Entity =>
        Tracker.GetEntities<T>().Any(e => e.Collidable && e.CollidePoint(point));
    public bool CollideCheck<T>(Vector2 from, Vector2 to) where T : Entity =>
        Tracker.GetEntities<T>().Any(e => e.Collidable && e.CollideLine(from, to));
    public bool CollideCheck<T>(Rectangle rect) where T : Entity =>
        Tracker.GetEntities<T>().Any(e => e.Collidable && e.CollideRect(rect));
    public bool CollideCheck(Rectangle rect, Entity entity) => entity.Collidable && entity.CollideRect(rect);
    public T CollideFirst<T>(Vector2 point) where T : Entity =>
        (T)Tracker.GetEntities<T>().FirstOrDefault(e => e.Collidable && e.CollidePoint(point));
    public T CollideFirst<T>(Vector2 from, Vector2 to) where T : Entity =>
        (T)Tracker.GetEntities<T>().FirstOrDefault(e => e.Collidable && e.CollideLine(from, to));
    public T CollideFirst<T>(Rectangle rect) where T : Entity =>
        (T)Tracker.GetEntities<T>().FirstOrDefault(e => e.Collidable && e.CollideRect(rect));
    public List<T> CollideAll<T>(Vector2 point) where T : Entity =>
        Tracker.GetEntities<T>().Where(e => e.Collidable && e.CollidePoint(point)).Cast<T>().ToList();
    public List<T> CollideAll<T>(Rectangle rect) where T : Entity =>
        Tracker.GetEntities<T>().Where(e => e.Collidable && e.CollideRect(rect)).Cast<T>().ToList();
    public void CollideInto<T>(Rectangle rect, List<T> hits) where T : Entity => hits.AddRange(CollideAll<T>(rect));
    public void CollideInto<T>(Vector2 point, List<T> hits) where T : Entity => hits.AddRange(CollideAll<T>(point));
}

/// <summary>A named bit for Entity.Tag.</summary>
public class BitTag {
    private static int total;
    public static readonly Dictionary<string, BitTag> byName = new();
    public int ID;
    public int Value;
    public string Name;

    public BitTag(string name) {
        ID = total++;
        Value = 1 << ID;
        Name = name;
        byName[name] = this;
    }

    public static implicit operator int(BitTag tag) => tag.Value;
}

public class EntityList : IEnumerable<Entity> {
    public Scene Scene { get; }
    private readonly List<Entity> entities = new();
    private readonly List<Entity> toAdd = new();
    private readonly List<Entity> toRemove = new();
    private readonly HashSet<Entity> current = new();

    internal EntityList(Scene scene) => Scene = scene;

    public int Count => entities.Count;
    public Entity this[int index] => entities[index];
    public int AmountToAdd => toAdd.Count;
    public List<Entity> ToAdd => toAdd;

    // Adds and removals wait for the next UpdateLists, at the start of the next frame.
    public void Add(Entity entity) {
        // Adding here cancels a pending removal, and Remove cancels a pending add, while Monocle's
        // EntityList leaves the other queue as it is.
        if (!current.Contains(entity) && !toAdd.Contains(entity)) toAdd.Add(entity);
        toRemove.Remove(entity);
    }

    public void Remove(Entity entity) {
        toAdd.Remove(entity);
        if (current.Contains(entity) && !toRemove.Contains(entity)) toRemove.Add(entity);
    }

    public void Add(IEnumerable<Entity> list) { foreach (Entity e in list) Add(e); }
    public void Remove(IEnumerable<Entity> list) { foreach (Entity e in list.ToList()) Remove(e); }

    /// <summary>
    /// Monocle adds before it removes, makes one pass, and then sorts the entities by depth with
    /// CompareDepth. This stub removes first, repeats until both queues are empty and never sorts,
    /// so entities stay in the order they were added.
    /// </summary>
    public void UpdateLists() {
        while (toAdd.Count > 0 || toRemove.Count > 0) {
            if (toRemove.Count > 0) {
                var removing = toRemove.ToArray();
                toRemove.Clear();
                foreach (Entity e in removing) {
                    if (!current.Remove(e)) continue;
                    entities.Remove(e);
                    e.Removed(Scene);
                    Scene.Tracker.EntityRemoved(e);
                }
            }
            if (toAdd.Count > 0) {
                var adding = toAdd.ToArray();
                toAdd.Clear();
                foreach (Entity e in adding) {
                    if (!current.Add(e)) continue;
                    entities.Add(e);
                    Scene.Tracker.EntityAdded(e);
                    e.Added(Scene);
                }
                foreach (Entity e in adding)
                    if (e.Scene == Scene) e.Awake(Scene);
            }
        }
    }

    public void Update() {
        foreach (Entity e in entities.ToArray())
            if (e.Active && e.Scene == Scene) e.Update();
    }

    /// <summary>
    /// Empty here, unlike Monocle's EntityList, which renders each visible entity.
    /// </summary>
    public void Render() { }
    public void RenderOnly(int matchTags) { }
    public void RenderExcept(int excludeTags) { }
    public void DebugRender(Camera camera) { }

    /// <summary>Orders entities back to front: the greater depth first.</summary>
    public static int CompareDepth(Entity a, Entity b) => Math.Sign(b.actualDepth - a.actualDepth);

    public T FindFirst<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();
    public List<T> FindAll<T>() where T : Entity => entities.OfType<T>().ToList();
    public bool Contains(Entity entity) => current.Contains(entity);
    public Entity[] ToArray() => entities.ToArray();
    public bool HasVisibleEntities(int matchTags) => entities.Any(e => e.Visible && e.TagCheck(matchTags));
    public IEnumerator<Entity> GetEnumerator() => entities.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class Tracked : Attribute {
    public bool Inherited;
    public Tracked(bool inherited = false) => Inherited = inherited;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public class TrackedAs : Attribute {
    public Type TrackedAsType;
    public bool Inherited;
    public TrackedAs(Type trackedAsType, bool inherited = false) {
        TrackedAsType = trackedAsType;
        Inherited = inherited;
    }
}

/// <summary>
/// Keeps, per tracked type, the entities and components of a scene. A type is tracked when it carries [Tracked],
/// when an ancestor carries [Tracked(true)], or under the type a [TrackedAs] names.
/// </summary>
public class Tracker {
    private static readonly Dictionary<Type, List<Type>> trackedAs = new();
    private static readonly HashSet<Type> storedTypes = new();
    private static readonly HashSet<Assembly> scanned = new();

    public Dictionary<Type, List<Entity>> Entities { get; } = new();
    public Dictionary<Type, List<Component>> Components { get; } = new();

    static Tracker() => Register(typeof(Tracker).Assembly);

    public Tracker() {
        foreach (Type t in storedTypes) {
            if (typeof(Entity).IsAssignableFrom(t)) Entities[t] = new List<Entity>();
            else Components[t] = new List<Component>();
        }
    }

    /// <summary>Records the tracked types an assembly declares (the loader calls this for a module).</summary>
    public static void Register(Assembly assembly) {
        if (!scanned.Add(assembly)) return;
        Type[] types;
        try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        foreach (Type t in types) {
            if (t.GetCustomAttribute<Tracked>() != null) storedTypes.Add(t);
            foreach (TrackedAs a in t.GetCustomAttributes<TrackedAs>()) storedTypes.Add(a.TrackedAsType);
        }
        trackedAs.Clear();
    }

    public static IEnumerable<Type> StoredTypes => storedTypes;

    /// <summary>The tracked types an object of this concrete type is listed under.</summary>
    public static List<Type> TypesOf(Type type) {
        if (trackedAs.TryGetValue(type, out var list)) return list;
        list = new List<Type>();
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
            Tracked tracked = t.GetCustomAttribute<Tracked>();
            if (tracked != null && (t == type || tracked.Inherited) && !list.Contains(t)) list.Add(t);
            foreach (TrackedAs a in t.GetCustomAttributes<TrackedAs>())
                if ((t == type || a.Inherited) && !list.Contains(a.TrackedAsType)) list.Add(a.TrackedAsType);
        }
        return trackedAs[type] = list;
    }

    internal void EntityAdded(Entity entity) {
        foreach (Type t in TypesOf(entity.GetType())) ListOf(Entities, t).Add(entity);
    }

    internal void EntityRemoved(Entity entity) {
        foreach (Type t in TypesOf(entity.GetType())) ListOf(Entities, t).Remove(entity);
    }

    internal void ComponentAdded(Component component) {
        foreach (Type t in TypesOf(component.GetType())) {
            var list = ListOf(Components, t);
            if (!list.Contains(component)) list.Add(component);
        }
    }

    internal void ComponentRemoved(Component component) {
        foreach (Type t in TypesOf(component.GetType())) ListOf(Components, t).Remove(component);
    }

    private static List<T> ListOf<T>(Dictionary<Type, List<T>> lists, Type t) {
        if (!lists.TryGetValue(t, out var list)) lists[t] = list = new List<T>();
        return list;
    }

    public bool IsEntityTracked<T>() where T : Entity => Entities.ContainsKey(typeof(T));
    public bool IsComponentTracked<T>() where T : Component => Components.ContainsKey(typeof(T));

    /// <summary>
    /// For a type that is not tracked, this makes and keeps an empty list, where Monocle's tracker
    /// throws on the missing key, so the collide checks above give false or null instead.
    /// </summary>
    public List<Entity> GetEntities<T>() where T : Entity => ListOf(Entities, typeof(T));
    public List<Entity> GetEntitiesCopy<T>() where T : Entity => new(GetEntities<T>());
    public T GetEntity<T>() where T : Entity => (T)GetEntities<T>().FirstOrDefault();
    public T GetNearestEntity<T>(Vector2 nearestTo) where T : Entity =>
        (T)GetEntities<T>().OrderBy(e => Vector2.DistanceSquared(e.Position, nearestTo)).FirstOrDefault();
    public int CountEntities<T>() where T : Entity => GetEntities<T>().Count;
    public IEnumerator<T> EnumerateEntities<T>() where T : Entity => GetEntities<T>().Cast<T>().GetEnumerator();

    public List<Component> GetComponents<T>() where T : Component => ListOf(Components, typeof(T));
    public List<Component> GetComponentsCopy<T>() where T : Component => new(GetComponents<T>());
    public T GetComponent<T>() where T : Component => (T)GetComponents<T>().FirstOrDefault();
    public int CountComponents<T>() where T : Component => GetComponents<T>().Count;
}
