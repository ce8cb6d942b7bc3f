// Stand-in for the loader's Everest class: its events (raised by the stand-in game at the same moments), its content and the module loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Registry;
using Monocle;

namespace Celeste.Mod;

public static class Everest {
    public static readonly List<EverestModule> Modules = new();

    public static class Events {
        public static class Level {
            public delegate void LoadLevelHandler(global::Celeste.Level level, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader);
            public static event LoadLevelHandler OnLoadLevel;
            internal static void LoadLevel(global::Celeste.Level level, global::Celeste.Player.IntroTypes intro, bool fromLoader) => OnLoadLevel?.Invoke(level, intro, fromLoader);

            public delegate void ExitHandler(global::Celeste.Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow);
            /// <summary>The level is left (saved and quit, given up, restarted, completed...).</summary>
            public static event ExitHandler OnExit;
            internal static void Exit(global::Celeste.Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow) =>
                OnExit?.Invoke(level, exit, mode, session, snow);

            public delegate void CreatePauseMenuButtonsHandler(global::Celeste.Level level, TextMenu menu, bool minimal);
            /// <summary>The pause menu's buttons were made; handlers may add or insert their own.</summary>
            public static event CreatePauseMenuButtonsHandler OnCreatePauseMenuButtons;
            internal static void CreatePauseMenuButtons(global::Celeste.Level level, TextMenu menu, bool minimal) =>
                OnCreatePauseMenuButtons?.Invoke(level, menu, minimal);
        }

        public static class Player {
            public static event Action<global::Celeste.Player> OnSpawn;
            public static event Action<global::Celeste.Player> OnDie;
            public static event Action<global::Celeste.Player> OnRegisterStates;
            internal static void Spawn(global::Celeste.Player player) => OnSpawn?.Invoke(player);
            internal static void Die(global::Celeste.Player player) => OnDie?.Invoke(player);
            internal static void RegisterStates(global::Celeste.Player player) => OnRegisterStates?.Invoke(player);
        }

        public static class AssetReload {
            public delegate void ReloadHandler(bool silent);
            /// <summary>After the game's assets were reloaded (silent: without the reload screen).</summary>
            public static event ReloadHandler OnAfterReload;
            internal static void AfterReload(bool silent) => OnAfterReload?.Invoke(silent);
        }
    }

    /// <summary>The module's files, looked up by their path under its folder (without extension, as the loader keys them).</summary>
    public static class Content {
        public static string Root = ".";

        public static bool TryGet(string path, out ModAsset asset, bool includeDirs = false) {
            asset = Get(path, includeDirs);
            return asset != null;
        }

        public static ModAsset Get(string path, bool includeDirs = false) {
            path = path.Replace('\\', '/');
            string full = Path.Combine(Root, path);
            if (File.Exists(full)) return new ModAsset(path, full);
            string dir = Path.GetDirectoryName(full);
            if (Directory.Exists(dir)) {
                string match = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault();
                if (match != null) return new ModAsset(path, match);
            }
            if (includeDirs && Directory.Exists(full)) return new ModAsset(path, full);
            return null;
        }
    }

    /// <summary>Loads a module as the loader does: registers its types, constructs it, loads settings, Load, Initialize.</summary>
    public static EverestModule LoadModule(Assembly assembly, EverestModuleMetadata metadata) {
        WorldRegistry.RegisterVanilla();
        EntityRegistry.Register(typeof(Everest).Assembly); // the stand-in mods' [CustomEntity] types, as their own modules would register them
        Tracker.Register(assembly);
        EntityRegistry.Register(assembly);
        Engine.Commands.Register(assembly);
        Loader.RegisterEvents(assembly);
        Loader.RegisterBackdrops(assembly);
        Type type = assembly.GetTypes().FirstOrDefault(t => typeof(EverestModule).IsAssignableFrom(t) && !t.IsAbstract);
        if (type == null) return null;
        var module = (EverestModule)Activator.CreateInstance(type);
        module.Metadata = metadata;
        module.LoadSettings();
        module.CreateSession();
        module.Load();
        Modules.Add(module);
        module.Initialize();
        return module;
    }

    public static class Loader {
        public static readonly Dictionary<string, Type> Events = new();
        public static readonly Dictionary<string, Type> Backdrops = new();

        public static void RegisterEvents(Assembly assembly) {
            foreach (Type t in assembly.GetTypes())
                foreach (Entities.CustomEventAttribute a in t.GetCustomAttributes<Entities.CustomEventAttribute>(false))
                    foreach (string id in a.IDs) Events[id] = t;
        }

        public static void RegisterBackdrops(Assembly assembly) {
            foreach (Type t in assembly.GetTypes())
                foreach (Backdrops.CustomBackdropAttribute a in t.GetCustomAttributes<Backdrops.CustomBackdropAttribute>(false))
                    foreach (string id in a.IDs) Backdrops[id] = t;
        }

        /// <summary>
        /// The [CustomBackdrop] registered under the element's name, made with its (BinaryPacker.Element) constructor or
        /// a parameterless one; null when no module registered that name.
        /// </summary>
        public static Backdrop CreateBackdrop(BinaryPacker.Element element) {
            if (!Backdrops.TryGetValue(element.Name, out Type type)) return null;
            ConstructorInfo withData = type.GetConstructor(new[] { typeof(BinaryPacker.Element) });
            try {
                return (Backdrop)(withData != null ? withData.Invoke(new object[] { element }) : Activator.CreateInstance(type));
            } catch (TargetInvocationException e) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}

public class ModAsset {
    public string PathVirtual;
    public string FilePath;

    public ModAsset(string pathVirtual, string filePath) {
        PathVirtual = pathVirtual;
        FilePath = filePath;
    }

    public byte[] Data => File.ReadAllBytes(FilePath);
    public Stream Stream => File.OpenRead(FilePath);
    public string ReadAllText() => File.ReadAllText(FilePath);
}
