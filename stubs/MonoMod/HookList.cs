// Stand-in for MonoMod's On-hook detours: each hooked method keeps its hooks here and runs through them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MonoMod;

/// <summary>
/// The hooks of one method. Invoke runs the last added hook outermost; each hook's orig is the next inner hook,
/// and the innermost orig is the method's own body.
/// </summary>
public sealed class HookList<TOrig, THook> where TOrig : Delegate where THook : Delegate {
    private readonly List<THook> hooks = new();
    private readonly TOrig body;
    private TOrig chain;

    public HookList(TOrig body) => this.body = body;

    public int Count => hooks.Count;

    public void Add(THook hook) { hooks.Add(hook); chain = null; }
    public void Remove(THook hook) { hooks.Remove(hook); chain = null; }

    public TOrig Invoke => chain ??= Build();

    private TOrig Build() {
        TOrig inner = body;
        var invoke = typeof(TOrig).GetMethod("Invoke");
        foreach (THook hook in hooks) {
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var call = Expression.Invoke(Expression.Constant(hook), new Expression[] { Expression.Constant(inner) }.Concat(ps));
            inner = Expression.Lambda<TOrig>(call, ps).Compile();
        }
        return inner;
    }
}
