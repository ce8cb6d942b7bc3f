/*
 * On entry, clears the cloud dash and shadow dash session flags kept by other helper mods and sets
 * the dream tunnel dash count to zero, so every one of these is removed, not decremented.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.States;
using Microsoft.Xna.Framework;
using static Celeste.Mod.CommunalHelper.DashStates.DreamTunnelDash;
using static Celeste.Mod.MaxHelpingHand.Module.MaxHelpingHandModuleSession;

namespace Celeste.Mod.SantasGifts25.Triggers;

[CustomEntity("SantasGifts25/CustomDashRemover")]
public class CustomDashRemover : Trigger
{
    public CustomDashRemover(EntityData data, Vector2 offset) : base(data, offset) { }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        Anonhelper.AnonModule.Session.HasCloudDash = false;
        CherryHelper.CherryHelper.Session.HasShadowDash = false;
        DreamTunnelDashCount = 0;
    }
}
