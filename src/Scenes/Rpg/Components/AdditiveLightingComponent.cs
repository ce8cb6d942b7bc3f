using Monocle;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Components;

// Restores the previous blend state after drawing, so additive blending doesn't break other light sources
public class AdditiveLightingComponent : Sprite {
    public AdditiveLightingComponent(Atlas atlas, string path) : base(atlas, path) {
    }

    // https://github.com/EverestAPI/Resources/wiki/Not-Making-Things-Explode
    public override void Render() {
        GraphicsDevice gd = Engine.Graphics.GraphicsDevice;
        BlendState curBlendState = gd.BlendState;
        // Keeps the current blend state so it can be put back after this sprite draws.
        gd.BlendState = BlendState.Additive;

        base.Render();

        // Put back right after drawing, or every later draw in the batch would also blend
        // additively.
        gd.BlendState = curBlendState;
    }
}
