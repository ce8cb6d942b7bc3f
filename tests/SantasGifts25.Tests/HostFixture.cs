using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SantasGifts25.Example;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SantasGifts25.Tests;

/// <summary>One host for the whole run, as the game loads a module once; each test loads its own map.</summary>
public static class TestHost {
    private static readonly object gate = new();
    private static Host host;
    public static readonly StringWriter Log = new();

    public static Host Get() {
        lock (gate) {
            if (host == null) {
                Directory.SetCurrentDirectory(typeof(TestHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                    .First(a => a.Key == "ModuleRoot").Value);
                host = new Host(Log);
                host.LoadModule();
            }
            return host;
        }
    }

    public static string Map(string name) => Path.Combine(AppContext.BaseDirectory, "Maps", name);

    /// <summary>Runs commands and returns what they printed.</summary>
    public static string Run(params string[] lines) {
        Host h = Get();
        int start = Log.GetStringBuilder().Length;
        foreach (string line in lines) h.Execute(line);
        return Log.GetStringBuilder().ToString(start, Log.GetStringBuilder().Length - start);
    }
}
