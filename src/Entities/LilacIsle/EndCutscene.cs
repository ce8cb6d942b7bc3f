/*
 * Runs the ending scene in two variants, success and failure, which share one choreography and
 * differ only in the dialog key, Theo's starting node and pose, and which getup action plays.
 * OnBegin spawns the ghost and Theo at named cutscene nodes, finds the NavAgent and starts
 * DoSuccess or DoFailure. Those first run Init to bring both characters into place, then hand a
 * list of timed actions to Textbox.Say. OnEnd lifts the retry and save-quit locks, removes the
 * spawned NPCs, snaps positions after a skip and sends the NavAgent to sit down.
 */
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

public class EndCutscene : CutsceneEntity
{
    public Player Maddy;

    public NavAgent.NavAgent Alex;

    public TheoNPC Theo;

    public GhostNPC Ghost;

    public bool success;


    public EndCutscene(Player player, bool succeed) : base(true, false)
    {
        Maddy = player;
        success = succeed;
    }

    public override void OnBegin(Level level)
    {
        if (success)
            Theo = new TheoNPC(CutsceneNode.Find("theo_held_pos").Position, false);
        else
            Theo = new TheoNPC(CutsceneNode.Find("theo_dead_pos").Position, true);

        level.Add(Ghost = new GhostNPC(CutsceneNode.Find("ghost_spawn").Position));
        level.Add(Theo);
        
        // The first NavAgent in the level is used as Alex by every later step.
        Alex = level.Entities.FindFirst<NavAgent.NavAgent>();
        Add(new Coroutine(success ? DoSuccess() : DoFailure()));

        // Retry and save-and-quit stay locked until OnEnd turns them back on.
        level.CanRetry = false;
        level.SaveQuitDisabled = true;
    }

    public override void OnEnd(Level level)
    {
        Maddy.StateMachine.State = 0;
        level.CanRetry = true;
        level.SaveQuitDisabled = false;
        Ghost.RemoveSelf();
        Theo.RemoveSelf();
        // After a skip the walks may not have reached their targets, so both characters are placed
        // at the walk nodes' X directly.
        if (WasSkipped)
        {
            Maddy.X = CutsceneNode.Find("maddy_walkto_pos_0").X;
            Alex.X = CutsceneNode.Find("alex_walkto_pos_0").X;
        }
        // Runs for both outcomes, skipped or not; the target is Theo's dead-position X even when
        // Theo started at the held position.
        Alex.DoGoal(new AgentGoalSitDown(CutsceneNode.Find("theo_dead_pos").X));
        // The zoom-back coroutine is added to the player, not to this entity, so it doesn't depend
        // on the cutscene entity staying in the scene.
        Maddy.Add(new Coroutine(ModImports.ExcamImports.Level_ZoomBack.Invoke(Level, 1f)));
    }

    /// <summary>
    /// Moves the NavAgent through its virtual input, so its own movement code does the walking. It
    /// waits until the agent is grounded and in StNormal, holds right until X is no more than 2
    /// below the target, and holds left only if X ended more than 2 above it. For a target of 100
    /// starting at 90, it holds right until X reaches 98.
    /// </summary>
    public IEnumerator AlexDummyWalkTo(NavAgent.NavAgent alex, float x)
    {
        while (!alex.OnGround() || alex.StateMachine.State != NavAgent.NavAgent.StNormal)
            yield return null;

        alex.StateMachine.State = NavAgent.NavAgent.StNormal;

        while (alex.X < x - 2f)
        {
            alex.vInput.JoyX = 1;
            yield return null;
        }
        while (alex.X > x + 2f)
        {
            alex.vInput.JoyX = -1;
            yield return null;
        }
        // Releasing the input stops the agent from walking on after the coroutine ends.
        alex.vInput.JoyX = 0;
    }

    public IEnumerator DoSuccess()
    {
        yield return Init();

        // These functions are the dialog's trigger list and are matched by position; DoFailure
        // passes the same list with only the fifth entry changed, so any insertion or reordering
        // has to be made in both.
        yield return Textbox.Say("SSC2025_lilacisle__end_success",
            PanToScene, GhostBossFakeout, AlexPutsAwaySpray, DropTheo, TheoGetup, MadelineLooksLeft, AlexBeginFacepalm, 
            AlexEndFacepalm, AlexPointAtError, AlexAngry, AlexPointAtMaddy, MadelineLooksRight, AlexRelaxes, TheoJumpOff);

        EndCutscene(Level);
    }
    public IEnumerator DoFailure()
    {
        yield return Init();

        yield return Textbox.Say("SSC2025_lilacisle__end_failure",
            PanToScene, GhostBossFakeout, AlexPutsAwaySpray, DropTheo, TheoGetupKnifed, MadelineLooksLeft, AlexBeginFacepalm,
            AlexEndFacepalm, AlexPointAtError, AlexAngry, AlexPointAtMaddy, MadelineLooksRight, AlexRelaxes, TheoJumpOff);

        EndCutscene(Level);
    }

