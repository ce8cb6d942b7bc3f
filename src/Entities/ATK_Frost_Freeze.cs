/*
 * A boss attack that jitters the boss for two seconds while drawing a 120-pixel ring around it.
 * Any player inside that ring at the end is frozen. Freeze puts the player in state 11 and hides
 * them for five seconds. FrozenPlayer runs that coroutine on the boss and draws a frozen sprite
 * over the player meanwhile. Once the check is done, flag switches Render to a bloom that fades
 * out over one second while the jitter continues.
 */
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Triggers;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Frost_Freeze : TriggerBoss.Attack {
    public ATK_Frost_Freeze(TriggerBoss boss, Player player) : base(boss, player) { }
    public bool flag;
    public Monocle.MTexture tex = GFX.Game["util/bloomgradient"];
    public float alpha = 1;
    public override void Render() {
        base.Render();
        if (flag) tex.DrawCentered(Parent.Center, Color.AliceBlue*alpha);
        else Monocle.Draw.Circle(Parent.Center, 120, Color.Aqua, 64);
    }
    /// <summary>
    /// Resetting flag and alpha lets the same instance run again, starting with the ring shown and
    /// the bloom at full alpha.
    /// </summary>
    public override void Added(Entity entity) {
        base.Added(entity);
        flag = false;
        alpha = 1;
    }
    public override IEnumerator Routine(TriggerBoss boss, Player self) {
        float t = 2f;
        while (t > 0) {
            // Each frame aims at FocalPoint at 150, stretches X by 1.5 and adds a random vertical
            // push of up to ±250, which gives a shaky drift.
            Vector2 v = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            v.X *= 1.5f;
            v += new Vector2(0f, (Calc.NextFloat(Calc.Random) - .5f) * 500f);
            boss.TweenSpeed(v, 100f);
            t -= Engine.DeltaTime;
            yield return 0f;
        }
        Audio.Play("event:/game/09_core/iceblock_reappear", boss.Center);
        // Comparing squared distance against 120*120 matches the 120-pixel circle drawn in Render.
        if (Vector2.DistanceSquared(boss.Center, self.Center) <= 120*120) boss.Add(new FrozenPlayer(Freeze(self),self));
        flag = true;
        while (alpha > 0) {
            Vector2 v = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            v.X *= 1.5f;
            v += new Vector2(0f, (Calc.NextFloat(Calc.Random) - .5f) * 500f);
            boss.TweenSpeed(v, 100f);
            alpha -= Engine.DeltaTime;
            yield return 0f;
        }
    }
    IEnumerator Freeze(Player self) {
        self.StateMachine.State = 11;
        self.Visible = false;
        // The player stays frozen and hidden for five seconds, then returns to state 0.
        yield return 5f;
        self.Visible = true;
        self.StateMachine.State = 0;
    }
    public class FrozenPlayer : Coroutine {
        private Player Player;
        public Monocle.MTexture frozenPlayer = GFX.Game["characters/player_playback/launchRecover09"];
        public FrozenPlayer(IEnumerator enumerator, Player player) : base(enumerator) {
            Player = player;
            // Visible is forced on here and again after every update so the frozen overlay keeps
            // drawing.
            Visible = true;
        }
        public override void Update() {
            base.Update();
            Visible = true;
        }
        public override void Render() {
            base.Render();
            frozenPlayer.DrawCentered(Player.TopCenter-4*Vector2.UnitY, Color.LightBlue);
        }
    }
}
