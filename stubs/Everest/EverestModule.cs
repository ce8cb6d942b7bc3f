// Stand-in for the loader's module base class and its Settings/Session/SaveData bases.
using System;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod;

public class EverestModuleMetadata {
    public string Name;
    public string Version;
    public string DLL;
}

public abstract class EverestModule {
    public EverestModuleMetadata Metadata = new();
    public virtual Type SettingsType => null;
    public virtual Type SessionType => null;
    public virtual Type SaveDataType => null;
    public EverestModuleSettings _Settings;
    public EverestModuleSession _Session;
    public EverestModuleSaveData _SaveData;

    public abstract void Load();
    public abstract void Unload();
    public virtual void Initialize() { }
    public virtual void LoadContent(bool firstLoad) { }

    /// <summary>Creates the settings and save data from their types, as the loader does when the module loads.</summary>
    public virtual void LoadSettings() {
        // Only default instances are made here. The loader's LoadSettings also reads the module's
        // settings saved on disk, and it loads save data per save file; this stub does neither.
        if (SettingsType != null) _Settings = (EverestModuleSettings)Activator.CreateInstance(SettingsType);
        _Settings?.InitBindings();
        if (SaveDataType != null) _SaveData = (EverestModuleSaveData)Activator.CreateInstance(SaveDataType);
    }

    /// <summary>A new session for each new level session.</summary>
    public virtual void CreateSession() {
        if (SessionType != null) _Session = (EverestModuleSession)Activator.CreateInstance(SessionType);
    }
}

public class EverestModuleSettings {
    /// <summary>Gives every ButtonBinding property its default keys.</summary>
    public void InitBindings() {
        foreach (var prop in GetType().GetProperties()) {
            if (prop.PropertyType != typeof(ButtonBinding) || !prop.CanWrite) continue;
            var def = (DefaultButtonBindingAttribute)Attribute.GetCustomAttribute(prop, typeof(DefaultButtonBindingAttribute));
            var binding = new ButtonBinding();
            // Only the default key is applied, and the attribute's gamepad Button is ignored. The
            // loader binds both the default button and the default key.
            if (def != null && def.Key != Keys.None) binding.Button.Keys.Add(def.Key);
            prop.SetValue(this, binding);
        }
    }
}

public class EverestModuleSession { }
public class EverestModuleSaveData { }

/// <summary>A module setting bound to keys; reads like a VirtualButton.</summary>
public class ButtonBinding {
    [YamlDotNet.Serialization.YamlIgnore] public VirtualButton Button { get; } = new(0.08f);
    public System.Collections.Generic.List<Keys> Keys => Button.Keys;
    [YamlDotNet.Serialization.YamlIgnore] public bool Check => Button.Check;
    [YamlDotNet.Serialization.YamlIgnore] public bool Pressed => Button.Pressed;
    [YamlDotNet.Serialization.YamlIgnore] public bool Released => Button.Released;
    public void ConsumePress() => Button.ConsumePress();
    public void ConsumeBuffer() => Button.ConsumeBuffer();
}

[AttributeUsage(AttributeTargets.Property)]
public class DefaultButtonBindingAttribute : Attribute {
    public Buttons Button;
    public Keys Key;
    public DefaultButtonBindingAttribute(Buttons button, Keys key) {
        Button = button;
        Key = key;
    }
}

public enum LogLevel { Verbose, Debug, Info, Warn, Error }

/// <summary>Writes log lines to standard output.</summary>
public static class Logger {
    private static readonly System.Collections.Generic.Dictionary<string, LogLevel> levels = new();
    public static Action<string> Output = Console.WriteLine;

    public static void SetLogLevel(string tag, LogLevel level) => levels[tag] = level;

    public static void Log(LogLevel level, string tag, string message) {
        if (levels.TryGetValue(tag, out LogLevel min) && level < min) return;
        Output($"({level}) [{tag}] {message}");
    }

    public static void Log(string tag, string message) => Log(LogLevel.Verbose, tag, message);
    public static void Verbose(string tag, string message) => Log(LogLevel.Verbose, tag, message);
    public static void Debug(string tag, string message) => Log(LogLevel.Debug, tag, message);
    public static void Info(string tag, string message) => Log(LogLevel.Info, tag, message);
    public static void Warn(string tag, string message) => Log(LogLevel.Warn, tag, message);
    public static void Error(string tag, string message) => Log(LogLevel.Error, tag, message);
    public static void LogDetailed(Exception e, string tag = null) => Log(LogLevel.Error, tag ?? "error", e.ToString());
}
