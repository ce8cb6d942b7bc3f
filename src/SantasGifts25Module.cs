/*
 * Entry point that Everest constructs and drives: the constructor stores the singleton and sets
 * the log level, Load binds the mod-interop imports and installs each feature's static hooks,
 * LoadContent loads graphics, and Unload takes the hooks down again. The static Settings, Session
 * and SaveData properties all cast the base module's objects through Instance, so they work only
 * once the constructor has run. The one SpellData object, created during Load, is shared
 * module-wide and read by the session's spell-building code.
 */
using FMOD.Studio;
using Celeste.Mod.SantasGifts25.ModImports;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.SantasGifts25.Triggers;
using Celeste.Mod.SantasGifts25.Entities.Biu;
using Celeste.Mod.SantasGifts25.States;
using Celeste.Mod.SantasGifts25.Components;
using Celeste.Mod.SantasGifts25.UI;
using Celeste.Mod.SantasGifts25.Utils;

namespace Celeste.Mod.SantasGifts25;

public class SantasGifts25Module : EverestModule {
    /// <summary>
    /// Set once in the constructor; every static accessor below dereferences it.
    /// </summary>
    public static SantasGifts25Module Instance { get; private set; }

    public override Type SettingsType => typeof(SantasGifts25ModuleSettings);
    public static SantasGifts25ModuleSettings Settings => (SantasGifts25ModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(SantasGifts25ModuleSession);
    public static SantasGifts25ModuleSession Session => (SantasGifts25ModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(SantasGifts25ModuleSaveData);
    public static SantasGifts25ModuleSaveData SaveData => (SantasGifts25ModuleSaveData) Instance._SaveData;
    /// <summary>
    /// Created anew each time Load runs, so anything holding an older reference keeps a separate
    /// object.
    /// </summary>
    public static SpellData SpellData;
    
    public static TextMenu SpellEditorTutorial;

    public SantasGifts25Module() {
        Instance = this;
        Logger.SetLogLevel(nameof(SantasGifts25Module), LogLevel.Info);
    }

    public override void Load() {
        // ModInterop fills the static members of each import class from exports of other loaded
        // mods; this is done before any feature hooks are installed.
        global::MonoMod.ModInterop.ModInteropManager.ModInterop(typeof(global::Celeste.Mod.SantasGifts25.ModImports.ExcamImports));
        global::MonoMod.ModInterop.ModInteropManager.ModInterop(typeof(global::Celeste.Mod.SantasGifts25.ModImports.Collabutils2Import));

        BezierPlumage.Load();

        VeryHeavyThrowable.Load();
        TrafficLight.Load();
        BallAndChain.Load();

        MagicState.Load();
        BiuManager.Load();
        Spaceship.Load();
        global::Celeste.Mod.SantasGifts25.States.Airship.Load();
        global::Celeste.Mod.SantasGifts25.States.MossState.Load();
        UniversalTalker.Load();
        OnJump_Hooks.Load();
        RenderTriggerController.Load();
        // The session's spell methods reach this through a static property, so it must exist
        // before a spell is built or CheckForNull runs.
        SpellData = new SpellData();
        
        StarfallCoveJankController.Load();
        SpellEditorTutorialMenu.Load();

        TennaText.Load();
        FA_OnThrow.Load();
        LuaCutsceneUtils.CoroutineWithCancelAction.Load();
        NoOshiroRefillComponent.Load();

        LobbyPlatinum.Load();
    }

    public override void LoadContent(bool firstLoad) {
        base.LoadContent(firstLoad);
        // Graphics go through LoadContent rather than Load, and are the first thing released in
        // Unload.
        SantasGifts25GFX.LoadContent();
    }

    /// <summary>
    /// Undoes the feature hooks in nearly the same order Load installed them.
    /// </summary>
    public override void Unload() {
        SantasGifts25GFX.UnloadContent();
        BezierPlumage.Unload();
        VeryHeavyThrowable.Unload();
        TrafficLight.Unload();
        BallAndChain.Unload();

        MagicState.Unload();
        BiuManager.Unload();
        Spaceship.Unload();
        global::Celeste.Mod.SantasGifts25.States.Airship.Unload();
        global::Celeste.Mod.SantasGifts25.States.MossState.Unload();
        UniversalTalker.Unload();
        OnJump_Hooks.Unload();
        RenderTriggerController.Unload();

        StarfallCoveJankController.Unload();  
        SpellEditorTutorialMenu.Unload();

        TennaText.Unload();
        FA_OnThrow.Unload();
        Entities.LilacIsle.LilacIsleLevelInitializer.Unhook();  
        LuaCutsceneUtils.CoroutineWithCancelAction.Unload();
        NoOshiroRefillComponent.Unload();

        LobbyPlatinum.Unload();
    }
}