    public IEnumerator Init()
    {
        while (Maddy.StateMachine.State == 10)
            yield return null;

        Maddy.StateMachine.State = 11;
        // Neither walk is awaited: Init returns right after starting them, so the dialog can begin
        // while the characters are still moving.
        Maddy.Add(new Coroutine(MaddyDummyWalkToThenLookUp()));

        var alexcor = AlexDummyWalkTo(Alex, CutsceneNode.Find("alex_walkto_pos_0").X);

        // While a boost goal is running, the walk is handed over through swapTo instead of
        // replacing it; any other goal or follow routine is replaced by the walk.
        if (Alex.GoalRoutine != null && Alex.CurrentGoal is AgentGoalMadelineBoost boostGoal)
            boostGoal.swapTo = alexcor;
        else
        {
            Alex.CurrentGoal = null;
            Alex.GoalRoutine = new Coroutine(alexcor);
        }
    }

    public IEnumerator MaddyDummyWalkToThenLookUp()
    {
        yield return Maddy.DummyRunTo(CutsceneNode.Find("maddy_walkto_pos_0").X);

        // Turning auto-animate off keeps lookUp showing after the run; GhostBossFakeout turns it
        // back on before the player jumps.
        Maddy.DummyAutoAnimate = false;
        Maddy.Sprite.Play("lookUp");
        yield return null;
    }

    public IEnumerator PanToScene()
    {
        yield return CustomCutsceneTrigger.ZoomToFrame(Level, "main", 1f);
    }

    /// <summary>
    /// The ghost appears, the player hops back, and the ghost then charges left at the NavAgent and
    /// is sprayed until it shows an error. The NavAgent is put into StDummy so that the animations
    /// played here drive its sprite.
    /// </summary>
    public IEnumerator GhostBossFakeout()
    {
        yield return 0.5f;
        Ghost.Appear(Level);
        Maddy.DummyAutoAnimate = true;

        yield return 0.1f;
        Maddy.Jump();
        Maddy.Speed.X = -50f;

        yield return 0.5f;
        Alex.StateMachine.State = NavAgent.NavAgent.StDummy;
        Alex.Sprite.Play("open_bag");

        yield return 3f;
        Ghost.Sprite.Play("giggle");

        yield return 0.3f;
        Alex.Sprite.Play("look_up_bag");


        yield return 0.5f;
        Ghost.Vanish();
        yield return 1f;

        Ghost.Position = CutsceneNode.Find("ghost_charge_start").Position;
        Ghost.Appear(Level);
        Ghost.Sprite.Play("knife_holdup_start");

        yield return 1.75f;
        Alex.Sprite.Play("pull_bag");

        yield return 0.25f;
        Ghost.Sprite.Play("knife_charge");
        SlashFx.Burst(Ghost.Position, (float)Math.PI);
        Level.Shake();

        // Opening burst of the charge: 0.05 s at 300 px/s moves the ghost about 15 pixels before
        // the zoom starts.
        for (float timer = 0f; timer < 0.05f; timer += Engine.DeltaTime)
        {
            Ghost.X -= Engine.DeltaTime * 300f;

            if(Level.OnInterval(0.2f))
                TrailManager.Add(Ghost, Color.White, 0.1f);

            yield return null;
        }

        // Started as a separate coroutine and not awaited, so the ghost keeps charging while the
        // camera moves.
        Add(new Coroutine(CustomCutsceneTrigger.ZoomToFrame(Level, "2", 1f)));

        while (Ghost.X > Alex.X + 48)
        {
            Ghost.X -= Engine.DeltaTime * 300f;

            if (Level.OnInterval(0.2f))
                TrailManager.Add(Ghost, Color.White, 0.1f);

            yield return null;
        }
        // Snapped because the last frame's step can carry the ghost past the 48-pixel mark.
        Ghost.X = Alex.X + 48;

        // Waits for the pull_bag animation to finish while the ghost creeps left at 10 px/s.
        while (Alex.Sprite.Animating)
        {
            Ghost.X -= 10 * Engine.DeltaTime;
            yield return null;
        }

        // White spray particles, emitted 4 per frame at 9 pixels right and 12 pixels up from the
        // NavAgent in the three loops below.
        ParticleType p = new ParticleType()
        {
            SourceChooser = ParticleTypes.Dust.SourceChooser,
            Color = Color.White,
            Acceleration = new Vector2(0, 4f),
            LifeMin = 0.3f,
            LifeMax = 1f,
            Size = 0.7f, 
            SizeRange = 0.2f, 
            Direction = (float)Math.PI / 2, DirectionRange = 0.5f, 
            SpeedMin = 50f, SpeedMax = 150f, 
            RotationMode = ParticleType.RotationModes.Random, 
            ScaleOut = true, UseActualDeltaTime = true,
        };

        Alex.Sprite.Play("spray");
        Ghost.Sprite.Play("defeat");
        // The spray lasts for the whole defeat animation, then 0.1 s while the ghost drifts, then
        // 0.5 s more after the ghost moves to depth 100.
        while (Ghost.Sprite.Animating)
        {
            Ghost.X -= 10 * Engine.DeltaTime;
            Ghost.Y -= Engine.DeltaTime * 1.5f;

            Dust.BurstFG(Alex.Position + new Vector2(9, -12), (float)Math.PI*0f, 4, 5f, p);

            yield return null;
        }

        for (float timer = 0f; timer < 0.1f; timer += Engine.DeltaTime)
        {
            Ghost.X -= 2 * Engine.DeltaTime;
            Ghost.Y -= Engine.DeltaTime * 3f;

            Dust.BurstFG(Alex.Position + new Vector2(9, -12), (float)Math.PI * 0f, 4, 5f, p);

            yield return null;
        }

        Ghost.Depth = 100;
        Ghost.Sprite.Play("not_responding");

        for (float timer = 0f; timer < 0.5f; timer += Engine.DeltaTime)
        {
            Dust.BurstFG(Alex.Position + new Vector2(9, -12), (float)Math.PI * 0f, 4, 5f, p);

            yield return null;
        }

        Alex.Sprite.Play("done_spraying");
        yield return 3.5f;
        Ghost.Sprite.Play("error_message");
        yield return 1.5f;
    }


