/*
 * Spawn points are grouped into waves by WaveIndex, and only the points in the lowest remaining
 * index act when SpawnWave is called. Each acting point picks an enemy by weighted random choice
 * from the table for its WaveId. It shows a spinning circle with particles, adds the enemy, and
 * then removes itself. The scene's spawning flag is raised during that animation. The first point
 * of a wave may also cancel the entire next wave by marking its points for deletion. Those points
 * remove themselves on their own SpawnWave call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked(false)]
public class EnemySpawn : RoguelikeEntity
{
    /// <summary>
    /// Chance in [0, 1] that the following wave is kept. It is only checked when SpawnWave runs
    /// with firstPoint set.
    /// </summary>
    private readonly float NextChance;
    public readonly int WaveIndex;
    private readonly int WaveId;

    /// <summary>
    /// Set by the first point of an earlier wave. A marked point spawns nothing and removes itself
    /// the next time its SpawnWave runs.
    /// </summary>
    private bool MarkedForDeletion;
    private readonly Sprite Sprite;
    private readonly ParticleType SpawningParticles = new()
    {
        SpeedMax = 20,
        SpeedMin = 15,
        Direction = MathHelper.ToRadians(270),
        FadeMode = ParticleType.FadeModes.Late,
        ColorMode = ParticleType.ColorModes.Blink,
        Friction = 0,
        Color = Calc.HexToColor("9d6ddb"),
        Color2 = Calc.HexToColor("b991f2"),
        LifeMax = 0.75f,
        LifeMin = 0.5f
    };

    public EnemySpawn(Vector2 position, int waveIndex, float nextChance, int waveId) : base(position)
    {
        Depth = 150;
        NextChance = nextChance;
        WaveIndex = waveIndex;
        WaveId = waveId;
        Sprite = new Sprite(GFX.Game, "rpg/objects/enemyspawncircle/");
        Sprite.AddLoop("spin", "spawncircle", 0.08f);
        Sprite.AddLoop("idle", "idle", 0.16f);
        Sprite.Play("idle");
        // The circle sprite is only added to the entity in SpawnRoutine, so the spawn point is
        // invisible until it starts spawning.
        Sprite.Position -= Vector2.One * 4;
    }

    public void SpawnWave(bool firstPoint)
    {
        // The lowest index is recomputed from every tracked spawn. Points that have finished
        // spawning have removed themselves, so the next call moves on to the next wave.
        List<EnemySpawn> entities = Tracker.GetEntities<EnemySpawn>().Cast<EnemySpawn>().ToList();
        int lowestId = entities.Min(s => s.WaveIndex);

        if (WaveIndex != lowestId)
        {
            return;
        }
        
        Enemy enemy = GetEnemyFromWave(WaveId);
        if (enemy != null)
        {
            if (!MarkedForDeletion)
            {
                Scene.spawning = true;
                Add(new Coroutine(SpawnRoutine(enemy)));
            }
        }

        if (firstPoint)
        {
            // A roll at or above NextChance cancels the next wave. For example, with NextChance
            // 0.7 the next wave is skipped about 30% of the time.
            if (Calc.Random.NextDouble() >= NextChance)
            {
                List<EnemySpawn> otherSpawns = entities.Where(s => s.WaveIndex != WaveIndex).ToList();
                if (otherSpawns.Count > 0)
                {
                    int nextLowestId = otherSpawns.Min(s => s.WaveIndex);
                    // Only the nearest following index is marked, so at most one wave is skipped
                    // per roll.
                    foreach (EnemySpawn s in otherSpawns.Where(s => s.WaveIndex == nextLowestId))
                    {
                        s.MarkedForDeletion = true;
                    }
                }
            }
        }

        // This runs after the marking step, so a point marked by an earlier call skips its enemy
        // above and leaves here.
        if (MarkedForDeletion)
        {
            RemoveSelf();
            return;
        }
    }

    private IEnumerator SpawnRoutine(Enemy enemy)
    {
        Add(Sprite);
        Sprite.Play("spin");

        const float duration = 0.9f;
        const int frameCooldown = 10;
        int frameCounter = 0;

        // The timer advances by frame time, but particle bursts are counted in frames: 3 particles
        // every 10th frame. At 60 fps the 0.9 s loop runs about 54 frames and emits 6 bursts.
        for (float timer = 0f; timer < duration; timer += Engine.DeltaTime)
        {
            if (frameCounter % frameCooldown == 0)
            {
                Particles.Emit(SpawningParticles, 3, Position + Vector2.One * 8, Vector2.One * 12);
            }
            frameCounter++;
            yield return null;
        }

        Scene.Add(enemy);

        // The circle stays visible for another 0.5 s after the enemy appears. Spawning is then
        // cleared and the point leaves the tracker.
        yield return 0.5f;
        Remove(Sprite);
    
        Scene.spawning = false;
        RemoveSelf();
    }

    /// <summary>
    /// Every entry's enemy is constructed, but only the selected one is returned. An unknown wave
    /// id gives null, and nothing is spawned.
    /// </summary>
    private Enemy GetEnemyFromWave(int wave)
    {
        switch (wave)
        {
            case 1:
                // Weights total 232. A roll of 0–44 gives tripleshot, 45–84 spin, 85–129 wiggly,
                // 130–179 singleshot, 180–229 slime and 230–231 butcherberries, a chance of about
                // 0.9%.
                return SelectEnemy(new List<WaveEntry>
                {
                    new()
                    {
                        Enemy = new TripleshotEnemy(Position),
                        Weight = 45
                    },
                    new()
                    {
                        Enemy = new SpinEnemy(Position),
                        Weight = 40
                    },
                    new()
                    {
                        Enemy = new WigglySingleshotEnemy(Position),
                        Weight = 45
                    },
                    new()
                    {
                        Enemy = new SingleshotEnemy(Position),
                        Weight = 50
                    },
                    new()
                    {
                        Enemy = new SlimeEnemy(Position),
                        Weight = 50
                    },
                    new()
                    {
                        Enemy = new ButcherberriesEnemy(Position),
                        Weight = 2
                    }
                }).Enemy;
            case 2:
                return SelectEnemy(new List<WaveEntry>()
                {
                    new()
                    {
                        Enemy = new SmallSlimeEnemy(Position),
                        Weight = 500
                    },
                    new()
                    {
                        Enemy = new ButcherberriesEnemy(Position),
                        Weight = 1
                    }
                }).Enemy;
            case 3:
                return SelectEnemy(new List<WaveEntry>()
                {
                    new()
                    {
                        Enemy = new SlimeEnemy(Position),
                        Weight = 50
                    },
                    new()
                    {
                        Enemy = new SmallSlimeEnemy(Position),
                        Weight = 25
                    },
                    new()
                    {
                        Enemy = new ButcherberriesEnemy(Position),
                        Weight = 1
                    }
                }).Enemy;
            default:
                return null;
        }
    }

    /// <summary>
    /// Cumulative-weight pick: the roll falls in [0, total), and the first entry whose running sum
    /// exceeds it wins. With a total of 0, Next returns 0, no entry matches and the last one is
    /// returned.
    /// </summary>
    private WaveEntry SelectEnemy(List<WaveEntry> options)
    {
        if (options.Count == 0)
        {
            return null;
        }

        int totalWeight = options.Sum(e => e.Weight);
        int randomValue = Calc.Random.Next(totalWeight);
        int cumulative = 0;

        foreach (WaveEntry entry in options)
        {
            cumulative += entry.Weight;
            if (randomValue < cumulative)
            {
                return entry;
            }
        }

        return options.Last();
    }

    private class WaveEntry
    {
        public Enemy Enemy;
        public int Weight;
    }
}
