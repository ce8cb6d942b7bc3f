/*
 * A booster that only works with the nav agent's help. It stays hidden and uncollidable until the
 * agent is inside the level bounds, and touching it runs its own routine in place of the base one.
 * The routine parks the player beside it and gives the agent a goal on the other side, then waits
 * for that goal to complete. Non-final boosts throw the agent up, launch the player and slide the
 * booster to its next node. The final boost zooms, slows time and ends with a summit launch.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using Celeste.Mod.SantasGifts25.ModImports;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

using Calc = Monocle.Calc;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

[CustomEntity("SantasGifts25/MadelineBoost")]
public class MadelineBoost : BadelineBoost
{
    public NavAgent.NavAgent alex;
    
    public MadelineBoost(EntityData data, Vector2 offset) : base(data, offset)
    {
        Get<PlayerCollider>().OnCollide = NewOnPlayer;
        Visible = Collidable = false;
    }

    public override void Update()
    {
        base.Update();

        if (alex is null) alex = Scene.Entities.FindFirst<NavAgent.NavAgent>();
        // The 4 is the margin given to IsInBounds for the agent's center. Once shown, the booster
        // is not hidden again here.
        if (alex is not null && !Visible && SceneAs<Level>().IsInBounds(alex.Center, 4)) Visible = Collidable = true;
    }

    public void NewOnPlayer(Player player)
    {
        Add(new Coroutine(NewBoostRoutine(player)));
    }

    public IEnumerator NewBoostRoutine(Player player)
    {
        holding = player;
        travelling = true;
        nodeIndex++;
        sprite.Visible = false;
        sprite.Position = Vector2.Zero;
        Collidable = false;
        
        // nodeIndex is incremented first, so the boost is final once that index passes the last
        // node. Otherwise nodes[nodeIndex] is the next destination.
        bool finalBoost = nodeIndex >= nodes.Length;
        Level level = Scene as Level;
        if (player.Holding != null) player.Drop();
        
        player.StateMachine.State = Player.StDummy;
        player.DummyAutoAnimate = false;
        player.DummyGravity = false;
        // Two dashes become one; a player with one or fewer is refilled.
        if (player.Inventory.Dashes > 1) player.Dashes = 1;
        else player.RefillDash();
        player.RefillStamina();
        player.Speed = Vector2.Zero;
        
        // Example: a player right of the booster gives direction 1. The player then goes 4px left
        // of it facing right, and the agent 4px right and 6px down facing left. A player exactly
        // level counts as -1.
        int direction = Math.Sign(player.X - X);
        if (direction == 0) direction = -1;
        player.Facing = (Facings)direction;
        Vector2 playerFrom = player.Position;
        Vector2 playerTo = Position + new Vector2(-direction * 4, 3);
        Vector2 alexTo = Position + new Vector2(direction * 4, 6);

        NavAgent.NavAgent alex = Scene.Entities.FindFirst<NavAgent.NavAgent>();
        if (alex is null)
        {
            // Without an agent the player dies and the routine waits 1e4 seconds instead of going
            // on.
            player.Die(Vector2.Zero);
            yield return 1e4f;
        }
        
        AgentGoalMadelineBoost goal = new(player, alexTo, (Facings) (-direction), this);
        alex.TrySetGoal(goal);

        // p grows by DeltaTime/0.2 each frame, so the slide takes about 0.2 s, roughly 12 frames
        // at 60 fps.
        for (float p = 0; p < 1; p += Engine.DeltaTime / .2f)
        {
            Vector2 pos = Vector2.Lerp(playerFrom, playerTo, p);
            if (player.Scene is not null) player.MoveToX(pos.X);
            if (player.Scene is not null) player.MoveToY(pos.Y);
            yield return null;
        }

        while (!goal.Completed)
        {
            yield return null;
        }
        
        if (finalBoost)
        {
            // The zoom focus is the player's position clamped to 120–200 px right and 60–120 px
            // down of the camera corner.
            Vector2 target = Vector2.Clamp(player.Position, level.Camera.Position + new Vector2(120f, 60f), level.Camera.Position + new Vector2(200f, 120f));
            Add(new Coroutine(ModImports.ExcamImports.Level_ZoomToFocus(SceneAs<Level>(), target, 1.5f, 0.18f)));
            Engine.TimeRate = 0.5f;
        }
        else
        {
            Audio.Play("event:/char/badeline/booster_throw", Position);
        }

        player.Sprite.Play("boost");
        yield return 0.1f;

        if (!player.Dead) player.MoveV(5f);

        yield return .1f;

        // After 0.15 s one dash is given back if below the inventory count.
        Add(Alarm.Create(Alarm.AlarmMode.Oneshot, () =>
        {
            if (player.Dashes < player.Inventory.Dashes) player.Dashes++;

            (Scene as Level).Displacement.AddBurst(Position, .25f, 8f, 32f, .5f);
        }, .15f));
        
        (Scene as Level).Shake();

        holding = null;

        if (!finalBoost)
        {
            // The agent returns to normal control and is thrown straight up at 330 px/s.
            alex.StateMachine.State = NavAgent.NavAgent.StNormal;
            alex.Speed.Y = -330f;
            alex.Speed.X = 0f;
            player.BadelineBoostLaunch(CenterX);
            
            Vector2 from = Position;
            Vector2 to = nodes[nodeIndex];
            // For example, 160 px takes 0.5 s, while 1280 px would take 4 s and is capped at 3.
            float duration = Vector2.Distance(from, to) / 320f;
            duration = Math.Min(3, duration);
            stretch.Visible = true;
            stretch.Rotation = Calc.Angle(to - from);
            
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, duration, true);
            t.OnUpdate = tween =>
            {
                Position = Vector2.Lerp(from, to, tween.Eased);
                stretch.Scale.X = 1f + Calc.YoYo(tween.Eased) * 2f;
                stretch.Scale.Y = 1f - Calc.YoYo(tween.Eased) * 0.75f;
                
                if (tween.Eased < 0.9f && Scene.OnInterval(0.03f))
                {
                    TrailManager.Add(this, Player.TwoDashesHairColor, 0.5f);
                    level.ParticlesFG.Emit(P_Move, 1, Center, Vector2.One * 4f);
                }
            };
            t.OnComplete = _ =>
            {
                // A node at or past the level's right edge removes the booster instead of showing
                // it again.
                if (X >= level.Bounds.Right)
                {
                    RemoveSelf();
                    return;
                }
                
                travelling = false;
                stretch.Visible = false;
                sprite.Visible = true;
                Collidable = true;
                
                Audio.Play("event:/char/badeline/booster_reappear", Position);
            };
            
            Add(t);
            relocateSfx.Play("event:/char/badeline/booster_relocate");
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Short);
            level.DirectionalShake(-Vector2.UnitY, 0.3f);
            level.Displacement.AddBurst(Center, .4f, 8f, 32f, .5f);
        }
        else
        {
            // Half speed from the zoom lasts until just after the summit launch.
            Engine.FreezeTimer = 0.1f;
            yield return null;
            alex.Visible = false;
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            level.Flash(Color.White * 0.5f, true);
            level.DirectionalShake(-Vector2.UnitY, 0.6f);
            level.Displacement.AddBurst(Center, 0.6f, 8f, 64f, 0.5f);
            level.ResetZoom();
            player.SummitLaunch(X);
            Engine.TimeRate = 1;
        }
        
        yield return null;
        player.Facing = Facings.Left;
        Finish();
    }
}
