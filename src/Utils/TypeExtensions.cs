/*
 * True when a type equals another or derives from it; IsSubclassOf alone is false for the same
 * type.
 */
using System;

namespace Celeste.Mod.SantasGifts25.Utils;

public static class TypeExtensions{
    public static bool IsOrIsSubclassOf(this Type potentialDerived, Type potentialBase){
        return potentialDerived.IsSubclassOf(potentialBase) || potentialDerived == potentialBase;
    }
}
