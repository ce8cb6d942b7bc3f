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
            public delegate void LoadLevelHandler(Celeste.Level level, Celeste.Player.IntroTypes playerIntro, bool isFromLoader);
            public static event LoadLevelHandler OnLoadLevel;
            internal static void LoadLevel(Celeste.Level level, Celeste.Player.IntroTypes intro, bool fromLoader) => OnLoadLevel?.Invoke(level, intro, fromLoader);
        }

        public static class Player {
            public static event Action<Celeste.Player> OnSpawn;
            public static event Action<Celeste.Player> OnDie;
            public static event Action<Celeste.Player> OnRegisterStates;
            internal static void Spawn(Celeste.Player player) => OnSpawn?.Invoke(player);
            internal static void Die(Celeste.Player player) => OnDie?.Invoke(player);
            internal static void RegisterStates(Celeste.Player player) => OnRegisterStates?.Invoke(player);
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
                foreach (Entities.CustomEventAttribute a in t.GetCustomAttributes<Entities.CustomEventAttribute>())
                    foreach (string id in a.IDs) Events[id] = t;
        }

        public static void RegisterBackdrops(Assembly assembly) {
            foreach (Type t in assembly.GetTypes())
                foreach (Backdrops.CustomBackdropAttribute a in t.GetCustomAttributes<Backdrops.CustomBackdropAttribute>())
                    foreach (string id in a.IDs) Backdrops[id] = t;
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
