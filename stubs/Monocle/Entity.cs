// Stand-in for Monocle's Entity: keeps position, components and collider, and collides through them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public class Entity : IEnumerable<Component> {
    public bool Active = true;
    public bool Visible = true;
    public bool Collidable = true;
    public Vector2 Position;
    public Scene Scene { get; private set; }
    public ComponentList Components { get; private set; }
    public int Tag;
    /// <summary>The map element the loader created this entity from (set by the loader).</summary>
    public Celeste.EntityData SourceData;
    public int actualDepth;
    private int depth;
    private Collider collider;

    public Entity(Vector2 position) {
        Position = position;
        Components = new ComponentList(this);
    }

    public Entity() : this(Vector2.Zero) { }

    public virtual void SceneBegin(Scene scene) { }
    public virtual void SceneEnd(Scene scene) {
        foreach (Component c in Components.ToArray()) c.SceneEnd(scene);
    }

    public virtual void Awake(Scene scene) {
        foreach (Component c in Components.ToArray()) c.EntityAwake();
    }

    /// <summary>
    /// This stub's Added only records the scene and passes it on to the components. Monocle's
    /// Entity.Added also has the scene set the entity's actual depth.
    /// </summary>
    public virtual void Added(Scene scene) {
        Scene = scene;
        foreach (Component c in Components.ToArray()) c.EntityAdded(scene);
    }

    public virtual void Removed(Scene scene) {
        foreach (Component c in Components.ToArray()) c.EntityRemoved(scene);
        Scene = null;
    }

    public virtual void Update() => Components.Update();
    public virtual void Render() => Components.Render();
    public virtual void DebugRender(Camera camera) { }
    public virtual void HandleGraphicsReset() { }
    public virtual void HandleGraphicsCreate() { }

    public void RemoveSelf() => Scene?.Entities.Remove(this);

    public int Depth {
        get => depth;
        // This stub copies Depth straight into actualDepth, so entities with equal depths end up
        // with equal actualDepth. Monocle instead has the scene give the entity an actualDepth
        // that breaks ties between equal depths, and it marks the entity list for re-sorting.
        set { depth = value; actualDepth = value; }
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }

    public Collider Collider {
        get => collider;
        set {
            if (value == collider) return;
            collider?.Removed();
            collider = value;
            collider?.Added(this);
        }
    }

    public float Width => collider?.Width ?? 0f;
    public float Height => collider?.Height ?? 0f;
    public float Left { get => collider == null ? X : X + collider.Left; set => X = collider == null ? value : value - collider.Left; }
    public float Right { get => collider == null ? X : X + collider.Right; set => X = collider == null ? value : value - collider.Right; }
    public float Top { get => collider == null ? Y : Y + collider.Top; set => Y = collider == null ? value : value - collider.Top; }
    public float Bottom { get => collider == null ? Y : Y + collider.Bottom; set => Y = collider == null ? value : value - collider.Bottom; }
    public float CenterX { get => collider == null ? X : X + collider.CenterX; set => X = collider == null ? value : value - collider.CenterX; }
    public float CenterY { get => collider == null ? Y : Y + collider.CenterY; set => Y = collider == null ? value : value - collider.CenterY; }
    public Vector2 TopLeft { get => new(Left, Top); set { Left = value.X; Top = value.Y; } }
    public Vector2 TopRight { get => new(Right, Top); set { Right = value.X; Top = value.Y; } }
    public Vector2 BottomLeft { get => new(Left, Bottom); set { Left = value.X; Bottom = value.Y; } }
    public Vector2 BottomRight { get => new(Right, Bottom); set { Right = value.X; Bottom = value.Y; } }
    public Vector2 Center { get => new(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
    public Vector2 CenterLeft { get => new(Left, CenterY); set { Left = value.X; CenterY = value.Y; } }
    public Vector2 CenterRight { get => new(Right, CenterY); set { Right = value.X; CenterY = value.Y; } }
    public Vector2 TopCenter { get => new(CenterX, Top); set { CenterX = value.X; Top = value.Y; } }
    public Vector2 BottomCenter { get => new(CenterX, Bottom); set { CenterX = value.X; Bottom = value.Y; } }

    public bool TagCheck(int tag) => (Tag & tag) != 0;
    public void AddTag(int tag) => Tag |= tag;
    public void RemoveTag(int tag) => Tag &= ~tag;

    public void Add(Component component) => Components.Add(component);
    public void Add(params Component[] components) { foreach (Component c in components) Components.Add(c); }
    public void Remove(Component component) => Components.Remove(component);
    public void Remove(params Component[] components) { foreach (Component c in components) Components.Remove(c); }
    public T Get<T>() where T : Component => Components.Get<T>();
    public IEnumerator<Component> GetEnumerator() => Components.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public T SceneAs<T>() where T : Scene => Scene as T;

    // Collision with other entities
    public bool CollideCheck(Entity other) => Collide.Check(this, other);
    public bool CollideCheck(Entity other, Vector2 at) => Collide.Check(this, other, at);
    public bool CollideCheck<T>() where T : Entity => Collide.Check(this, Scene.Tracker.GetEntities<T>());
    public bool CollideCheck<T>(Vector2 at) where T : Entity => Collide.Check(this, Scene.Tracker.GetEntities<T>(), at);
    public bool CollideCheck<T, Exclude>() where T : Entity where Exclude : Entity =>
        Scene.Tracker.GetEntities<T>().Any(e => e is not Exclude && Collide.Check(this, e));
    public bool CollideCheck<T, Exclude>(Vector2 at) where T : Entity where Exclude : Entity {
        Vector2 old = Position; Position = at;
        try { return CollideCheck<T, Exclude>(); } finally { Position = old; }
    }
    public bool CollideCheckOutside<T>(Vector2 at) where T : Entity =>
        Scene.Tracker.GetEntities<T>().Any(e => !Collide.Check(this, e) && Collide.Check(this, e, at));
    public bool CollideCheckOutside(Entity other, Vector2 at) => !Collide.Check(this, other) && Collide.Check(this, other, at);
    public T CollideFirst<T>() where T : Entity => (T)Collide.First(this, Scene.Tracker.GetEntities<T>());
    public T CollideFirst<T>(Vector2 at) where T : Entity => (T)Collide.First(this, Scene.Tracker.GetEntities<T>(), at);
    public T CollideFirstOutside<T>(Vector2 at) where T : Entity =>
        (T)Scene.Tracker.GetEntities<T>().FirstOrDefault(e => !Collide.Check(this, e) && Collide.Check(this, e, at));
    public List<Entity> CollideAll<T>() where T : Entity => Collide.All(this, Scene.Tracker.GetEntities<T>());
    public List<Entity> CollideAll<T>(Vector2 at) where T : Entity => Collide.All(this, Scene.Tracker.GetEntities<T>(), at);
    public bool CollideCheckByComponent<T>() where T : Component =>
        Scene.Tracker.GetComponents<T>().Any(c => Collide.Check(this, c.Entity));
    public bool CollideCheckByComponent<T>(Vector2 at) where T : Component =>
        Scene.Tracker.GetComponents<T>().Any(c => Collide.Check(this, c.Entity, at));
    public T CollideFirstByComponent<T>() where T : Component =>
        (T)Scene.Tracker.GetComponents<T>().FirstOrDefault(c => Collide.Check(this, c.Entity));
    public T CollideFirstByComponent<T>(Vector2 at) where T : Component =>
        (T)Scene.Tracker.GetComponents<T>().FirstOrDefault(c => Collide.Check(this, c.Entity, at));
    public List<T> CollideAllByComponent<T>() where T : Component =>
        Scene.Tracker.GetComponents<T>().Where(c => Collide.Check(this, c.Entity)).Cast<T>().ToList();
    public bool CollidePoint(Vector2 point) => Collide.CheckPoint(this, point);
    public bool CollideRect(Rectangle rect) => Collide.CheckRect(this, rect);
    public bool CollideLine(Vector2 from, Vector2 to) => Collide.CheckLine(this, from, to);
}

public class Component {
    public Entity Entity { get; private set; }
    public bool Active;
    public bool Visible;

    public Component(bool active, bool visible) {
        Active = active;
        Visible = visible;
    }

    public Scene Scene => Entity?.Scene;

    public virtual void Added(Entity entity) {
        Entity = entity;
        Scene?.Tracker.ComponentAdded(this);
    }

    public virtual void Removed(Entity entity) => On.Monocle.Component.RemovedHooks.Invoke(this, entity);
    public void orig_Removed(Entity entity) {
        Scene?.Tracker.ComponentRemoved(this);
        Entity = null;
    }

    public virtual void EntityAdded(Scene scene) => scene.Tracker.ComponentAdded(this);
    public virtual void EntityRemoved(Scene scene) => On.Monocle.Component.EntityRemovedHooks.Invoke(this, scene);
    public void orig_EntityRemoved(Scene scene) => scene.Tracker.ComponentRemoved(this);
    public virtual void EntityAwake() { }
    public virtual void SceneEnd(Scene scene) { }
    public virtual void Update() { }
    public virtual void Render() { }
    public virtual void DebugRender(Camera camera) { }
    public virtual void HandleGraphicsReset() { }
    public virtual void HandleGraphicsCreate() { }

    public void RemoveSelf() => Entity?.Remove(this);
    public T SceneAs<T>() where T : Scene => Scene as T;
    public T EntityAs<T>() where T : Entity => Entity as T;
}

public class ComponentList : IEnumerable<Component> {
    public Entity Entity { get; }
    public List<Component> components = new();

    internal ComponentList(Entity entity) => Entity = entity;

    public int Count => components.Count;
    public Component this[int index] => components[index];

    /// <summary>
    /// In this stub, Add inserts the component and calls Added at once, even while Update is
    /// running. Monocle's ComponentList is locked during an update: it queues the component and
    /// only inserts it and calls Added once that update has finished.
    /// </summary>
    public void Add(Component component) {
        if (component.Entity != null || components.Contains(component)) return;
        components.Add(component);
        component.Added(Entity);
    }

    /// <summary>
    /// Removed is called at once here too. Monocle defers a removal asked for during an update
    /// until that update ends.
    /// </summary>
    public void Remove(Component component) {
        if (!components.Remove(component)) return;
        component.Removed(Entity);
    }

    public void Add(IEnumerable<Component> list) { foreach (Component c in list.ToArray()) Add(c); }
    public void Remove(IEnumerable<Component> list) { foreach (Component c in list.ToArray()) Remove(c); }
    public void RemoveAll<T>() where T : Component => Remove(GetAll<T>().Cast<Component>().ToList());

    // Components added during the update run from the next frame; removed ones stop at once. A component runs while it
    // is in the list, whether or not its Added override passed the entity on to the base.
    public void Update() {
        foreach (Component c in components.ToArray())
            if (c.Active && components.Contains(c)) c.Update();
    }

    public void Render() {
        foreach (Component c in components.ToArray())
            if (c.Visible) c.Render();
    }

    public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    public bool Contains(Component component) => components.Contains(component);
    public IEnumerable<T> GetAll<T>() where T : Component => components.OfType<T>().ToList();
    public Component[] ToArray() => components.ToArray();
    public IEnumerator<Component> GetEnumerator() => components.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
