using Microsoft.Xna.Framework;
using System.Collections;

namespace Celeste.Mod.SantasGifts25.Entities;

/// <summary>
/// One page of a CustomPresentation, drawn on the HUD (1920 by 1080). A page gets its presentation
/// in Added, then its Routine runs; the presentation moves on when the player confirms after it.
/// </summary>
public abstract class CustomPage
{
    /// <summary>How the page comes in; the renderer draws it, the page's timing is the same.</summary>
    public enum Transitions { Spiral }

    public Transitions Transition = Transitions.Spiral;
    public Color ClearColor = Color.White;
    public CustomPresentation Presentation;

    public int Width => Presentation.ScreenWidth;
    public int Height => Presentation.ScreenHeight;

    public virtual void Added(CustomPresentation presentation)
    {
        Presentation = presentation;
    }

    public abstract IEnumerator Routine();

    public virtual void Update() { }

    public virtual void Render() { }
}
