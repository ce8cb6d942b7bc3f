/*
 * Tracked so the scene tracker can list instances; its Condition always returns false, so Update
 * never fires it.
 */
namespace Celeste.Mod.SantasGifts25;

[Tracked(false)]
public class FA_OnJump(Plugins.TriggerPlugin source) : FakeActivator(source)
{
    public bool _ignoreNextJump = false;
    public FA_OnJump() : this(null) { }
    public override bool Condition(Player player, Level level) => false;
    public override FakeActivator ctor(Plugins.TriggerPlugin source) => new FA_OnJump(source);
}
