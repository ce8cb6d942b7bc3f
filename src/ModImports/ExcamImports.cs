/*
 * Static delegate fields that ModInterop fills from the "ExtendedCameraDynamics" exports. The zoom
 * members return IEnumerator for use as coroutines, and Get_CameraReferenceFrame looks up an
 * entity by string.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.SantasGifts25.ModImports;

[ModImportName("ExtendedCameraDynamics")]
public static class ExcamImports {
    public static Func<Level, Vector2, float, float, IEnumerator> Level_ZoomToFocus;
    public static Func<Level, float, IEnumerator> Level_ZoomBack;
    public static Func<Level, Entity, float, IEnumerator> Level_ZoomToCameraReferenceFrame;
    public static Func<Level, string, Entity> Get_CameraReferenceFrame;
    public static Action<Level, object> Level_ForceZoomToCameraFocus;
}
