/*
 * Oshiro variant whose bounce handler wraps the stock one. It sets SuppressOshiroRefill on the
 * player's NoOshiroRefillComponent for the length of the original bounce call and clears it
 * afterwards.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/NoRefillOshiro")]
public class NoRefillOshiro : AngryOshiro
{
    private readonly Action<Player> orig_OnPlayerBounce;

    public NoRefillOshiro(EntityData data, Vector2 offset) : this(data.Position + offset, false)
    {
    }

    public NoRefillOshiro(Vector2 position, bool fromCutscene) : base(position, fromCutscene)
    {
        // Saved before being replaced so the wrapper can still run it.
        orig_OnPlayerBounce = bounceCollider.OnCollide;
        bounceCollider.OnCollide = OnPlayerBounce;
    }

    void OnPlayerBounce(Player player)
    {
        SantasGifts25.Components.NoOshiroRefillComponent component = player.Get<SantasGifts25.Components.NoOshiroRefillComponent>();
        if (component != null)
        {
            component.SuppressOshiroRefill = true;
        }
        orig_OnPlayerBounce(player);
        if (component != null)
        {
            component.SuppressOshiroRefill = false;
        }
    }
}
