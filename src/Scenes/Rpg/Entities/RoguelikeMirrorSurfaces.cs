using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

/// <summary>
/// The scene's one mirror entity, kept across room loads. Before each render it gathers the
/// visible MirrorSurface components (puddles) and the entities carrying a visible MirrorReflection
/// (player, enemies, projectiles); those are what the reflections are drawn from. Drawing them is
/// the renderer's work, so nothing is drawn here.
/// </summary>
public class RoguelikeMirrorSurfaces : RoguelikeEntity
{
    public readonly List<MirrorSurface> Surfaces = new List<MirrorSurface>();

    public readonly List<Entity> Reflections = new List<Entity>();

    public RoguelikeMirrorSurfaces() : base(Vector2.Zero)
    {
        Add(new BeforeRenderHook(BeforeRender));
    }

    private void BeforeRender()
    {
        Surfaces.Clear();
        Reflections.Clear();
        foreach (MirrorSurface surface in Tracker.GetComponents<MirrorSurface>())
        {
            if (surface.Visible)
                Surfaces.Add(surface);
        }
        // With no surface in the room there is nothing to reflect into.
        if (Surfaces.Count == 0)
            return;
        foreach (MirrorReflection reflection in Tracker.GetComponents<MirrorReflection>())
        {
            if (reflection.Visible && reflection.Entity.Visible)
                Reflections.Add(reflection.Entity);
        }
    }
}
