using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts25.Entities;

/// <summary>
/// The spell-editor slideshow the pause menu replays (UI/SpellEditorTutorialMenu). It shows its
/// pages in order on the HUD: each page comes in over PageInTime, runs its Routine, and waits for
/// MenuConfirm. After the last page, Viewing turns false, the computer sound it was handed ends,
/// and the presentation removes itself.
/// </summary>
public class CustomPresentation : Entity
{
    public const float PageInTime = 0.5f;

    public readonly int ScreenWidth = 1920;
    public readonly int ScreenHeight = 1080;

    public bool Viewing = true;
    /// <summary>The atlas the pages' illustrations come from.</summary>
    public Atlas Gfx = GFX.Gui;
    public List<CustomPage> Pages = [new TMPage05()];
    public CustomPage CurrPage;
    /// <summary>0 to 1 while the current page comes in.</summary>
    public float PageEase;

    private readonly EventInstance usingSfx;

    public CustomPresentation(EventInstance usingSfx = null)
    {
        this.usingSfx = usingSfx;
        Tag = Tags.HUD;
        Add(new Coroutine(Routine()));
    }

    private IEnumerator Routine()
    {
        foreach (CustomPage page in Pages)
        {
            CurrPage = page;
            PageEase = 0f;
            page.Added(this);
            while (PageEase < 1f)
            {
                PageEase = Calc.Approach(PageEase, 1f, Engine.DeltaTime / PageInTime);
                yield return null;
            }
            yield return page.Routine();
            while (!Input.MenuConfirm.Pressed)
                yield return null;
            Input.MenuConfirm.ConsumePress();
        }

        if (usingSfx != null)
        {
            Audio.SetParameter(usingSfx, "end", 1f);
            Audio.Stop(usingSfx);
        }
        Viewing = false;
        RemoveSelf();
    }

    public override void Update()
    {
        base.Update();
        CurrPage?.Update();
    }

    public override void Render()
    {
        if (CurrPage == null)
            return;
        Draw.Rect(0f, 0f, ScreenWidth, ScreenHeight, CurrPage.ClearColor * PageEase);
        CurrPage.Render();
    }
}
