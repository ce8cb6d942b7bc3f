/*
 * Lightning attack that draws 51 vertical warning columns, 40 units apart, across 2000 units
 * centered on the attached entity, while the boss hovers for a second. A Lightning strike is then
 * added at every column. Routine fills the positions list and Render draws the warnings from it.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Wind_Lightning : TriggerBoss.Attack
{
    private List<Vector2> positions;

    public ATK_Wind_Lightning(TriggerBoss boss, Player player) : base(boss, player)
    {
        positions = [];
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);

    }

    public override void Render()
    {
        base.Render();
        // Each warning is a translucent 16×1000 band centered on the position, outlined along its
        // left and right edges.
        foreach (var pos in positions)
        {
            Draw.Rect(pos - new Vector2(8, 500), 16, 1000, Color.LimeGreen * 0.5f);
            Draw.Line(pos - new Vector2(8, 500), pos + new Vector2(-8, 500f), Color.LimeGreen);
            Draw.Line(pos - new Vector2(-8, 500), pos + new Vector2(8, 500f), Color.LimeGreen);

        }
    }

    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        positions = new List<Vector2>();
        // i from -25 to 25 gives 51 positions, running from 1000 left to 1000 right.
        for (var i = -25; i <= 25; i++)
        {
            positions.Add(Parent.Center + 40 * i * Vector2.UnitX);
        }
        var t = 1f;
        while (t > 0f)
        {
            var tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            tpos.X *= 1.5f;
            tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 500f);
            boss.TweenSpeed(tpos, 100f);
            t -= Engine.DeltaTime;
            yield return 0f;
        }
        Audio.Play("event:/new_content/game/10_farewell/glider_emancipate", boss.Center);
        foreach (var pos in positions)
        {
            boss.Scene.Add(new Lightning(pos));
        }
        yield break;
    }


    public class Lightning(Vector2 pos) : TriggerBoss.AttackObject(pos, 15f, 0f)
    {
        /// <summary>
        /// t starts at 1 and falls by 2 per second. The strike fades over half a second and stops
        /// colliding after the first quarter second, when t drops below 0.5.
        /// </summary>
        private float t = 1f;
        public override void Render()
        {
            Draw.Rect(Position - new Vector2(8, 500), 16, 1000, Color.White * t);
        }

        public override void Update()
        {
            t -= Engine.DeltaTime * 2f;
            if (t < 0.5) Collidable = false;
            if (t <= 0f) Scene.Remove(this);
        }

        /// <summary>
        /// The hitbox matches the drawn 16×1000 band centered on Position.
        /// </summary>
        public override Collider MakeCollider() => new Hitbox(16, 1000, -8, -500);

    }
}
