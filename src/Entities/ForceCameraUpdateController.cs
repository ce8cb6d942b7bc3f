/*
 * While present, forces the player's camera to update every frame and sets the scene's CanRetry
 * member to true through DynamicData.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/ForceCameraUpdateController")]
public class ForceCameraUpdateController : Entity
{
    private Player Player;
    private DynamicData data;
    public ForceCameraUpdateController() : base(Vector2.Zero) { }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // Update dereferences this player, so a Player must be tracked when the scene wakes.
        Player = scene.Tracker.GetEntity<Player>();
        data = DynamicData.For(Scene);
    }

    public override void Update()
    {
        base.Update();
        Player.ForceCameraUpdate = true;
        data.Set("CanRetry", true);
    }
}
