/*
 * Shows the end-of-run screen: a frame that slides from its starting position to the screen
 * origin, the run's stats read from the scene, a recap portrait, and either a single "Collect
 * Heart" option for a win or "New Run"/"Quit" for a loss. Update moves the selection with menu up
 * and down, wiggles the chosen label and, on the first confirm, either calls the scene's Win or
 * fades out and loads the level held in the scene's ReturnTo. The slide is advanced inside Render,
 * so it moves once per drawn frame. Awake hides the scene's Cursor entity while this menu is up.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;

public class EndMenu : RoguelikeEntity
{
    public MTexture Sprite;
    /// <summary>
    /// Follows the same cube-out curve as the slide, rising from 0 toward 1.
    /// </summary>
    private float alpha;
    /// <summary>
    /// Seconds since the slide began; the slide lasts one second.
    /// </summary>
    private float easeProgress;
    private Vector2 fromPosition;

    /// <summary>
    /// Cleared once the slide finishes, after which Position stays at the origin.
    /// </summary>
    private bool isEasing = true;

    /// <summary>
    /// Alternates between HighlightColorA and HighlightColorB every 0.1 seconds of raw time, so the
    /// selected label flashes.
    /// </summary>
    private Color HighlightColor = Color.White;

    private static readonly Color HighlightColorA = Calc.HexToColor("84FF54");
    private static readonly Color HighlightColorB = Calc.HexToColor("FCFF59");

    private Wiggler topWiggler;
    private Wiggler bottomWiggler;
    /// <summary>
    /// 0 is the top option and 1 the bottom; it starts at 0, so "New Run" is selected first and a
    /// winner's confirm counts as the top option.
    /// </summary>
    private int SelectedIndex;
    private readonly bool Winner;
    /// <summary>
    /// Latches on the first confirm, so further presses during the fade start no second wipe or Win
    /// call.
    /// </summary>
    private bool Confirmed;

    private bool TopSelected => SelectedIndex == 0;
    private bool BottomSelected => SelectedIndex == 1;

    public EndMenu(Vector2 position, bool winner = false) : base(position)
    {
        Sprite = GFX.Gui["SSC2025/garrodex/border1x"];
        fromPosition = Position;
        // HUD draws it in screen space; PauseUpdate keeps it updating while the game is paused.
        AddTag(Tags.HUD);
        AddTag(Tags.PauseUpdate);
        Winner = winner;
        topWiggler = Wiggler.Create(0.25f, 3f);
        // Raw delta time keeps the wiggle moving when the game's time rate is changed.
        topWiggler.UseRawDeltaTime = true;
        bottomWiggler = Wiggler.Create(0.25f, 3f);
        bottomWiggler.UseRawDeltaTime = true;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Tracker.GetEntity<Cursor>().Visible = false;
    }

    public override void Render()
    {
        base.Render();
        Sprite.Draw(Position);
        RenderStats();
        RenderOptions();
        RenderPortrait();

        if (!isEasing) return;

        // Example: at 0.5 s CubeOut gives 0.875, so the frame has covered 87.5% of the way from
        // fromPosition to the origin.
        easeProgress += Engine.DeltaTime;
        if (easeProgress >= 1f)
        {
            easeProgress = 1f;
            isEasing = false;

            // Snaps exactly to the origin, so the last eased step leaves no leftover offset.
            Position = new Vector2(0f, 0f);
            return;
        }

        Vector2 end = new Vector2(0f, 0f);
        Position = fromPosition + (end - fromPosition) * Ease.CubeOut(easeProgress);
        alpha = Ease.CubeOut(easeProgress);
    }

    private void RenderPortrait()
    {
        float offset = 671;
        SpriteBatch spriteBatch = Draw.SpriteBatch;
        // The portrait area sits at (1069, 200) relative to the frame.
        Vector2 imagePos = new Vector2(1740 - offset, 200);
        // The recap render target is drawn first, with the win or loss frame texture on top of it.
        spriteBatch.Draw(RpgBuffers.DeathRecap, Position + imagePos, Color.White);
        if (Winner)
        {
            GFX.Gui["SSC2025/garrodex/recapwin"].Draw(Position + imagePos);
        }
        else
        {
            GFX.Gui["SSC2025/garrodex/recap"].Draw(Position + imagePos);
        }
    }

    private void RenderStats()
    {
        ActiveFont.DrawOutline($"Damage Dealt: {Scene.DamageDealt}", Position + new Vector2(180, 180), Vector2.Zero,
            Vector2.One, Color.Lime, 2f, Color.Black);
        ActiveFont.DrawOutline($"Hits Taken: {Scene.HitsTaken}", Position + new Vector2(180, 244), Vector2.Zero,
            Vector2.One, Color.IndianRed, 2f, Color.Black);
        ActiveFont.DrawOutline($"Rooms Cleared: {Scene.RoomsCleared}", Position + new Vector2(180, 308), Vector2.Zero,
            Vector2.One, Color.White, 2f, Color.Black);

        // The format widens with the run time: 75.5 s shows as 01:15.500, and past an hour only
        // hours, minutes and seconds are shown.
        TimeSpan ts = TimeSpan.FromSeconds(Scene.TimeInMap);
        string str = ts.ToString(@"ss\.fff");
        if (Scene.TimeInMap > 60f)
        {
            str = ts.ToString(@"mm\:ss\.fff");
        }

        if (Scene.TimeInMap > 3600f)
        {
            str = ts.ToString(@"hh\:mm\:ss");
        }

        ActiveFont.DrawOutline($"Run Time: {str}", Position + new Vector2(180, 372), Vector2.Zero,
            Vector2.One, Color.White, 2f, Color.Black);
    }

    private void RenderOptions()
    {
        if (Winner)
        {
            // A winner has only this option. It is drawn in the flashing color in the lower slot
            // and is wiggled by the top wiggler, because SelectedIndex stays 0.
            ActiveFont.DrawOutline("Collect Heart", Position + new Vector2(180, 840f + topWiggler.Value * 6f),
                Vector2.Zero,
                Vector2.One, HighlightColor, 2f, Color.Black);
        }
        else
        {
            ActiveFont.DrawOutline("New Run", Position + new Vector2(180, 776f + topWiggler.Value * 6f), Vector2.Zero,
                Vector2.One,
                TopSelected ? HighlightColor : Color.White, 2f, Color.Black);
            ActiveFont.DrawOutline("Quit", Position + new Vector2(180, 840f + bottomWiggler.Value * 6f), Vector2.Zero,
                Vector2.One,
                BottomSelected ? HighlightColor : Color.White, 2f, Color.Black);
        }
    }

    public override void Update()
    {
        base.Update();
        topWiggler.Update();
        bottomWiggler.Update();

        if (!Winner)
        {
            // Only a losing run can move the selection; each move plays a rollover sound and
            // wiggles the newly chosen label.
            if (Input.MenuDown.Pressed && !BottomSelected)
            {
                SelectedIndex = 1;
                Audio.Play("event:/ui/main/rollover_down");
                bottomWiggler.Start();
            }

            if (Input.MenuUp.Pressed && !TopSelected)
            {
                SelectedIndex = 0;
                Audio.Play("event:/ui/main/rollover_up");
                topWiggler.Start();
            }
        }

        if (Input.MenuConfirm.Pressed && !Confirmed)
        {
            Confirmed = true;
            Audio.Play("event:/ui/main/button_select");
            if (TopSelected) topWiggler.Start();
            if (BottomSelected) bottomWiggler.Start();
            // The win is handed to the scene, and nothing else happens here.
            if (Winner)
            {
                Scene.Win();
                return;
            }

            if (TopSelected)
            {
                // The wipe fades out first. The callback then stops gameplay sounds, unpauses them
                // and releases the scene's audio snapshot. When a return level is set, it clears
                // that level's "playmap" flag, unloads the RPG buffers, reapplies the level's
                // audio and reloads it behind a fade-in wipe.
                new FadeWipe(Scene, false, () =>
                {
                    Audio.BusStopAll("bus:/gameplay_sfx");
                    Audio.PauseGameplaySfx = false;
                    Audio.ReleaseSnapshot(Scene.Snapshot);
                    Scene.Snapshot = null;
                    if (Scene.ReturnTo != null)
                    {
                        Scene.ReturnTo.Session.SetFlag("playmap", false);
                        RpgBuffers.Unload();
                        Scene.ReturnTo.Session.Audio.Apply();
                        new FadeWipe(Scene.ReturnTo, true);
                        Engine.Scene = new LevelLoader(Scene.ReturnTo.Session);
                    }
                });
            }

            if (BottomSelected)
            {
                // Same teardown as New Run, but it sets the "quitout" flag on the return session
                // and does not call RpgBuffers.Unload.
                new FadeWipe(Scene, false, () =>
                {
                    Audio.BusStopAll("bus:/gameplay_sfx");
                    Audio.PauseGameplaySfx = false;
                    Audio.ReleaseSnapshot(Scene.Snapshot);
                    Scene.Snapshot = null;
                    if (Scene.ReturnTo != null)
                    {
                        Scene.ReturnTo.Session.SetFlag("quitout");
                        Scene.ReturnTo.Session.Audio.Apply();
                        new FadeWipe(Scene.ReturnTo, true);
                        Engine.Scene = new LevelLoader(Scene.ReturnTo.Session);
                    }
                });
            }
        }

        // OnRawInterval fires once per 0.1 s of unscaled time, flipping the highlight between the
        // two colors.
        if (Scene.OnRawInterval(0.1f))
        {
            HighlightColor = HighlightColor == HighlightColorA ? HighlightColorB : HighlightColorA;
        }
    }
}
