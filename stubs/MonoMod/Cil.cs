// Stand-in for MonoMod.Cil: an IL context (a method's instruction list) and a cursor that searches and edits it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil;

/// <summary>Where a cursor stands after a search: before the match, or after it.</summary>
public enum MoveType { Before, AfterLabel, After }

/// <summary>
/// The instructions of one method, as an IL hook sees them. The stand-in game has no IL, so a context built for
/// a hook holds an empty list unless one is handed in.
/// </summary>
public class ILContext {
    public delegate void Manipulator(ILContext il);

    public MethodBase Method { get; }
    public List<Instruction> Instrs { get; }

    public ILContext(MethodBase method, IEnumerable<Instruction> instrs = null) {
        Method = method;
        Instrs = instrs?.ToList() ?? new List<Instruction>();
        Relink();
    }

    /// <summary>Sets each instruction's Previous/Next and Offset after an edit.</summary>
    internal void Relink() {
        int offset = 0;
        for (int i = 0; i < Instrs.Count; i++) {
            Instrs[i].Previous = i > 0 ? Instrs[i - 1] : null;
            Instrs[i].Next = i + 1 < Instrs.Count ? Instrs[i + 1] : null;
            Instrs[i].Offset = offset;
            offset += Instrs[i].GetSize();
        }
    }

    public override string ToString() => Method == null ? "(no method)" : $"{Method.DeclaringType?.FullName}::{Method.Name}";
}

/// <summary>
/// A position between two instructions of an ILContext (0 = before the first, Instrs.Count = after the last).
/// Searches move it; Emit inserts at it and moves past what it inserted.
/// </summary>
public class ILCursor {
    private int index;

    public ILContext Context { get; }
    public List<Instruction> Instrs => Context.Instrs;

    public ILCursor(ILContext context) => Context = context;

    /// <summary>The position; a negative value counts from the end (-1 is after the last instruction).</summary>
    public int Index {
        get => index;
        set {
            if (value < 0) value += Instrs.Count + 1;
            if (value < 0 || value > Instrs.Count) throw new IndexOutOfRangeException($"Cursor index {value} outside 0..{Instrs.Count}");
            index = value;
        }
    }

    public Instruction Next => index < Instrs.Count ? Instrs[index] : null;
    public Instruction Prev => index > 0 ? Instrs[index - 1] : null;

    private bool MatchesAt(int start, Func<Instruction, bool>[] predicates) {
        if (start < 0 || start + predicates.Length > Instrs.Count) return false;
        for (int i = 0; i < predicates.Length; i++)
            if (!predicates[i](Instrs[start + i])) return false;
        return true;
    }

    private void MoveTo(int start, int length, MoveType moveType) => index = moveType == MoveType.After ? start + length : start;

    /// <summary>Finds the predicates matching consecutive instructions from the cursor on; false if none.</summary>
    public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) {
        for (int start = index; start + predicates.Length <= Instrs.Count; start++)
            if (MatchesAt(start, predicates)) {
                MoveTo(start, predicates.Length, moveType);
                return true;
            }
        return false;
    }

    public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);

    /// <summary>Finds the nearest match that ends before the cursor; false if none.</summary>
    public bool TryGotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates) {
        for (int start = index - predicates.Length; start >= 0; start--)
            if (MatchesAt(start, predicates)) {
                MoveTo(start, predicates.Length, moveType);
                return true;
            }
        return false;
    }

    public bool TryGotoPrev(params Func<Instruction, bool>[] predicates) => TryGotoPrev(MoveType.Before, predicates);

    public ILCursor GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) =>
        TryGotoNext(moveType, predicates) ? this : throw new KeyNotFoundException($"No match found after index {index} in {Context}");

    public ILCursor GotoNext(params Func<Instruction, bool>[] predicates) => GotoNext(MoveType.Before, predicates);

    public ILCursor GotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates) =>
        TryGotoPrev(moveType, predicates) ? this : throw new KeyNotFoundException($"No match found before index {index} in {Context}");

    public ILCursor GotoPrev(params Func<Instruction, bool>[] predicates) => GotoPrev(MoveType.Before, predicates);

    /// <summary>Inserts an instruction at the cursor and moves past it.</summary>
    public ILCursor Emit(Instruction instr) {
        Instrs.Insert(index, instr);
        index++;
        Context.Relink();
        return this;
    }

    public ILCursor Emit(OpCode opcode) => Emit(Instruction.Create(opcode));

    /// <summary>An instruction with any operand (a local's index, a delegate), which Cecil's factory would not take.</summary>
    private static Instruction Make(OpCode opcode, object operand) {
        Instruction instr = Instruction.Create(OpCodes.Nop);
        instr.OpCode = opcode;
        instr.Operand = operand;
        return instr;
    }

    public ILCursor Emit(OpCode opcode, object operand) => Emit(Make(opcode, operand));

    /// <summary>Inserts a call of the delegate: it takes its arguments from the stack and leaves its result there.</summary>
    public ILCursor EmitDelegate<T>(T cb) where T : Delegate => Emit(Make(OpCodes.Call, cb));

    public ILCursor EmitLdarg0() => Emit(OpCodes.Ldarg_0);

    public ILCursor EmitLdloc(int index) => index switch {
        0 => Emit(OpCodes.Ldloc_0),
        1 => Emit(OpCodes.Ldloc_1),
        2 => Emit(OpCodes.Ldloc_2),
        3 => Emit(OpCodes.Ldloc_3),
        _ => Emit(OpCodes.Ldloc, index),
    };

    public ILCursor EmitStloc(int index) => index switch {
        0 => Emit(OpCodes.Stloc_0),
        1 => Emit(OpCodes.Stloc_1),
        2 => Emit(OpCodes.Stloc_2),
        3 => Emit(OpCodes.Stloc_3),
        _ => Emit(OpCodes.Stloc, index),
    };
}

