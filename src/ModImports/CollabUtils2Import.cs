/*
 * Declares a delegate field that MonoMod's ModInterop fills from the named export set.
 */
using MonoMod.ModInterop;
using System;

namespace Celeste.Mod.SantasGifts25.ModImports
{
    [ModImportName("CollabUtils2.ReturnToLobbyHelper")]
    public static class Collabutils2Import
    {
        public static Action TriggerReturnToLobby;
    }
}
