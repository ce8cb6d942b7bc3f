// Stand-in for the FrostHelper mod: its toggle swap block, custom spinner, EntityData colour extension and activator event export.
using System;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.ModInterop;

namespace FrostHelper;

/// <summary>A solid block placed with a node to swap to; keeps both ends.</summary>
[CustomEntity("FrostHelper/ToggleSwapBlock")]
public class ToggleSwapBlock : Solid {
    public Vector2 Start, End;

    public ToggleSwapBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
        Start = Position;
        End = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
    }
}

/// <summary>A spinner: a round hazard that kills the player on touch.</summary>
[Tracked]
[CustomEntity("FrostHelper/CustomSpinner")]
public class CustomSpinner : Entity {
    public CustomSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) => Collider = new Circle(6f);

    public override void Update() {
        base.Update();
        if (Collidable && CollideFirst<Player>() is Player player) player.Die((player.Position - Position).SafeNormalize());
    }
}

public static class Extensions {
    /// <summary>The value of the key as a hex colour ("RRGGBB" or "RRGGBBAA"), else the default hex.</summary>
    public static Color GetColor(this EntityData data, string key, string defHex) {
        string hex = data.Attr(key, defHex).TrimStart('#');
        return hex.Length == 8 ? Calc.HexToColorWithAlpha(hex) : Calc.HexToColor(hex);
    }
}

/// <summary>The activator events other mods subscribe to by interop.</summary>
[ModExportName("FrostHelper.Events")]
public static class ActivatorEvents {
    private static readonly List<(string Mod, Action<Trigger, Trigger, Player> Handler)> handlers = new();

    /// <summary>Calls the handler (activator, activated trigger, player) each time an activator activates a trigger, until disposed.</summary>
    public static IDisposable OnActivatorActivate(string modName, Action<Trigger, Trigger, Player> handler) {
        var entry = (modName, handler);
        handlers.Add(entry);
        return new Subscription(() => handlers.Remove(entry));
    }

    /// <summary>Raised by an activator when it activates a trigger.</summary>
    public static void Activate(Trigger activator, Trigger activated, Player player) {
        foreach (var entry in handlers.ToArray()) entry.Handler(activator, activated, player);
    }

    private sealed class Subscription : IDisposable {
        private Action dispose;
        public Subscription(Action dispose) => this.dispose = dispose;
        public void Dispose() { dispose?.Invoke(); dispose = null; }
    }
}
