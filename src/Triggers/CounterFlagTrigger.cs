/*
 * On entry, sets a session flag whose name is the prefix followed by the named session counter's
 * current value; with the defaults and a counter of 3, the flag set is "flag_3".
 */
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.States;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Triggers;

[CustomEntity("SantasGifts25/CounterFlagTrigger")]
public class CounterFlagTrigger : Trigger
{
    readonly string _prefix;
    readonly string _counter;

    int Counter => SceneAs<Level>().Session.GetCounter(_counter);

    public CounterFlagTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        _prefix = data.Attr("prefix", "flag_");
        _counter = data.Attr("counter", "counter");
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        SceneAs<Level>().Session.SetFlag(_prefix + Counter.ToString(), true);
    }
}
