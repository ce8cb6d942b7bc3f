/*
 * Plays a short scene where the player walks up beside the NavAgent, turns right and slumps down,
 * then either ends the chapter or shows one line of dialog. Whether the chapter ends is decided
 * once, at construction, from whether the session's remaining time has reached zero. OnBegin, the
 * coroutine Do and OnEnd all branch on that flag.
 */
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using Celeste.Mod.SantasGifts25.ModImports;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

[Tracked]
public class AlexEndCutscene : CutsceneEntity
{
    private Player Maddy;
    private NavAgent.NavAgent Alex;
    public AlexEndCutscene(Player player, NavAgent.NavAgent alex) : base()
    {
        Maddy = player;
        Alex = alex;
        // Set here rather than in OnBegin, so a timer change after construction doesn't alter the
        // outcome; a FunRemaining of 0 or less means the chapter ends.
        EndingChapterAfter = SantasGifts25Module.Session.FunRemaining <= 0;
    }

    public override void OnBegin(Level level)
    {
        // State 11 is put back to 0 in OnEnd only on the path where the chapter doesn't end.
        Maddy.StateMachine.State = 11;

        if (EndingChapterAfter)
        {
            level.TimerStopped = true;
        }

        Add(new Coroutine(Do()));
    }

    public override void OnEnd(Level level)
    {
        if (EndingChapterAfter)
        {
            level.RegisterAreaComplete();
            Audio.SetMusic(null);
            Audio.SetAmbience(null);
            // The early return means the player's state is left as it is while the lobby return
            // runs.
            Collabutils2Import.TriggerReturnToLobby.Invoke();

            return;
        }

        Maddy.StateMachine.State = 0;
    }

    public IEnumerator Do()
    {
        // The player stops 16 pixels left of the NavAgent, then turns right toward it.
        yield return Maddy.DummyWalkTo(Alex.X - 16f);

        yield return 0.1f;
        Maddy.Facing = Facings.Right;
        yield return 1f;

        Maddy.Duck();
        yield return 0.1f;

        // With auto-animate off, the "downed" animation and the 1.7 by 0.8 squash stay on screen
        // instead of being replaced by the player's automatic animation.
        Maddy.DummyAutoAnimate = false;
        Maddy.Sprite.Play("downed");
        Maddy.Sprite.Scale = new Vector2(1.7f, 0.8f);
        Dust.BurstFG(Maddy.Position, (float)Math.PI * 0.5f);
        yield return 4f;

        if (!EndingChapterAfter)
        {
            yield return Textbox.Say("SSC2025_lilacisle__end_success_sitting");
            // Removing the talk component stops the sitting line from being started again.
            Alex.Remove(Alex.Get<TalkComponent>());
        }

        EndCutscene(Level);
    }
}
