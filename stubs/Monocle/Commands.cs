// Stand-in for Monocle's debug console: [Command] methods registered by name and run with typed arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Monocle;

[AttributeUsage(AttributeTargets.Method)]
public class Command : Attribute {
    public string Name;
    public string Help;
    public Command(string name, string help) {
        Name = name;
        Help = help;
    }
}

public class Commands {
    private readonly Dictionary<string, MethodInfo> commands = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Where Log writes; the host prints it.</summary>
    public Action<string> Output = Console.WriteLine;
    /// <summary>Whether the debug console is open: the host has none, so it stays closed.</summary>
    public bool Open;

    /// <summary>Registers every static [Command] method of an assembly.</summary>
    public void Register(Assembly assembly) {
        foreach (Type type in assembly.GetTypes())
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (method.GetCustomAttribute<Command>() is Command c) commands[c.Name] = method;
    }

    public bool Has(string name) => commands.ContainsKey(name);
    public IEnumerable<string> Names => commands.Keys;

    /// <summary>Runs a command; missing arguments take the parameter's default.</summary>
    public void ExecuteCommand(string name, string[] args) {
        if (!commands.TryGetValue(name, out MethodInfo method)) {
            Log("Command '" + name + "' not found!");
            return;
        }
        ParameterInfo[] ps = method.GetParameters();
        object[] values = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++) {
            Type t = ps[i].ParameterType;
            if (i >= args.Length) values[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (t.IsValueType ? Activator.CreateInstance(t) : null);
            else if (t == typeof(string)) values[i] = args[i];
            else if (t == typeof(bool)) values[i] = args[i] == "1" || args[i].Equals("true", StringComparison.OrdinalIgnoreCase);
            else values[i] = Convert.ChangeType(args[i], t, CultureInfo.InvariantCulture);
        }
        try {
            method.Invoke(null, values);
        } catch (TargetInvocationException e) {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }

    public void Log(object obj) => Output(obj?.ToString() ?? "null");
    public void Log(object obj, Color color) => Log(obj);
}
