/*
 * Inserts a component at a chosen index straight into an entity's inner component list, then calls
 * its Added so it learns its entity.
 */
using Monocle;

namespace Celeste.Mod.SantasGifts25.Utils;

public static class EntityExtensions{
    public static void AddAt(this Entity entity, Component component, int index){
        entity.Components.components.Insert(index, component);
        component.Added(entity);
    }
}
