// Stand-in for MonoMod.Utils.DynamicData: reads and writes an object's members by name (private ones too), and keeps extra named data beside it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MonoMod.Utils;

/// <summary>
/// Unlike MonoMod's DynamicData, which derives from DynamicObject so it can also be used through C#
/// dynamic, this stub is a plain class, so members are reached only through Get, Set, TryGet,
/// Invoke and the indexer.
/// </summary>
public class DynamicData {
    private static readonly ConditionalWeakTable<object, DynamicData> table = new();
    private static readonly ConditionalWeakTable<object, Dictionary<string, object>> extras = new();
    private static readonly Dictionary<Type, Dictionary<string, object>> staticExtras = new();
    private const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    /// <summary>The extra named data of the target, shared by every DynamicData made for the same object.</summary>
    private readonly Dictionary<string, object> extra;
    public object Target { get; }
    public Type TargetType { get; }

    public DynamicData(object obj) : this(obj.GetType(), obj) { }
    public DynamicData(Type type, object obj = null) {
        TargetType = type;
        Target = obj;
        if (obj != null) extra = extras.GetValue(obj, _ => new());
        else if (!staticExtras.TryGetValue(type, out extra)) staticExtras[type] = extra = new();
    }

    public static DynamicData For(object obj) => table.GetValue(obj, o => new DynamicData(o));

    private MemberInfo Find(string name) {
        for (Type t = TargetType; t != null; t = t.BaseType) {
            if (t.GetField(name, Flags | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
            if (t.GetProperty(name, Flags | BindingFlags.DeclaredOnly) is PropertyInfo p) return p;
        }
        return null;
    }

    public object Get(string name) => Find(name) switch {
        FieldInfo f => f.GetValue(Target),
        PropertyInfo p => p.GetValue(Target),
        _ => extra.TryGetValue(name, out object v) ? v : null,
    };

    public T Get<T>(string name) => Get(name) is T v ? v : default;

    public bool TryGet(string name, out object value) {
        MemberInfo m = Find(name);
        if (m == null && !extra.ContainsKey(name)) { value = null; return false; }
        value = Get(name);
        return true;
    }

    public bool TryGet<T>(string name, out T value) {
        bool found = TryGet(name, out object v);
        value = v is T t ? t : default;
        return found && (v is T || v == null);
    }

    public void Set(string name, object value) {
        switch (Find(name)) {
            case FieldInfo f: f.SetValue(Target, value); break;
            case PropertyInfo p: p.SetValue(Target, value); break;
            default: extra[name] = value; break;
        }
    }

    public object Invoke(string name, params object[] args) {
        for (Type t = TargetType; t != null; t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                if (m.Name == name && m.GetParameters().Length == args.Length) {
                    try { return m.Invoke(Target, args); } catch (TargetInvocationException e) {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
        throw new MissingMethodException(TargetType.FullName, name);
    }

    public T Invoke<T>(string name, params object[] args) => (T)Invoke(name, args);

    public object this[string name] { get => Get(name); set => Set(name, value); }
}
