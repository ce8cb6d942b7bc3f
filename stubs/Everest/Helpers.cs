// Stand-in for the loader's helpers (Celeste.Mod.Helpers): the game's assembly as the entry assembly, and looser IL cursor searches.
using System;
using System.Reflection;
using Mono.Cecil.Cil;
using MonoMod.Cil;

namespace Celeste.Mod.Helpers;

public static class FakeAssembly {
    /// <summary>The assembly holding the game's classes (here the stand-in assembly), to look game types up by name.</summary>
    public static Assembly GetFakeEntryAssembly() => typeof(Everest).Assembly;
}

public static class ILCursorExtensions {
    /// <summary>
    /// The span of the predicates matched in order from <paramref name="start"/> on, other instructions allowed
    /// between them; the end is the index after the last matched instruction, or -1 when they do not all match.
    /// </summary>
    private static int MatchEnd(ILCursor cursor, int start, Func<Instruction, bool>[] predicates) {
        int at = start;
        for (int p = 0; p < predicates.Length; p++, at++) {
            while (at < cursor.Instrs.Count && !predicates[p](cursor.Instrs[at])) {
                if (p == 0) return -1;
                at++;
            }
            if (at >= cursor.Instrs.Count) return -1;
        }
        return at;
    }

    /// <summary>Moves to the start (from, stepping to to) whose in-order match ends by limit and is shortest; the nearest wins ties.</summary>
    private static bool GotoBestFit(ILCursor cursor, MoveType moveType, Func<Instruction, bool>[] predicates, int from, int to, int step, int limit) {
        int bestStart = -1, bestEnd = -1;
        for (int start = from; start != to; start += step) {
            int end = MatchEnd(cursor, start, predicates);
            if (end < 0 || end > limit) continue;
            if (bestStart < 0 || end - start < bestEnd - bestStart) (bestStart, bestEnd) = (start, end);
        }
        if (bestStart < 0) return false;
        cursor.Index = moveType == MoveType.After ? bestEnd : bestStart;
        return true;
    }

    /// <summary>Like TryGotoNext, but the matched instructions need not be adjacent: the tightest match after the cursor wins.</summary>
    public static bool TryGotoNextBestFit(this ILCursor cursor, MoveType moveType, params Func<Instruction, bool>[] predicates) =>
        GotoBestFit(cursor, moveType, predicates, cursor.Index, cursor.Instrs.Count, 1, cursor.Instrs.Count);

    /// <summary>Like TryGotoPrev, but the matched instructions need not be adjacent: the tightest match ending before the cursor wins.</summary>
    public static bool TryGotoPrevBestFit(this ILCursor cursor, MoveType moveType, params Func<Instruction, bool>[] predicates) =>
        GotoBestFit(cursor, moveType, predicates, cursor.Index - 1, -1, -1, cursor.Index);
}
