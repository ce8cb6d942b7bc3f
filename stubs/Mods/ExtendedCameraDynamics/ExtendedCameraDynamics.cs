// Stand-in for the ExtendedCameraDynamics mod: camera reference frames placed in maps, and its zoom exports for ModInterop.
using System.Collections;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.ExtendedCameraDynamics;

/// <summary>A rectangle of the room, found by its key, that the camera can be zoomed to frame.</summary>
[CustomEntity("ExtendedCameraDynamics/CameraReferenceFrame")]
public class CameraReferenceFrame : Entity {
    public string Key;

    public CameraReferenceFrame(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Key = data.Attr("easyKey");
        Collider = new Hitbox(data.Width, data.Height);
    }
}

/// <summary>Zoom coroutines on the level's Zoom and ZoomFocusPoint (the point kept still on screen, in screen space).</summary>
[ModExportName("ExtendedCameraDynamics")]
public static class ExcamExports {
    /// <summary>Eases the zoom to <paramref name="zoom"/> around the world point <paramref name="focus"/> over the duration.</summary>
    public static IEnumerator Level_ZoomToFocus(Level level, Vector2 focus, float zoom, float duration) =>
        ZoomRoutine(level, focus - level.Camera.Position, zoom, duration);

    /// <summary>Eases the zoom back to 1 over the duration.</summary>
    public static IEnumerator Level_ZoomBack(Level level, float duration) =>
        ZoomRoutine(level, level.ZoomFocusPoint, 1f, duration);

    /// <summary>Eases the zoom so the frame fills the screen, focused on its centre.</summary>
    public static IEnumerator Level_ZoomToCameraReferenceFrame(Level level, Entity frame, float duration) =>
        ZoomRoutine(level, frame.Center - level.Camera.Position, FrameZoom(frame), duration);

    /// <summary>The level's reference frame with that key, or null.</summary>
    public static Entity Get_CameraReferenceFrame(Level level, string key) =>
        level.Entities.OfType<CameraReferenceFrame>().FirstOrDefault(f => f.Key == key);

    /// <summary>Sets the zoom at once: to a reference frame, or keeping the zoom, onto a world point.</summary>
    public static void Level_ForceZoomToCameraFocus(Level level, object focus) {
        if (focus is Entity frame) {
            level.Zoom = level.ZoomTarget = FrameZoom(frame);
            level.ZoomFocusPoint = frame.Center - level.Camera.Position;
        } else if (focus is Vector2 point) {
            level.Zoom = level.ZoomTarget;
            level.ZoomFocusPoint = point - level.Camera.Position;
        }
    }

    /// <summary>The zoom at which the frame's width fills the screen (1 for a frame with no width).</summary>
    private static float FrameZoom(Entity frame) => frame.Width > 0f ? Engine.Width / frame.Width : 1f;

    private static IEnumerator ZoomRoutine(Level level, Vector2 screenFocus, float zoom, float duration) {
        float fromZoom = level.Zoom;
        Vector2 fromFocus = level.ZoomFocusPoint;
        level.ZoomTarget = zoom;
        for (float t = 0f; t < 1f && duration > 0f; t += Engine.DeltaTime / duration) {
            float e = Ease.SineInOut(t);
            level.Zoom = MathHelper.Lerp(fromZoom, zoom, e);
            level.ZoomFocusPoint = Vector2.Lerp(fromFocus, screenFocus, e);
            yield return null;
        }
        level.Zoom = zoom;
        level.ZoomFocusPoint = screenFocus;
    }
}