/// <summary>Tests of one instruction's opcode and operand, as hook code matches them.</summary>
public static class ILPatternMatchingExt {
    public static bool MatchRet(this Instruction instr) => instr.OpCode == OpCodes.Ret;
    public static bool MatchLdarg0(this Instruction instr) => instr.OpCode == OpCodes.Ldarg_0;

    public static bool MatchLdstr(this Instruction instr, string value) => instr.OpCode == OpCodes.Ldstr && instr.Operand as string == value;
    public static bool MatchLdcR4(this Instruction instr, float value) => instr.OpCode == OpCodes.Ldc_R4 && instr.Operand is float f && f == value;

    public static bool MatchLdcI4(this Instruction instr, int value) {
        OpCode op = instr.OpCode;
        if (op == OpCodes.Ldc_I4_M1) return value == -1;
        if (op.Code >= Code.Ldc_I4_0 && op.Code <= Code.Ldc_I4_8) return value == op.Code - Code.Ldc_I4_0;
        if (op == OpCodes.Ldc_I4_S) return instr.Operand is sbyte s && s == value;
        return op == OpCodes.Ldc_I4 && instr.Operand is int i && i == value;
    }

    public static bool MatchLdloc(this Instruction instr, out int index) {
        Code code = instr.OpCode.Code;
        if (code >= Code.Ldloc_0 && code <= Code.Ldloc_3) {
            index = code - Code.Ldloc_0;
            return true;
        }
        if (code == Code.Ldloc || code == Code.Ldloc_S) {
            index = instr.Operand switch { VariableReference v => v.Index, int i => i, _ => -1 };
            return index >= 0;
        }
        index = -1;
        return false;
    }

    public static bool MatchLdloc1(this Instruction instr) => instr.MatchLdloc(out int i) && i == 1;

    /// <summary>The Cecil spelling of a runtime type's full name (nested types with '/', generic arguments in '&lt;&gt;').</summary>
    private static string CecilName(Type type) {
        if (!type.IsGenericType) return type.FullName?.Replace('+', '/') ?? type.Name;
        string def = type.GetGenericTypeDefinition().FullName.Replace('+', '/');
        return $"{def}<{string.Join(",", type.GetGenericArguments().Select(CecilName))}>";
    }

    private static bool IsMember(object operand, Type type, string name) => operand switch {
        MemberReference r => r.Name == name && r.DeclaringType?.FullName == CecilName(type),
        MemberInfo m => m.Name == name && m.DeclaringType == type,
        _ => false,
    };

    private static bool IsCall(Instruction instr) => instr.OpCode == OpCodes.Call || instr.OpCode == OpCodes.Callvirt;

    public static bool MatchCall(this Instruction instr, Type type, string name) => instr.OpCode == OpCodes.Call && IsMember(instr.Operand, type, name);
    public static bool MatchCall<T>(this Instruction instr, string name) => instr.MatchCall(typeof(T), name);
    public static bool MatchCallvirt(this Instruction instr, Type type, string name) => instr.OpCode == OpCodes.Callvirt && IsMember(instr.Operand, type, name);
    public static bool MatchCallvirt<T>(this Instruction instr, string name) => instr.MatchCallvirt(typeof(T), name);
    public static bool MatchCallOrCallvirt(this Instruction instr, Type type, string name) => IsCall(instr) && IsMember(instr.Operand, type, name);
    public static bool MatchCallOrCallvirt<T>(this Instruction instr, string name) => instr.MatchCallOrCallvirt(typeof(T), name);

    /// <summary>A call of exactly this method: the same runtime method, or a reference with its type, name and parameter count.</summary>
    public static bool MatchCallOrCallvirt(this Instruction instr, MethodBase method) => IsCall(instr) && instr.Operand switch {
        MethodBase m => m == method,
        MethodReference r => IsMember(r, method.DeclaringType, method.Name) && r.Parameters.Count == method.GetParameters().Length,
        _ => false,
    };

    public static bool MatchLdfld<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Ldfld && IsMember(instr.Operand, typeof(T), name);
    public static bool MatchLdsfld<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Ldsfld && IsMember(instr.Operand, typeof(T), name);
}
