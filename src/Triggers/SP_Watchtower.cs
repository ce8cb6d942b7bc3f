using System.Collections;

using Celeste;
using Celeste.Mod.Entities;

using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Triggers;

/// <summary>
/// The watchtower spell: once the player has braked to a stop, the cast lets them look around the
/// room as at a lookout. Aim moves the view; it stays inside the room and cannot enter a
/// LookoutBlocker. Jump, Dash, Talk or MenuCancel ends it and gives the player back.
/// </summary>
[CustomEntity("SantasGifts25/SP_WatchtowerTrigger")]
public class SP_Watchtower : MagicTrigger
{
    public SP_Watchtower(EntityData data, Vector2 offset) : base(data, offset) { }

    public override void MagicBegin(Player self)
    {

    }

    public override IEnumerator MagicCoroutine(Player self)
    {
        while (self.Speed != Vector2.Zero)
        {
            self.Speed = Calc.Approach(self.Speed, Vector2.Zero, Engine.DeltaTime * 1000f);
            yield return null;
        }
    }

    public override void MagicEnd(Player self)
    {
        Scene.Add(new WatchtowerView(self));
    }

    public override int MagicUpdate(Player self)
    {
        return (self.Speed != Vector2.Zero) ? MagicState.StMagic : 0;
    }

    /// <summary>
    /// The look-around view. Its position is the centre of the camera; the camera is under its
    /// control (a cutscene, so skipping also ends it) until it closes.
    /// </summary>
    public class WatchtowerView : Entity
    {
        public const float LookSpeed = 240f;

        private readonly Player player;
        private Level level;
        private bool closed;

        public WatchtowerView(Player player) : base(player.Center)
        {
            this.player = player;
            Collider = new Hitbox(1f, 1f);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = SceneAs<Level>();
            Position = level.Camera.Position + new Vector2(160f, 90f);
            player.StateMachine.State = Player.StDummy;
            level.StartCutscene(_ => Close(), false, false, false);
        }

        public override void Update()
        {
            base.Update();
            if (Input.Jump.Pressed || Input.Dash.Pressed || Input.Talk.Pressed || Input.MenuCancel.Pressed)
            {
                Close();
                return;
            }

            // Each axis moves on its own, so the view slides along a blocker's edge.
            Vector2 move = Input.Aim.Value * LookSpeed * Engine.DeltaTime;
            Rectangle bounds = level.Bounds;
            float x = MathHelper.Clamp(X + move.X, bounds.Left + 160f, bounds.Right - 160f);
            if (!CollideCheck<LookoutBlocker>(new Vector2(x, Y)))
                X = x;
            float y = MathHelper.Clamp(Y + move.Y, bounds.Top + 90f, bounds.Bottom - 90f);
            if (!CollideCheck<LookoutBlocker>(new Vector2(X, y)))
                Y = y;
            level.Camera.Position = Position - new Vector2(160f, 90f);
        }

        public void Close()
        {
            if (closed)
                return;
            closed = true;
            if (player.StateMachine.State == Player.StDummy)
                player.StateMachine.State = Player.StNormal;
            if (level.InCutscene)
                level.EndCutscene();
            RemoveSelf();
        }
    }
}
