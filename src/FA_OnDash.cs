/*
 * An activator that drives its linked triggers while the player is in the dash state and
 * dash-attacking.
 */
namespace Celeste.Mod.SantasGifts25;

public class FA_OnDash : FakeActivator
{
    public FA_OnDash(Plugins.TriggerPlugin source) : base(source) { }
    public FA_OnDash() : this(null) { }
    public override bool Condition(Player player, Level level) => player.StateMachine.State == Player.StDash && player.DashAttacking;
    public override FakeActivator ctor(Plugins.TriggerPlugin source) => new FA_OnDash(source);
}
