/*
 * Drives the 3D forest map through the shared test host with typed console commands, then reads
 * the engine's current scene to check the camera, named objects and UI texts. Each test first
 * loads the map and runs two frames. Face turns the camera by counting J/L presses. Walk calls
 * Face and then counts W presses from the ground distance, so every walk depends on the heading
 * Face leaves. Targets are points on the X/Z ground plane, and the camera's Y is its height.
 */
using System;
using System.Linq;
using Celeste.Mod.Celeste3DEngine;
using Microsoft.Xna.Framework;
using Xunit;

namespace SantasGifts25.Tests;

[Collection("host")]
public class ForestTests {
    /// <summary>
    /// These are read again on every access, so after each load they follow the new scene rather
    /// than one kept from before.
    /// </summary>
    private static Scene3D Scene3D => EngineEntity.CurrentScene;
    private static Camera3D Cam => Scene3D.MainCamera;
    /// <summary>
    /// Returns null when no object has the name, which the tests use to tell that an object has
    /// been removed.
    /// </summary>
    private static GameObject Named(string name) => Scene3D.GameObjects.FirstOrDefault(o => o.name == name);

    /// <summary>
    /// Centres the stick before loading, so no direction left over from an earlier test moves the
    /// camera during the two settling frames.
    /// </summary>
    private static void Load() => TestHost.Run("aim 0 0", $"load {TestHost.Map("biuforest-forest.xml")}", "run 2");

    /// <summary>Turns with J/L (1.35° a frame) to face a point of the ground.</summary>
    private static void Face(float x, float z) {
        Vector3 p = Cam.transform.Position;
        // Heading 0 looks down -Z: a point straight ahead at smaller Z gives atan2(0, positive) =
        // 0, and a point to the +X side at equal Z gives atan2(negative, 0) = -90.
        float want = MathHelper.ToDegrees(MathF.Atan2(-(x - p.X), -(z - p.Z)));
        // Wraps the turn into [-180, 180). Adding 540 before the second modulo keeps the value
        // positive, since C# % keeps the dividend's sign. Example: want 10 and yaw 350 give (-340
        // + 540) % 360 - 180 = 20, a positive turn, which is pressed as J.
        float d = ((want - Cam.transform.RotationEuler.Y) % 360f + 540f) % 360f - 180f;
        // Presses are rounded, so the heading can miss by up to 0.675°; a 20° turn gives
        // round(14.8) = 15 presses.
        int n = (int)MathF.Round(MathF.Abs(d) / 1.35f);
        if (n > 0) TestHost.Run($"press {(d > 0 ? "J" : "L")} {n}");
    }

    /// <summary>Walks with W (3 units a second) to a point of the ground, holding W <paramref name="extra"/> frames more.</summary>
    private static void Walk(float x, float z, int extra = 0) {
        Face(x, z);
        Vector3 p = Cam.transform.Position;
        // Ground covered per frame is 0.05 times the cosine of the pitch, so looking up or down
        // shortens each step; at pitch 0 a 6-unit walk is 120 presses.
        float step = 0.05f * MathF.Cos(MathHelper.ToRadians(Cam.transform.RotationEuler.X));
        TestHost.Run($"press W {(int)MathF.Round(Vector2.Distance(new(p.X, p.Z), new(x, z)) / step) + extra}");
    }

    /// <summary>
    /// The progress counter is the fifth text of the scene's only UICanvas; Single throws if the
    /// scene holds no canvas or more than one.
    /// </summary>
    private static string Counter => Scene3D.GameObjects.OfType<UICanvas>().Single().texts[4].textData.content;

