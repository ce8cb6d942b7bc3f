/*
 * Extends the vanilla lookout blocker so it has a collider only while a session flag, optionally
 * inverted, is set. TrackedAs registers it under LookoutBlocker, so tracker lookups for blockers
 * include it.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.FemtoHelper.Entities;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CollabUtils2.UI;
using Celeste.Mod.SantasGifts25.Scenes.Rpg;
using MonoMod.RuntimeDetour;
using MonoMod.Cil;
using Mono.Cecil.Cil;

namespace Celeste.Mod.SantasGifts25.Triggers;

[CustomEntity("SantasGifts25/FlagToggleLookoutBlocker")]
[TrackedAs(typeof(LookoutBlocker))]
public class FlagToggleLookoutBlocker : LookoutBlocker {
    private readonly string _flag;
    private readonly bool _invert;
    /// <summary>
    /// Collider built by the base constructor, kept so Update can put it back after clearing it.
    /// </summary>
    private Collider originalCollider;
    public FlagToggleLookoutBlocker(EntityData data, Vector2 offset) : base(data, offset) {
        _flag = data.Attr("flag", "");
        _invert = data.Bool("invert", false);
        originalCollider = Collider;
    }

    public override void Update() {
        base.Update();
        // XOR applies the invert option. With the flag set and invert false the result is true, so
        // the collider stays; with the flag set and invert true the result is false, so the
        // collider is cleared.
        if (SceneAs<Level>().Session.GetFlag(_flag) ^ _invert) {
            Collider = originalCollider;
        } else {
            Collider = null;
        }
    }
}
