/*
 * Attack with no effect: when a player exists it just runs the base step, with 0.25-second base
 * cooldowns.
 */
using System.Collections;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;

public class NoAttack : BasicAttack
{
    public NoAttack() : base(0.25f, 0.25f)
    {
    }

    public override IEnumerator Execute()
    {
        if (Enemy.Player == null)
            yield break;

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }
}