    /// <summary>
    /// Clears the completion flag first, so only the end of the run can set it. The walks remove
    /// berry1 near the barn and berry3 and berry2 at the pedestal. Seventy frames later berry2 is
    /// back and the counter reads 4 of 7. The last walk climbs to height 10 and removes berry2
    /// again. The flag stays off through 660 frames and is set 60 frames later, with the 3D scene
    /// gone.
    /// </summary>
    [Fact]
    public void WalkingToEveryBerryUnloadsTheForestAndSetsTheFlag() {
        Load();
        TestHost.Run("flag 3D_LEVEL_COMPLETED off");
        Assert.Equal(1f, Cam.transform.Position.Y, 3);
        Walk(2, -6); Walk(-38.95f, -5); Walk(-38.95f, 1.5f); Walk(-39.3f, 5.6f);
        Assert.Null(Named("berry1"));
        Walk(-38.95f, 1.5f); Walk(-38.95f, -4);
        // The 82 extra frames make up for the time the walker is held still, since Walk counts
        // presses from distance alone.
        Walk(17.6f, 38.1f, 82); // the pedestal's scare holds the walker on the way
        Walk(19.7f, 40.5f);
        Assert.Null(Named("berry3"));
        Assert.Null(Named("berry2"));
        TestHost.Run("run 70");
        Assert.NotNull(Named("berry2"));
        Assert.Equal(": 4/7", Counter);
        Walk(30, -16.7f); Walk(38.6f, -16.7f);
        Assert.Equal(10f, Cam.transform.Position.Y, 2);
        Assert.Null(Named("berry2"));
        TestHost.Run("run 660");
        Assert.False(TestHost.Get().Level.Session.GetFlag("3D_LEVEL_COMPLETED"));
        TestHost.Run("run 60");
        Assert.Null(EngineEntity.CurrentScene);
        Assert.True(TestHost.Get().Level.Session.GetFlag("3D_LEVEL_COMPLETED"));
    }

    /// <summary>
    /// G swaps the layout, so W no longer moves the camera, the controls text shows ZQSD, and 20
    /// frames of Z move it about 1 unit at 0.05 a frame. B turns the single cone light off and then
    /// on again, and H hides the controls text.
    /// </summary>
    [Fact]
    public void LayoutKeySwapsWForZAndKeysToggleTorchAndControls() {
        Load();
        Vector3 start = Cam.transform.Position;
        TestHost.Run("press G");
        TestHost.Run("press W 20");
        Assert.Equal(start, Cam.transform.Position);
        Assert.Contains("ZQSD", Scene3D.GameObjects.OfType<UICanvas>().Single().texts[1].textData.content);
        TestHost.Run("press Z 20");
        Assert.True(Vector3.Distance(start, Cam.transform.Position) > 0.9f);

        ConeLight torch = Scene3D.GameObjects.OfType<ConeLight>().Single();
        TestHost.Run("press B");
        Assert.False(torch.enabled);
        TestHost.Run("run 1", "press B");
        Assert.True(torch.enabled);
        TestHost.Run("press H");
        Assert.False(Scene3D.GameObjects.OfType<UICanvas>().Single().texts[1].textData.visible);
    }

    /// <summary>
    /// The barn scare is enabled while the walker is inside and disabled once it walks back out.
    /// Walking toward x = 14.7 on the pedestal line stops short of 14.2, with the pedestal scare
    /// disabled, and 55 frames of W leave the position unchanged. After 20 more frames, repeating
    /// the same walks reaches 14.7 within 0.1, so the freeze happens only once.
    /// </summary>
    [Fact]
    public void TheBarnShowsItsScareInsideAndThePedestalFreezesTheWalkerOnce() {
        Load();
        Walk(2, -6); Walk(-38.95f, -5); Walk(-38.95f, 1.5f);
        Assert.True(Named("slenderBarn").enabled);
        Walk(-38.95f, -4);
        Assert.False(Named("slenderBarn").enabled);

        Walk(19.7f - 8f, 40.5f);
        Walk(19.7f - 5f, 40.5f);
        Vector3 caught = Cam.transform.Position;
        Assert.True(caught.X < 19.7f - 5.5f);
        Assert.False(Named("slenderPedestal").enabled);
        TestHost.Run("press W 55");
        Assert.Equal(caught, Cam.transform.Position);
        TestHost.Run("run 20");
        Walk(19.7f - 8f, 40.5f);
        Walk(19.7f - 5f, 40.5f);
        Assert.Equal(19.7f - 5f, Cam.transform.Position.X, 1);
    }

    /// <summary>
    /// 1300 frames of W toward x = 60 would cover 65 units at 0.05 a frame, yet X ends at exactly
    /// 60. 120 frames of K would tilt the view 162° at 1.35° a frame, but the pitch stops at -85°.
    /// </summary>
    [Fact]
    public void TheWalkStaysInsideItsSquareAndTheLookWithin85Degrees() {
        Load();
        Face(60, -2);
        TestHost.Run("press W 1300");
        Assert.Equal(60f, Cam.transform.Position.X, 3);
        TestHost.Run("press K 120");
        Assert.Equal(-85f, Cam.transform.RotationEuler.X, 3);
    }
}
