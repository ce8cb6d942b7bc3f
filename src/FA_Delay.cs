/*
 * An activator whose Condition never holds, so Update never fires it; entering it starts a
 * coroutine that activates its linked triggers after half a second.
 */
using System.Collections;
using Celeste.Mod.SantasGifts25.Plugins;

namespace Celeste.Mod.SantasGifts25;

public class FA_Delay(TriggerPlugin source) : FakeActivator(source)
{
    public FA_Delay() : this(null) { }
    public override bool Condition(Player player, Level level) => false;
    public override FakeActivator ctor(Plugins.TriggerPlugin source) => new FA_Delay(source);

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        // With no components, no delay is running, so entering again during the wait starts no
        // second timer.
        if (this.Components.Count == 0)
            this.Add(new Coroutine(DelayRoutine(player), true));
    }

    private IEnumerator DelayRoutine(Player player)
    {
        yield return 0.5f;
        ActivateAll();
        yield break;
    }
}
