/*
 * Wind attack that switches the level's WindController to a random pattern (left or right, normal
 * or strong) and schedules the wind to stop. The attack routine itself ends at once. A WindControl
 * object with no collider does the timing: it waits 10 and then sets the pattern to None.
 */
using Microsoft.Xna.Framework;
using Monocle;

using System.Collections;

namespace Celeste.Mod.SantasGifts25.Entities;
public class ATK_Frost_Wind(TriggerBoss boss, Player self) : TriggerBoss.Attack(boss, self)
{
    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        // Reuses the level's existing controller when there is one; otherwise it builds one with
        // the chosen pattern.
        var wc = boss.Scene.Entities.FindFirst<WindController>();
        if (wc == null) wc = new WindController(Calc.Choose(Calc.Random, WindController.Patterns.Left, WindController.Patterns.Right, WindController.Patterns.LeftStrong, WindController.Patterns.RightStrong));
        else
        {
            wc.SetPattern(Calc.Choose(Calc.Random, WindController.Patterns.Left, WindController.Patterns.Right, WindController.Patterns.LeftStrong, WindController.Patterns.RightStrong));
        }
        boss.Scene.Add(wc);
        boss.Scene.Add(new WindControl());
        yield break;
    }
    public class WindControl() : TriggerBoss.AttackObject(Vector2.Zero, 0f, 0f)
    {
        public override Collider MakeCollider() => null;

        public override IEnumerator Routine()
        {
            var level = SceneAs<Level>();
            // The wait is yielded as 10f. The reset looks up FindFirst again, so it acts on
            // whichever WindController is first in the scene at that moment.
            yield return 10f;
            Scene.Entities.FindFirst<WindController>().SetPattern(WindController.Patterns.None);
        }
    }
}
