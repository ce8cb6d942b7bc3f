// Stand-in for MonoMod.RuntimeDetour: an ILHook keeps its method and manipulator, but is never applied (the stand-ins have no IL to patch).
using System;
using System.Reflection;
using MonoMod.Cil;

namespace MonoMod.RuntimeDetour;

public class ILHook : IDisposable {
    public MethodBase Method { get; }
    public ILContext.Manipulator Manipulator { get; }

    /// <summary>Keeps the hook; applying it would run the manipulator over the method's IL, which the stand-in has not.</summary>
    public ILHook(MethodBase method, ILContext.Manipulator manipulator) {
        Method = method;
        Manipulator = manipulator;
    }

    /// <summary>Undoes the hook: nothing was applied, so nothing changes.</summary>
    public void Dispose() { }
}