    public IEnumerator AlexPutsAwaySpray()
    {
        Alex.Sprite.Play("away_bag");
        yield return 1f;
    }

    /// <summary>
    /// Like the short actions after it, this one waits, changes one facing or animation, then waits
    /// again; those delays set the timing around each dialog trigger.
    /// </summary>
    public IEnumerator MadelineLooksLeft()
    {
        yield return 0.3f;
        Maddy.Facing = Facings.Left;
        yield return 0.5f;
    }

    public IEnumerator MadelineLooksRight()
    {
        yield return 0.3f;
        Maddy.Facing = Facings.Right;
        yield return 0.5f;
    }

    public IEnumerator AlexBeginFacepalm()
    {
        yield return 0.5f;
        Alex.Sprite.Play("facepalm");
        yield return 1.5f;
    }

    public IEnumerator AlexEndFacepalm()
    {
        yield return 0.5f;
        Alex.Sprite.Play("facepalm_tear");
        yield return 0.3f;
    }

    public IEnumerator AlexPointAtError()
    {
        yield return 0.5f;
        Alex.Sprite.Play("point_at_ghost");
        yield return 0.3f;
    }
    public IEnumerator AlexAngry()
    {
        yield return 0.1f;
        Alex.Sprite.Play("angry");
        yield return 0.1f;
    }

    public IEnumerator AlexPointAtMaddy()
    {
        yield return 0.5f;
        Alex.Sprite.Play("point_at_maddy");
        yield return 0.3f;
    }
    public IEnumerator AlexRelaxes()
    {
        yield return 0.5f;
        Alex.Sprite.Play("idle");
        yield return 0.3f;
    }

    /// <summary>
    /// Theo falls from his spawn point, speeding up at 900 px/s² to at most 240 px/s. He is snapped
    /// to the NavAgent's Y on arrival, so he lands at its height even if the last step overshoots.
    /// </summary>
    public IEnumerator DropTheo()
    {
        yield return 0.1f;
        Theo.Sprite.Play("falling");
        float speed = 0f;
        while (Theo.Y < Alex.Y)
        {
            Theo.Y += speed * Engine.DeltaTime;
            speed = Calc.Approach(speed, 240f, Engine.DeltaTime * 900f);
            yield return null;
        }
        Theo.Y = Alex.Y;

        Theo.Sprite.Play("hitGround");
        yield return 3f;
    }

    public IEnumerator TheoGetup()
    {
        Theo.Sprite.Play("recoverGround");
        yield return 0.5f;
    }

    public IEnumerator TheoGetupKnifed()
    {
        Theo.Sprite.Play("stop_being_dead");
        yield return 0.5f;
    }

    public IEnumerator TheoJumpOff()
    {
        Theo.Sprite.Play("getPhone");
        yield return 3f;
        Ghost.Vanish();
        yield return 0.5f;
        Theo.Sprite.Play("givePhoneFinish");
        yield return 0.8f;
        // The negative start speed makes Theo rise briefly before gravity pulls him down at up to
        // 160 px/s.
        float yspeed = -30f;
        Theo.Sprite.Play("idleEdge");
        Theo.Depth = -11000;
        yield return 1f;
        Theo.Sprite.Play("falling");
        Dust.BurstFG(Theo.Position, (float)Math.PI * 0.5f);
        // The fall continues until Theo's center is more than 16 pixels outside the camera.
        while (Level.IsInCamera(Theo.Center, 16f))
        {
            yspeed = Calc.Approach(yspeed, 160f, Engine.DeltaTime * 900f);
            Theo.Y += yspeed * Engine.DeltaTime;
            yield return null;
        }
        yield return 0.5f;
        Alex.Facing = Facings.Left;
        yield return 1.5f;
        Level.Shake();
    }
}
