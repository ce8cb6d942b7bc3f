// Stand-in for what the loader adds to the game's classes: custom player states, the sub-HUD tag, safe texture access.
using System;
using System.Collections;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod;

public static class PlayerExtensions {
    /// <summary>
    /// Appends a state to the player's StateMachine, its callbacks bound to this player, and returns its number.
    /// </summary>
    public static int AddState(this Player player, string name, Func<Player, int> update, Func<Player, IEnumerator> coroutine = null,
        Action<Player> begin = null, Action<Player> end = null) =>
        player.StateMachine.AddState(name, () => update(player), coroutine == null ? null : () => coroutine(player),
            begin == null ? null : () => begin(player), end == null ? null : () => end(player));
}

/// <summary>The loader's own entity tags.</summary>
public static class TagsExt {
    /// <summary>Entities drawn by the sub-HUD renderer, between gameplay and the HUD.</summary>
    public static readonly BitTag SubHUD = new("subHUD");
}

public static class VirtualTextureExtensions {
    extension(VirtualTexture texture) {
        /// <summary>The GPU texture, loaded if need be (without a GPU there is none: null).</summary>
        public Texture2D Texture_Safe => texture.Texture;
    }
}
