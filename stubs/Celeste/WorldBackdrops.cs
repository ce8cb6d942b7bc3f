// Stand-in for the game's backdrops (stylegrounds) and the renderers of backdrops, lighting, bloom and the hi-res snow.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

/// <summary>One styleground layer, updated each frame by its renderer; drawing is the renderer's.</summary>
public abstract class Backdrop {
    public bool Visible = true;
    public HashSet<string> Tags = new();
    public BackdropRenderer Renderer;

    protected Backdrop() { }

    public virtual void Update(Scene scene) { }
    public virtual void Render(Scene scene) { }
    public virtual void Ended(Scene scene) { }
}

/// <summary>Keeps a list of backdrops and updates them; Render belongs to the renderer, not rebuilt headless.</summary>
public class BackdropRenderer : Renderer {
    public List<Backdrop> Backdrops = new();
    public bool usingSpritebatch;
    private bool usingLoopingSpritebatch;

    public override void Update(Scene scene) {
        foreach (Backdrop backdrop in Backdrops.ToList()) {
            backdrop.Renderer = this;
            backdrop.Update(scene);
        }
    }

    public void Ended(Scene scene) {
        foreach (Backdrop backdrop in Backdrops.ToList()) backdrop.Ended(scene);
    }

    public override void Render(Scene scene) {
        foreach (Backdrop backdrop in Backdrops)
            if (backdrop.Visible) {
                backdrop.Renderer = this;
                backdrop.Render(scene);
            }
        EndSpritebatch();
    }

    public void StartSpritebatchLooping(BlendState blendState) {
        usingSpritebatch = true;
        usingLoopingSpritebatch = true;
    }

    public void EndSpritebatch() {
        usingSpritebatch = false;
        usingLoopingSpritebatch = false;
    }
}

/// <summary>The lighting pass: darkness at Alpha, lit by the scene's VertexLights.</summary>
public class LightingRenderer : Renderer {
    public float Alpha = 0.1f;
}

/// <summary>The bloom pass, glowing the scene's BloomPoints.</summary>
public class BloomRenderer : Renderer { }

/// <summary>The hi-res snow drawn over menus and wipes.</summary>
public class HiresSnow : Renderer { }
