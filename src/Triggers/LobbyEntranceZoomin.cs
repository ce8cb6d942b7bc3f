/*
 * Trigger that forces the level's camera zoom to a configured value and patches the talk-prompt UI
 * so its layout follows that zoom. The zoom is written when the trigger is constructed, added and
 * begins in a scene, and on every frame the player stays inside while in control. The IL hook on
 * TalkComponentUI.Render is shared by all instances through a static reference count. Hook and
 * Unhook each adjust the count at most once per instance; the first holder installs the hook and
 * the last one to leave disposes it.
 */
using System;
using System.Reflection;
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

[CustomEntity("SantasGifts25/LobbyEntranceZoominTrigger")]
public class LobbyEntranceZoomin : Trigger {
    public float ZoomOverride { get; set; } = 1f;
    public Vector2 CameraOffset { get; set; } = Vector2.Zero;

    /// <summary>
    /// Static hook state shared by every instance; _hook_users counts the instances that currently
    /// hold the hook.
    /// </summary>
    private static bool _hooks_enabled = false;
    private static ILHook IL_TalkComponentUI_Render;
    private static int _hook_users = 0;
    /// <summary>
    /// Stops one instance from counting twice, since both SceneEnd and Removed call Unhook.
    /// </summary>
    private bool _holds_hook = false;
    
    public Level level;

    private void Hook() {
        if (_holds_hook) {
            return;
        }
        _holds_hook = true;
        _hook_users++;
        if (_hooks_enabled) {
            return;
        }
        IL_TalkComponentUI_Render = new ILHook(typeof(TalkComponent.TalkComponentUI).GetMethod("Render"), CorrectTalkUI);

        _hooks_enabled = true;
    }

    private void Unhook() {
        if (!_holds_hook) {
            return;
        }
        _holds_hook = false;
        _hook_users--;
        // Only the last holder tears the hook down.
        if (_hook_users > 0 || !_hooks_enabled) {
            return;
        }
        IL_TalkComponentUI_Render.Dispose();
        IL_TalkComponentUI_Render = null;
        
        _hooks_enabled = false;
    }
    
    private static float VisibleWidth() =>
            320f / ((Engine.Scene as Level)?.Zoom ?? 1f);

    /// <summary>
    /// Moves the cursor to the next ldc.r4 of target and steps past it. It then pops the constant
    /// and pushes the delegate's result in its place. The cursor stays after the patch, so
    /// successive calls must match constants in the order they appear in Render.
    /// </summary>
    private static void ReplaceNextFloat(ILCursor cursor, float target, Func<float> dynamic_delegate) {
        cursor.GotoNext(next => next.MatchLdcR4(target));
        cursor.Index++;
        cursor.Emit(OpCodes.Pop);
        cursor.EmitDelegate<Func<float>>(dynamic_delegate);
    }

    private static float _correct_talk_ui_scale_factor() {
        return 6f * ((Engine.Scene as Level)?.Zoom ?? 1f);
    }
    
    /// <summary>
    /// Makes the talk prompt UI work with zoom.
    /// </summary>
    private static void CorrectTalkUI(ILContext il) {
        ILCursor cursor = new ILCursor(il);

        // At zoom 2, the 320 becomes 160 and each of the following 6s becomes 12.
        ReplaceNextFloat(cursor, 320f, VisibleWidth);
        ReplaceNextFloat(cursor, 6f, _correct_talk_ui_scale_factor);
        ReplaceNextFloat(cursor, 6f, _correct_talk_ui_scale_factor);
    }

    public LobbyEntranceZoomin(EntityData data, Vector2 offset) : base(data, offset) {
        ZoomOverride = data.Float("zoomOverride", 1f);
        CameraOffset = new Vector2(data.Float("cameraShiftX", 0f), data.Float("cameraShiftY", 0f));

        Depth = 50000;

        if (Engine.Scene is Level level) {
            level.Zoom = ZoomOverride;
        }
    }

    public override void SceneEnd(Scene scene)
    {
        base.SceneEnd(scene);
        
        Unhook();
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        Hook();
        level = scene as Level;
        level.Zoom = ZoomOverride;
    }

    public override void SceneBegin(Scene scene) {
        base.SceneBegin(scene);
        level = scene as Level;
        level.Zoom = ZoomOverride;
    }

    public override void Removed(Scene scene) {
        base.Removed(scene);
        
        Unhook();
    }

    public override void OnStay(Player player) {
        base.OnStay(player);
        if (player.InControl) {
            level.Zoom = ZoomOverride;
        }
    }

    public override void Update() {
        base.Update();
    }
}
