/*
 * Drives the game from text commands. LoadModule finds everest.yaml and loads the module DLL it
 * names. Each command line then goes through Execute, which loads maps through ReadMap and Load,
 * steps frames, holds keys, sets the player's state, position and flags, and prints what it sees.
 * Load, Run and Press all act on the shared Engine.Scene, so player and flag commands report
 * nothing useful until a map is loaded. Logger and console output go to the same writer as the
 * host's own lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using YamlDotNet.Serialization;

namespace SantasGifts25.Example;

/// <summary>
/// The host's part: loads the module named by everest.yaml the way the loader does, loads map files and runs
/// the commands of the example, one a line.
/// </summary>
public class Host {
    public EverestModule Module { get; private set; }
    public TextWriter Out { get; }

    public Host(TextWriter output) {
        Out = output;
        // Module log messages and console command results land in the same writer as the host's
        // own lines.
        Logger.Output = output.WriteLine;
        Engine.Commands.Output = output.WriteLine;
    }

    /// <summary>
    /// Null whenever the current scene is not a Level, such as before the first load; the flag
    /// commands check this before using the session.
    /// </summary>
    public Level Level => Engine.Scene as Level;
    /// <summary>
    /// The player is looked up through the tracker on every read, so a newly spawned player is
    /// found; the result is null when there is no scene.
    /// </summary>
    public Player Player => Engine.Scene?.Tracker.GetEntity<Player>();

    /// <summary>Finds everest.yaml above the working folder, loads the DLL it names and the module in it.</summary>
    public void LoadModule() {
        // The working folder is searched first, then the folder the program runs from.
        string root = FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory);
        if (root == null) {
            Out.WriteLine("No everest.yaml found: no module loaded");
            return;
        }
        Everest.Content.Root = root;
        // Only the first entry of the yaml list is used, and an empty list throws; keys the
        // metadata type lacks are skipped rather than failing the read.
        var meta = new DeserializerBuilder().IgnoreUnmatchedProperties().Build()
            .Deserialize<List<EverestModuleMetadata>>(File.ReadAllText(Path.Combine(root, "everest.yaml"))).First();
        // The DLL path is relative to the program's folder, not to the folder holding
        // everest.yaml.
        string dll = Path.Combine(AppContext.BaseDirectory, meta.DLL);
        Assembly assembly = File.Exists(dll) ? Assembly.LoadFrom(dll) : null;
        // A missing DLL leaves Module null, and every later use of Module checks for that.
        Module = assembly == null ? null : Everest.LoadModule(assembly, meta);
        Out.WriteLine(Module == null ? $"No module found in {meta.DLL}" : $"Loaded module {meta.Name} {meta.Version} ({Module.GetType().FullName})");
    }

    private static string FindUp(string dir) {
        // Climbs from dir towards the filesystem root, so the nearest folder holding everest.yaml
        // wins.
        for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "everest.yaml"))) return d.FullName;
        return null;
    }

    public void Unload() => Module?.Unload();

    /// <summary>Reads a map file: levels with their tiles, entities, triggers and nodes; backdrops.</summary>
    public static MapData ReadMap(string path) {
        // The map is XML: level children hold solids, bg, entity and trigger elements, entities
        // and triggers hold node children, and backdrop and foreground children describe styles.
        XElement root = XDocument.Load(path).Root;
        var map = new MapData { Filename = path };
        // The SID is the bare file name, so maps/test.xml gives test.
        map.Area.SID = Path.GetFileNameWithoutExtension(path);
        map.Data.SID = map.Area.SID;
        foreach (XElement lx in root.Elements("level")) {
            // Missing attributes fall back to the name a, position 0,0 and a size of 320 by 184.
            var level = new LevelData(Attr(lx, "name", "a")) {
                Bounds = new Rectangle(Int(lx, "x"), Int(lx, "y"), Int(lx, "width", 320), Int(lx, "height", 184)),
                Solids = lx.Element("solids")?.Value ?? "",
                Bg = lx.Element("bg")?.Value ?? "",
                Music = Attr(lx, "music", ""),
            };
            foreach (XElement ex in lx.Elements().Where(e => e.Name == "entity" || e.Name == "trigger")) {
                // Values keeps every attribute except name, id, x and y, as strings, so width,
                // height and custom keys can also be read through it.
                var data = new EntityData {
                    ID = Int(ex, "id"),
                    Name = Attr(ex, "name", ""),
                    Level = level,
                    Position = new Vector2(Int(ex, "x"), Int(ex, "y")),
                    Width = Int(ex, "width"),
                    Height = Int(ex, "height"),
                    Nodes = ex.Elements("node").Select(n => new Vector2(Int(n, "x"), Int(n, "y"))).ToArray(),
                    Values = ex.Attributes().Where(a => a.Name != "name" && a.Name != "id" && a.Name != "x" && a.Name != "y")
                        .ToDictionary(a => a.Name.LocalName, a => (object)a.Value),
                };
                (ex.Name == "trigger" ? level.Triggers : level.Entities).Add(data);
                // Spawns are in world coordinates: a player at (16, 32) in a room at (320, 0) adds
                // a spawn at (336, 32).
                if (data.Name == "player") level.Spawns.Add(level.Position + data.Position);
            }
            map.Levels.Add(level);
        }
        // Styles keep every attribute as a string, including name.
        foreach (XElement bx in root.Elements().Where(e => e.Name == "backdrop" || e.Name == "foreground")) {
            var element = new BinaryPacker.Element { Name = Attr(bx, "name", "") };
            foreach (XAttribute a in bx.Attributes()) element.Attributes[a.Name.LocalName] = a.Value;
            (bx.Name == "foreground" ? map.ForegroundsData : map.BackgroundsData).Add(element);
        }
        return map;
    }

    private static string Attr(XElement e, string name, string def) => e.Attribute(name)?.Value ?? def;
    /// <summary>
    /// An absent attribute, or one that is not a plain integer such as 1.5, gives def; the
    /// invariant culture keeps parsing independent of the machine's locale.
    /// </summary>
    private static int Int(XElement e, string name, int def = 0) =>
        int.TryParse(e.Attribute(name)?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;

    /// <summary>Leaves the current level (save and quit), then starts a new session on the map in the given room (the first by default).</summary>
    public void Load(string path, string room = null) {
        MapData map = ReadMap(path);
        var session = new Session(map);
        if (room != null) session.Level = room;
        // The room is checked before the current level is left, so a bad room name keeps the
        // running level as it is.
        if (session.LevelData == null) {
            Out.WriteLine($"No room {room ?? "at all"} in {path}");
            return;
        }
        Level?.Exit(LevelExit.Mode.SaveAndQuit);
        // A fresh module session is created before the Level is built, so the new level's entities
        // start from new session data.
        Module?.CreateSession();
        Engine.Scene = new Level(session);
        Engine.SwitchScene();
        Out.WriteLine($"Loaded {Path.GetFileName(path)}, room {session.Level} {session.LevelData.Bounds}");
    }

    public void Run(int frames) {
        // Each step is one frame; a count of zero or less runs nothing.
        for (int i = 0; i < frames; i++) Engine.Step();
    }

    /// <summary>The keys behind a button name: the game's Input, a module setting's binding, or a keyboard key.</summary>
    public List<Keys> KeysOf(string name) {
        // The game's Input buttons are tried first, then the module settings' bindings, then
        // keyboard key names, all ignoring case; the first match wins, so Jump means Input.Jump
        // even if a setting has the same name.
        if (typeof(Input).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) is VirtualButton button)
            return button.Keys;
        if (Module?._Settings?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(Module._Settings) is ButtonBinding binding)
            return binding.Keys;
        // Enum.TryParse also accepts a number such as 32; null means nothing matched.
        return Enum.TryParse(name, true, out Keys key) ? new List<Keys> { key } : null;
    }

    /// <summary>
    /// Holds a button, or several joined by '+', for the given frames while the scene runs, then lets go; MouseLeft
    /// and MouseRight hold the mouse's buttons.
    /// </summary>
    public bool Press(string name, int frames = 1) {
        // Jump+Dash+MouseLeft holds two buttons and the left mouse button together.
        string[] names = name.Split('+');
        bool left = names.Contains("MouseLeft", StringComparer.OrdinalIgnoreCase), right = names.Contains("MouseRight", StringComparer.OrdinalIgnoreCase);
        // The mouse names are removed before the lookup, so they never go through KeysOf.
        List<List<Keys>> keys = names.Except(["MouseLeft", "MouseRight"], StringComparer.OrdinalIgnoreCase).Select(KeysOf).ToList();
        // If any name is unknown, nothing is held and no frames run.
        if (keys.Any(k => k == null || k.Count == 0)) return false;
        // Only the first key bound to each button is held.
        foreach (List<Keys> k in keys) MInput.Keyboard.Hold(k[0], true);
        MInput.Mouse.Hold(left, right);
        Run(frames);
        foreach (List<Keys> k in keys) MInput.Keyboard.Hold(k[0], false);
        MInput.Mouse.Hold(false, false);
        return true;
    }

    /// <summary>Puts the player in a state given by its registered name or its number; false when there is none.</summary>
    public bool EnterState(string name) {
        StateMachine machine = Player?.StateMachine;
        if (machine == null) return false;
        // A word matches a state's registered name or its number written as text; -1 means neither
        // matched.
        int state = Enumerable.Range(0, machine.StateCount).FirstOrDefault(i => machine.GetStateName(i).Equals(name, StringComparison.OrdinalIgnoreCase) || i.ToString() == name, -1);
        if (state < 0) return false;
        machine.State = state;
        return true;
    }

    /// <summary>Runs one command line; false for an empty line.</summary>
    public void Execute(string line) {
        // Empty words are dropped, so extra spaces do no harm; a line whose first word starts with
        // # is ignored.
        string[] args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0 || args[0].StartsWith('#')) return;
        // Numbers use a dot as the decimal point on any locale; a missing or malformed argument
        // throws, and Program reports it.
        float F(int i) => float.Parse(args[i], CultureInfo.InvariantCulture);
        switch (args[0]) {
            case "load":
                Load(args[1], args.Length > 2 ? args[2] : null);
                break;
            case "run":
                // With no count, one frame runs; the message repeats the count as it was typed.
                Run(args.Length > 1 ? int.Parse(args[1]) : 1);
                Out.WriteLine($"Ran {(args.Length > 1 ? args[1] : "1")} frames; {PlayerLine()}");
                break;
            case "press":
                int frames = args.Length > 2 ? int.Parse(args[2]) : 1;
                Out.WriteLine(Press(args[1], frames) ? $"Pressed {args[1]} for {frames} frames; {PlayerLine()}" : $"No button {args[1]}");
                break;
            case "state":
                Out.WriteLine(EnterState(args[1]) ? $"State {Player.StateMachine.GetStateName(Player.StateMachine.State)}; {PlayerLine()}" : $"No state {args[1]}");
                break;
            case "aim":
                MInput.Stick = new Vector2(F(1), F(2));
                Out.WriteLine($"Aim {MInput.Stick}");
                break;
            case "player":
                if (Player is Player p) {
                    p.Position = new Vector2(F(1), F(2));
                    // Speed is cleared so the player does not carry old momentum to the new
                    // position.
                    p.Speed = Vector2.Zero;
                }
                Out.WriteLine(PlayerLine());
                break;
            case "flag":
                if (Level == null) { Out.WriteLine("No level loaded"); break; }
                // Any third word other than on turns the flag off.
                if (args.Length > 2) Level.Session.SetFlag(args[1], args[2] == "on");
                Out.WriteLine($"Flag {args[1]}: {(Level.Session.GetFlag(args[1]) ? "on" : "off")}");
                break;
            case "flags":
                if (Level == null) { Out.WriteLine("No level loaded"); break; }
                // Flags are sorted; counters and sliders print in the session's own order.
                Out.WriteLine("Flags: " + string.Join(", ", Level.Session.Flags.OrderBy(f => f)));
                Out.WriteLine("Counters: " + string.Join(", ", Level.Session.Counters.Select(c => $"{c.Key}={c.Value}")));
                Out.WriteLine("Sliders: " + string.Join(", ", Level.Session.Sliders.Select(s => $"{s.Key}={s.Value.ToString(CultureInfo.InvariantCulture)}")));
                break;
            case "entities":
                foreach (Entity e in Engine.Scene?.Entities.ToArray() ?? Array.Empty<Entity>()) {
                    if (e == Engine.Scene.HelperEntity) continue;
                    Out.WriteLine($"{e.GetType().FullName} at ({e.X}, {e.Y})" + (e.SourceData != null ? $" [{e.SourceData.Name}]" : ""));
                }
                break;
            case "data":
                var yaml = new SerializerBuilder().Build();
                Out.WriteLine("Settings:\n" + yaml.Serialize(Module?._Settings));
                Out.WriteLine("Session:\n" + yaml.Serialize(Module?._Session));
                Out.WriteLine("SaveData:\n" + yaml.Serialize(Module?._SaveData));
                break;
            case "scene":
                Out.WriteLine(Engine.Scene?.GetType().FullName ?? "No scene");
                break;
            default:
                // Any other word goes to the engine's command console, with the remaining words as
                // its arguments.
                Engine.Commands.ExecuteCommand(args[0], args.Skip(1).ToArray());
                break;
        }
    }

    /// <summary>
    /// The status line that run, press, state and player append to their reports.
    /// </summary>
    private string PlayerLine() => Player is Player p
        ? $"player at ({p.X}, {p.Y}) speed ({p.Speed.X}, {p.Speed.Y}) state {p.StateMachine.State}"
        : "no player";
}
