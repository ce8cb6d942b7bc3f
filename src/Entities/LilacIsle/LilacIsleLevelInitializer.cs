/*
 * Installs the Lilac Isle level hooks and carries a countdown across reloads. Constructing the
 * entity calls Hook, and a static flag keeps the hooks from being added twice. They stay until the
 * chapter is left by saving, giving up or completing. While FunUIActive is set, Update rebuilds
 * the nav data each frame; once it finds the flag cleared it sets it again, stores the
 * ExpireTimer's remaining time in the session and removes itself.
 */
using Microsoft.Xna.Framework;
using Celeste;
using Monocle;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using MonoMod.RuntimeDetour;
using System.Linq;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

[CustomEntity("SantasGifts25/InitLilacIsleLevel")]
public class LilacIsleLevelInitializer : Entity
{
    // prevents hook double loading / double unloading
    private static bool _hooks_applied;

    public LilacIsleLevelInitializer(global::Celeste.EntityData data, Vector2 offset)
    {
        Hook();
        if (SantasGifts25Module.Session is not null) SantasGifts25Module.Session.FunUIActive = true;
    }

    public override void Update()
    {
        base.Update();
        global::Celeste.Level level = Scene as global::Celeste.Level;
        
        NavAgent.NavData.Create(level);
        
        // With the flag already set the entity stays alive and rebuilds nav data again next frame.
        if (SantasGifts25Module.Session.FunUIActive) return;
        // session fun ui is reset when leaving to overworld etc, so we need to update every frame...
        SantasGifts25Module.Session.FunUIActive = true;
        
        ExpireTimer timer = Scene.Entities.FindFirst<ExpireTimer>();
        // The stored milliseconds let Level_OnLoadLevel recreate the timer with the same time
        // left.
        if (timer is not null) SantasGifts25Module.Session.FunRemaining = timer.RemainingMilliseconds;
        
        RemoveSelf();
    }

    public static void Hook()
    {
        if (_hooks_applied) return;
        MadelineSpeedBooster.CodeHook();
        PerchComponent.CodeHook();
        Everest.Events.Level.OnExit += Level_OnExit;
        Everest.Events.Level.OnLoadLevel += Level_OnLoadLevel;
        On.Celeste.Key.RegisterUsed += Key_RegisterUsed;
        On.Celeste.Player.StartCassetteFly += Player_StartCassetteFly;
        _hooks_applied = true;
    }

    public static void Unhook()
    {
        if (!_hooks_applied) return;
        MadelineSpeedBooster.CodeUnhook();
        PerchComponent.CodeUnhook();
        Everest.Events.Level.OnExit -= Level_OnExit;
        Everest.Events.Level.OnLoadLevel -= Level_OnLoadLevel;
        On.Celeste.Key.RegisterUsed -= Key_RegisterUsed;
        On.Celeste.Player.StartCassetteFly -= Player_StartCassetteFly;
        _hooks_applied = false;
    }

    private static void Player_StartCassetteFly(On.Celeste.Player.orig_StartCassetteFly orig, global::Celeste.Player self, Vector2 targetPosition, Vector2 control)
    {
        orig(self, targetPosition, control);

        // The first NavAgent found is used. An agent in its dummy state is left alone; otherwise
        // it gets a coroutine using the player's own target and control point.
        NavAgent.NavAgent cat = self.level.Entities.FirstOrDefault(e => e is NavAgent.NavAgent, null) as NavAgent.NavAgent;
        if (cat is null || cat.StateMachine.State == NavAgent.NavAgent.StDummy) return;

        cat.Add(new Coroutine(cat.CustomCassetteFly(targetPosition, control)));
    }

    private static void Key_RegisterUsed(On.Celeste.Key.orig_RegisterUsed orig, global::Celeste.Key self)
    {
        // The key's ID leaves the session's AgentKeys before the original bookkeeping runs.
        SantasGifts25Module.Session.AgentKeys.Remove(self.ID);
        orig(self);
    }

    private static void Level_OnLoadLevel(global::Celeste.Level level, global::Celeste.Player.IntroTypes playerintro, bool isfromloader)
    {
        // A timer is only added on a load from the loader, with the fun UI on and none already
        // present, so no duplicate is created.
        if (!isfromloader) return;
        if (!SantasGifts25Module.Session.FunUIActive) return;
        if (level.Entities.FindFirst<ExpireTimer>() is not null) return;
        
        level.Add(new ExpireTimer(level, SantasGifts25Module.Session.FunRemaining));
    }

    private static void Level_OnExit(global::Celeste.Level level, global::Celeste.LevelExit exit, global::Celeste.LevelExit.Mode mode, global::Celeste.Session session, global::Celeste.HiresSnow snow)
    {
        // Restarts keep the hooks; only the exits listed first unhook them.
        switch (exit.mode)
        {
            case global::Celeste.LevelExit.Mode.SaveAndQuit:
            case global::Celeste.LevelExit.Mode.GiveUp:
            case global::Celeste.LevelExit.Mode.Completed:
            case global::Celeste.LevelExit.Mode.CompletedInterlude:
                Unhook();
                break;
            
            case global::Celeste.LevelExit.Mode.Restart:
            case global::Celeste.LevelExit.Mode.GoldenBerryRestart:
            default:
                break;
        }
    }
}
