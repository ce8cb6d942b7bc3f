/*
 * Renders one page of a custom presentation: a spiral transition, a custom clear color, an
 * outlined title and two displays. Each display shows an animated texture sequence on a white
 * backing box, with justified info text beneath it. Added creates the displays, Update advances
 * each display's frame clock, and Render draws the title first and then each display on top.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts25.Entities;

public class TMPage05 : CustomPage
{
    private List<Display> displays = [];

    public TMPage05()
    {
        Transition = Transitions.Spiral;
        ClearColor = Calc.HexToColor("fff2cc");
    }

    public override void Added(CustomPresentation presentation)
    {
        base.Added(presentation);

        // The two displays sit at 28% and 72% of the page width, 600 units above the bottom edge,
        // so a 1920-wide page puts them at x 537.6 and 1382.4.
        displays.Add(new Display(new Vector2(Width * 0.28f, Height - 600), Dialog.Get("SSC2025_grog_INFO1"), "activatorA", new Vector2(-50f, 20f), Presentation));
        displays.Add(new Display(new Vector2(Width * 0.72f, Height - 600), Dialog.Get("SSC2025_grog_INFO2"), "activator/sequence", new Vector2(-50f, -35f), Presentation));
    }

    public override IEnumerator Routine()
    {
        yield return 0.5f;
    }

    public override void Update()
    {
        foreach (Display display in displays) {
            display.Update();
        }
    }

    public override void Render()
    {
        ActiveFont.DrawOutline(Dialog.Clean("SSC2025_grog_TITLE5"), new Vector2(128, 100), Vector2.Zero, Vector2.One * 1.5f, Color.White, 2f, Color.Black);
        foreach (Display display in displays) {
            display.Render();
        }
    }

    private class Display
    {
        public Vector2 Position;

        public FancyText.Text Info;

        private Coroutine routine;

        private float xEase;

        private float time;

        private List<MTexture> textures;

        public Display(Vector2 position, string text, string tutorial, Vector2 tutorialOffset, CustomPresentation Presentation)
        {
            Position = position;
            // The info text wraps at 896 width and is drawn black at 60% opacity.
            Info = FancyText.Parse(text, 896, 8, 1f, Color.Black * 0.6f);
            routine = new Coroutine(Routine());
            textures = Presentation.Gfx.GetAtlasSubtextures(tutorial);
        }

        private IEnumerator Routine()
        {
            xEase = 0.1f;
            while (true) {
                yield return 0;
            }
        }

        public void Update()
        {
            // This advances 15 units per second, so Render shows 15 frames per second. With 4
            // frames, a time of 9.7 gives 9.7 % 4 = 1.7, which truncates to frame 1.
            time += Engine.DeltaTime * 15f;
            routine.Update();
        }

        public void Render()
        {
            MTexture tex = textures[(int)(time % textures.Count)];
            // The box matches the texture drawn at 0.75 scale plus 10 units of padding per side,
            // centered on Position. A 200x100 frame gives a 170x95 box.
            Draw.Rect(Position - new Vector2(10f + tex.Width * 0.75f / 2f, 10 + tex.Height * 0.75f / 2f), 20f + tex.Width * 0.75f, 20f + tex.Height * 0.75f, Color.White);
            // Each line of text is centered horizontally 200 units below Position, at 0.8 scale.
            Info.DrawJustifyPerLine(Position + Vector2.UnitY * 200f, new Vector2(0.5f, 0f), Vector2.One * 0.8f);
            tex.DrawCentered(Position, Color.White, 0.75f);
        }
    }
}
