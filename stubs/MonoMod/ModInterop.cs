// Stand-in for MonoMod.ModInterop: [ModImportName] classes get their delegate fields filled from [ModExportName] classes.
using System;
using System.Linq;
using System.Reflection;

namespace MonoMod.ModInterop;

[AttributeUsage(AttributeTargets.Class)]
public class ModImportNameAttribute : Attribute {
    public string Name;
    public ModImportNameAttribute(string name) => Name = name;
}

[AttributeUsage(AttributeTargets.Class)]
public class ModExportNameAttribute : Attribute {
    public string Name;
    public ModExportNameAttribute(string name) => Name = name;
}

public static class ModInteropManager {
    /// <summary>Fills each static delegate field of the import class from the public static method of the same name
    /// and signature in a loaded class exported under the import's name. Fields with no export stay null.</summary>
    public static void ModInterop(this Type type) {
        string name = type.GetCustomAttribute<ModImportNameAttribute>()?.Name ?? type.FullName;
        var exports = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .Where(t => t.GetCustomAttribute<ModExportNameAttribute>()?.Name == name).ToList();
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)) {
            if (!typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
            MethodInfo invoke = field.FieldType.GetMethod("Invoke");
            Type[] args = invoke.GetParameters().Select(p => p.ParameterType).ToArray();
            MethodInfo export = exports.Select(t => t.GetMethod(field.Name, BindingFlags.Public | BindingFlags.Static, null, args, null))
                .FirstOrDefault(m => m != null && invoke.ReturnType.IsAssignableFrom(m.ReturnType));
            if (export != null) field.SetValue(null, export.CreateDelegate(field.FieldType));
        }
    }
}
