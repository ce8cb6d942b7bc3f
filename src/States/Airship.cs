/*
 * Turns the player into a side-scrolling airship with its own enemy waves and health bar. Load
 * hooks both the state registration and Player.Die. Entering the state (Begin) copies the static
 * tuning fields into an AirStats component and spawns an AirRender that draws the ship and
 * enlarges the hurtbox. Each Update steers, fires pooled Bullets and makes sure an EnemyHandler
 * exists. The handler reads the session's WaveIndex and spawns Fighters from its tables or a
 * BossShip, then waits until Enemy.Destroy finds no live enemy, bumps WaveIndex and sets Ready
 * again, while a LifeBar in the scene turns deaths into lost hit points.
 */
using Celeste.Mod.SantasGifts25.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Linq;

namespace Celeste.Mod.SantasGifts25.States
{
    public static class Airship
    {
        /// <summary>
        /// Holds -1 until a player registers its states, then the state number AddState returned.
        /// </summary>
        public static int AirshipState { get; private set; } = -1;
        /// <summary>
        /// Settings written from outside; Begin copies these four fields into each new AirStats, so
        /// a change takes effect on the next entry into the state, not mid-flight.
        /// </summary>
        public static float topSpeed;
        public static float accelTime;
        public static float decelTime;
        public static string sprite;

        private static void AddCustomState(Player player) =>
            AirshipState = player.AddState("Airship", Update, Coroutine, Begin, End);

        internal static void Load()
        {
            Everest.Events.Player.OnRegisterStates += AddCustomState;
            AirRender.Load();
        }

        internal static void Unload()
        {
            Everest.Events.Player.OnRegisterStates -= AddCustomState;
            AirRender.Unload();
        }

        /// <summary>
        /// Seconds grab has been held since the last volley; static, so it is shared rather than
        /// kept per player.
        /// </summary>
        private static float lastShot;

        /// <summary>
        /// Points at the current AirStats; Update refreshes it from the player's component and
        /// keeps the old value when the component is missing, and End clears it.
        /// </summary>
        public static AirStats stats;
        /// <summary>
        /// Latest handler created by Update; Enemy.Destroy reaches the wave state through this
        /// static field rather than through the scene.
        /// </summary>
        public static EnemyHandler eh;

        public static int Update(this Player player)
        {
            Level level = player.level;
            stats = player?.Components.Get<AirStats>() ?? stats;

            if (player == null || stats == null)
                return Player.StNormal;

            // Direction comes from the last aim, so a zero component counts as positive; the sign
            // is only used when the matching Aim axis is non-zero below.
            Vector2 dir = player.CorrectDashPrecision(player.lastAim);
            int dirX = dir.X < 0 ? -1 : 1;
            int dirY = dir.Y < 0 ? -1 : 1;

            // During a cutscene the state holds and speed is left as it was, with no steering or
            // firing.
            if (level.InCutscene)
            {
                return player.StateMachine.State;
            }

            // A handler is created the first time the state updates in a scene with none tracked,
            // and it starts Ready so the first wave spawns on its next update.
            if (level.Tracker.GetEntities<EnemyHandler>()?.Count == 0)
            {
                level.Add(eh = new());
                eh.Ready = true;
            }

            // Each axis eases on its own: with no input it approaches 0 at the decel rate,
            // otherwise plus or minus topSpeed at the accel rate, so a diagonal reaches topSpeed
            // on both axes.
            if (Input.Aim.Value.X == 0)
            {
                player.Speed.X = Calc.Approach(player.Speed.X, 0, stats.decel * Engine.DeltaTime);
            }
            else
            {
                player.Speed.X = Calc.Approach(player.Speed.X, stats.topSpeed * dirX, stats.accel * Engine.DeltaTime);
            }

            if (Input.Aim.Value.Y == 0)
            {
                player.Speed.Y = Calc.Approach(player.Speed.Y, 0, stats.decel * Engine.DeltaTime);
            }
            else
            {
                player.Speed.Y = Calc.Approach(player.Speed.Y, stats.topSpeed * dirY, stats.accel * Engine.DeltaTime);
            }

            if (Input.GrabCheck)
            {
                // With an unchanging frame time the counter exceeds two frames' worth only on the
                // fourth held frame, so a pair of bullets leaves every fourth frame while grab is
                // held.
                if (lastShot > Engine.DeltaTime * 2)
                {
                    // The pair spawns 6 units left of the player, one 5 units below and one 16
                    // units above its position.
                    level.Add(Engine.Pooler.Create<Bullet>().Init(new Vector2(player.Position.X - 6f, player.Position.Y + 5f)));
                    level.Add(Engine.Pooler.Create<Bullet>().Init(new Vector2(player.Position.X - 6f, player.Position.Y - 16f)));
                    lastShot = 0f;
                }
                else
                {
                    lastShot += Engine.DeltaTime;
                }
            }

            // Releasing grab resets the counter so the next hold starts a fresh count.
            if (Input.Grab.Released) lastShot = 0f;

            return player.StateMachine.State;
        }

        public static System.Collections.IEnumerator Coroutine(this Player player)
        {
            yield return null;
        }

        public static void Begin(this Player player)
        {
            Level level = Engine.Scene as Level;

            if (player == null)
                return;

            // The ship drawn by AirRender replaces the player's own sprite and hair for as long as
            // the state lasts.
            player.Sprite.Visible = false;
            player.Hair.Visible = false;

            player.Speed = Vector2.Zero;

            // A fresh component is made on each entry, and the AirStats field defaults are
            // overwritten here by the static settings.
            player.Add(stats = new AirStats { topSpeed = topSpeed, accelTime = accelTime, decelTime = decelTime, sprite = sprite });
            // Rates come from the settings the AirshipTrigger wrote: its default 250 / 0.2 gives
            // 1250 units per second squared, reaching top speed in 0.2 s.
            stats.decel = stats.topSpeed / stats.decelTime;
            // A zero time makes the float division give infinity, and speed then reaches its
            // target in a single Approach step.
            stats.accel = stats.topSpeed / stats.accelTime;

            // The render entity is added to the level rather than the player, and stats.ship keeps
            // the handle End needs to remove it.
            level.Add(stats.ship = new AirRender(player, stats.sprite));
        }

        public static void End(this Player player)
        {
            // Outside a Level, End does nothing, so the sprite stays hidden and the stats
            // component stays attached.
            if (!(Engine.Scene is Level))
                return;

            if (player == null)
                return;

            player.Sprite.Visible = true;
            player.Hair.Visible = true;

            // Removing the ship runs AirRender.Removed, which puts the hurtbox back to its small
            // size.
            stats.ship?.RemoveSelf();
            player.Components.Remove(stats);
            stats = null;
        }

        /// <summary>
        /// Draws the ship at the player's position and widens the player's hurtbox to cover it
        /// while it exists.
        /// </summary>
        public class AirRender : Entity
        {
            public Sprite sprite;

            private readonly Player player;
            /// <summary>
            /// Static, so the hooked Die can hand the dead body to whichever ship is live; each new
            /// ship clears it.
            /// </summary>
            private static PlayerDeadBody deadAir;

            public AirRender(Player player, string spritePath) : base(player.Position)
            {
                // PauseUpdate keeps it following the player even while the game is paused.
                Tag = Tags.PauseUpdate;
                this.player = player;
                deadAir = null;
                Add(sprite = GFX.SpriteBank.Create(spritePath));
                sprite.Play("hover");
                sprite.CenterOrigin();
                // Centred, then raised by half the player's height so the ship sits over the
                // player's body rather than its feet.
                sprite.Position -= new Vector2(0, player.Height) / 2;
            }

            public static void Load()
            {
                On.Celeste.Player.Die += DieInAir;
            }

            public static void Unload()
            {
                On.Celeste.Player.Die -= DieInAir;
            }

            /// <summary>
            /// While a LifeBar is tracked in the scene, every death call becomes one point of
            /// damage and returns null, so no dead body is made and the player keeps living. Only
            /// without a LifeBar does the original run, and a body it returns is kept for
            /// AirRender.Update.
            /// </summary>
            private static PlayerDeadBody DieInAir(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool ifInvincible, bool regDeath)
            {
                LifeBar lifeBar = self?.Scene.Tracker.GetEntity<LifeBar>();
                if (lifeBar != null)
                {
                    lifeBar.TakeDamage();
                    return null;
                }
                else
                {
                    PlayerDeadBody pdb = orig.Invoke(self, direction, ifInvincible, regDeath);
                    if (pdb != null)
                    {
                        deadAir = pdb;
                    }
                    return pdb;
                }
            }

            public System.Collections.IEnumerator GlitchHit(Player player)
            {
                yield return null;
            }

            public override void Update()
            {
                base.Update();
                if (player != null) Position = player.Position;

                // After a real death the ship hides, follows the dead body, and removes itself
                // once the body's death effect has started.
                if (deadAir != null)
                {
                    sprite.Visible = false;
                    if (deadAir.deathEffect != null)
                    {
                        RemoveSelf();
                    }
                    Position = deadAir.Position;
                }
                // Rewritten every frame to 25 by 20 at (-20, -15), so anything that resets the
                // hurtbox is undone on the next update.
                player.normalHurtbox.Height = 20f;
                player.normalHurtbox.Width = 25f;
                player.normalHurtbox.Position = new Vector2(-20f, -15f);
            }

            public override void SceneEnd(Scene scene)
            {
                base.SceneEnd(scene);
                // Calling Removed here restores the 8 by 9 hurtbox at (-4, -11) when the scene
                // ends as well as on removal.
                Removed(scene);
                player.normalHurtbox.Height = 9f;
                player.normalHurtbox.Width = 8f;
                player.normalHurtbox.Position = new Vector2(-4f, -11f);
            }

            public override void Removed(Scene scene)
            {
                base.Removed(scene);
                player.normalHurtbox.Height = 9f;
                player.normalHurtbox.Width = 8f;
                player.normalHurtbox.Position = new Vector2(-4f, -11f);
            }
        }

        /// <summary>
        /// Begin overwrites all four tuning defaults with the static settings, and accel and decel
        /// are filled in from them right after.
        /// </summary>
        public class AirStats : Component
        {
            public float topSpeed = 350f;
            public float accelTime = 0.35f;
            public float decelTime = 0.35f;
            public string sprite = "welvitia_airship";

            public float accel;
            public float decel;

            public AirRender ship;

            public AirStats() : base(active: true, visible: false)
            { }
        }

        /// <summary>
        /// Pooled, so instances are reused through Engine.Pooler; Init has to set every per-shot
        /// value because a reused bullet keeps its old state.
        /// </summary>
        [Pooled]
        public class Bullet : Entity
        {
            MTexture texture;
            public Hitbox hitbox;
            public Vector2 position;

            public Bullet() : base(Vector2.Zero)
            {
                texture = GFX.Game["objects/SSC2025/welvitia/airship/bullet"];
                // A 3 by 2 box offset by (-2, -1), roughly centred on Position.
                hitbox = new Hitbox(3, 2, -2, -1);
                Collider = hitbox;
            }

            public Bullet Init(Vector2 position)
            {
                Position = position;
                return this;
            }

            public override void Render()
            {
                base.Render();
                texture.DrawCentered(Position, Color.Goldenrod);
            }

            public override void Update()
            {
                base.Update();
                // Moves 10 units right per frame regardless of frame time; leaving the level
                // bounds removes it.
                Position.X += 10;
                if (!(Scene as Level).IsInBounds(this))
                {
                    RemoveSelf();
                }

                // Only the first enemy containing the bullet's position is hit, so one bullet
                // deals one point of damage to one enemy.
                Enemy enemy = Scene.CollideFirst<Enemy>(Position);
                if (enemy != null)
                {
                    enemy.TakeDamage();
                    RemoveSelf();
                }
            }
        }

        /// <summary>
        /// Tracked so DieInAir and EnemyHandler can find it; its presence is what turns deaths into
        /// damage.
        /// </summary>
        [Tracked(false)]
        public class LifeBar : Entity
        {
            public int Remaining { get; set; }

            public bool Invincible { get; set; }

            public LifeBar()
            {
                Tag |= Tags.HUD;
                // Five hit points, matching the five slots drawn in Render.
                Remaining = 5;
            }

            /// <summary>
            /// Above zero, a hit outside the invincible window costs one point and starts the
            /// glitch effect. At zero the next hit sets the failure flag and resets WaveIndex,
            /// without checking Invincible. Example: from 5, five hits reach 0 and the sixth fails
            /// the run.
            /// </summary>
            public void TakeDamage()
            {
                if (Remaining > 0)
                {
                    if (Invincible) return;
                    Remaining--;
                    Add(new Coroutine(GlitchDamage()));
                }
                else
                {
                    Invincible = true;
                    (Scene as Level).Session.SetFlag("welvitia_NAOMI_Failure", true);
                    SantasGifts25Module.Session.WaveIndex = 0;
                }
            }

            /// <summary>
            /// Invincibility lasts 0.7 + 0.8 = 1.5 s; the glitch ramps to 0.4 over the 0.3 s tween,
            /// holds until 0.7 s, and then both the glitch and the music parameter are cleared.
            /// </summary>
            public System.Collections.IEnumerator GlitchDamage()
            {
                Invincible = true;
                Audio.SetMusicParam("glitch", 1);
                Tween diss = Tween.Create(Tween.TweenMode.Oneshot, null, 0.3f, start: true);
                diss.OnUpdate = (t) =>
                {
                    Glitch.Value = 0.4f * t.Eased;
                };
                Add(diss);
                yield return 0.7f;
                Audio.SetMusicParam("glitch", 0);
                Glitch.Value = 0f;
                Remove(diss);
                yield return 0.8f;
                Invincible = false;
            }

            public System.Collections.IEnumerator GlitchDeath()
            {
                Invincible = true;
                yield return null;
            }

            public override void Render()
            {
                base.Render();

                // Full icons fill the first Remaining slots and empty ones the rest, 72 units
                // apart at y 1048; with 3 left, full icons sit at x 72, 144 and 216 and empty ones
                // at 288 and 360.
                for (int i = 0; i < Remaining; i++)
                {
                    GFX.Game["objects/SSC2025/welvitia/airship/healthPos"].DrawCentered(new Vector2(72 * (i + 1), 1048));
                }
                for (int j = Remaining; j < 5; j++)
                {
                    GFX.Game["objects/SSC2025/welvitia/airship/healthNeg"].DrawCentered(new Vector2(72 * (j + 1), 1048));
                }
            }
        }

        /// <summary>
        /// Tracked so Airship.Update can tell whether one already exists.
        /// </summary>
        [Tracked(false)]
        public class EnemyHandler : Entity
        {
            public int waveIndex;
            public int activeEnemies;
            /// <summary>
            /// Rows are waves: isEasy[w][k] and startLoc[w][k] describe the same fighter, so paired
            /// rows must match in length. Example: wave 7 spawns easy fighters at nodes 0 and 1 and
            /// a hard one at node 3.
            /// </summary>
            public bool[][] isEasy;
            public int[][] startLoc;
            public CutsceneNode[] nodes;
            public Sprite[] explodeNodes;

            public bool Ready { get; set; }

            public EnemyHandler()
            {
                waveIndex = SantasGifts25Module.Session.WaveIndex;
                isEasy = new bool[][]
                {
                    new bool[]{ true },
                    new bool[]{ true, true },
                    new bool[]{ true, true, true },
                    new bool[]{ false },
                    new bool[]{ false, false },
                    new bool[]{ false, false, false },
                    new bool[]{ true, false },
                    new bool[]{ true, true, false },
                    new bool[]{ true, true, false, false }
                };
                startLoc = new int[][]
                {
                    new int[]{ 1 },
                    new int[]{ 0, 3 },
                    new int[]{ 0, 2, 3 },
                    new int[]{ 2 },
                    new int[]{ 0, 3 },
                    new int[]{ 0, 1, 2 },
                    new int[]{ 0, 2 },
                    new int[]{ 0, 1, 3 },
                    new int[]{ 0, 1, 2, 3 }
                };
                explodeNodes = new Sprite[4];
                nodes = new CutsceneNode[4];
                // Four lanes, each ending at a node named welvitia_NAOMI_Node{i}B that carries the
                // explosion sprite a fighter plays when destroyed; startLoc values index these
                // lanes.
                for (int i = 0; i < 4; i++)
                {
                    nodes[i] = CutsceneNode.Find($"welvitia_NAOMI_Node{i}B");
                    nodes[i].Add(explodeNodes[i] = GFX.SpriteBank.Create("welvitia_explode"));
                }
            }

            public override void Added(Scene scene)
            {
                base.Added(scene);
                // Any enemies left in the scene are removed when a handler is added, so a wave
                // starts from an empty field.
                activeEnemies = Scene.Tracker.GetEntities<Enemy>().Count;
                if (activeEnemies != 0)
                {
                    foreach (Enemy enemy in Scene.Tracker.GetEntities<Enemy>())
                    {
                        enemy.RemoveSelf();
                    }
                    activeEnemies = 0;
                }
            }

            public override void Update()
            {
                base.Update();

                // A LifeBar is recreated whenever none is tracked, even before the handler is
                // Ready.
                if (Scene.Tracker.GetEntity<LifeBar>() == null)
                {
                    Scene.Add(new LifeBar());
                }

                if (!Ready)
                {
                    return;
                }

                waveIndex = SantasGifts25Module.Session.WaveIndex;
                // An index outside 0 to 10 spawns nothing; only the local copy is reset, so the
                // session value is read again on each Ready frame.
                if (waveIndex < 0 || waveIndex > 10)
                {
                    waveIndex = 0;
                    return;
                }

                // Indexes 0 to 8 are table waves; 9 and 10 both bring the boss.
                if (waveIndex < 9)
                {
                    GenerateWave(isEasy[waveIndex], startLoc[waveIndex]);
                    return;
                }
                else if (waveIndex >= 9)
                {
                    Boss();
                    Ready = false;
                    return;
                }
            }

            /// <summary>
            /// Spawns one Fighter per entry and clears Ready, so a wave is generated once until
            /// Enemy.Destroy sets Ready again.
            /// </summary>
            public void GenerateWave(bool[] type, int[] start)
            {
                for (int i = 0; i < type.Length; i++)
                {
                    Scene.Add(new Fighter(type[i], start[i]));
                }
                Ready = false;
            }

            public void Boss()
            {
                Scene.Add(new BossShip());
            }
        }

        /// <summary>
        /// Base for everything bullets can hit; the tracker finds the subclasses as Enemy through
        /// TrackedAs.
        /// </summary>
        public class Enemy : Entity
        {
            /// <summary>
            /// Starts invincible; each subclass lifts this once its entrance move finishes.
            /// </summary>
            public bool Invincible { get; set; } = true;
            public bool Destroyed { get; set; }
            public bool registerHit;
            public int maxLife;
            public int remainingLife;
            public string spritePath;
            public string node;

            public Coroutine moveRoutine;

            /// <summary>
            /// Each accepted hit costs one life and flags a hit frame for Render to show.
            /// </summary>
            public void TakeDamage()
            {
                if (!Invincible)
                {
                    remainingLife--;
                    registerHit = true;
                }
            }

            public override void Update()
            {
                base.Update();

                // Destroyed keeps Destroy from running twice while the removal coroutine is
                // pending.
                if (remainingLife <= 0 && !Destroyed)
                {
                    Destroy();
                }
            }

            /// <summary>
            /// Enemies already destroyed, this one included, are not counted, so a count of zero
            /// means it was the last one and the next wave starts.
            /// </summary>
            public virtual void Destroy()
            {
                Destroyed = true;
                eh.activeEnemies--;
                if (Scene.Tracker.GetEntities<Enemy>().Count(e => !((Enemy)e).Destroyed) == 0)
                {
                    // WaveIndex is kept in the session; the handler reads the new value on its
                    // next Ready update.
                    SantasGifts25Module.Session.WaveIndex++;
                    eh.Ready = true;
                }
                Add(new Coroutine(DestroyRoutine(Scene as Level)));
            }

            public System.Collections.IEnumerator DestroyRoutine(Level level)
            {
                // Removal happens on the coroutine's first step, not inside Destroy itself.
                RemoveSelf();
                yield return null;
            }
        }

        [TrackedAs(typeof(Enemy))]
        public class Fighter : Enemy
        {
            private readonly bool easy;
            private string flag;
            private readonly int startNode;
            public Fighter(bool easy, int startIndex)
            {
                this.easy = easy;
                startNode = startIndex;
                spritePath = easy ? "easy" : "hard";
                // Easy fighters get 75 life and an 18-radius circle, hard ones 45 life and a
                // 16-radius circle.
                maxLife = remainingLife = easy ? 75 : 45;
                Collider = easy ? new Circle(18) : new Circle(16);
                node = "welvitia_NAOMI_Node" + startIndex;
                // Starts at the lane's A node and flies left toward its B node.
                Position = CutsceneNode.Find(node + "A").Position;

                // The flag name combines the type with the one-based node number, for example
                // "welvitia_NAOMI_Bullet1" for an easy fighter at node 0.
                flag = "welvitia_NAOMI_";
                flag += easy ? "Bullet" : "Beam";
                flag += (startIndex + 1);
            }

            public override void Awake(Scene scene)
            {
                base.Awake(scene);
                Add(new Coroutine(MoveRoutine(Scene as Level)));
            }

            public override void Render()
            {
                base.Render();
                string sprite = "objects/SSC2025/welvitia/airship/enemy/" + spritePath;
                // Frame suffix: 1 is normal and 2 damaged at or under 15% life, while 3 and 4 are
                // the same two shown for one frame after a hit. Easy: 0.15 × 75 = 11.25, so life
                // 11 or less uses the damaged frames; hard: 6.75, so 6 or less.
                if (!registerHit)
                {
                    if (remainingLife <= maxLife * 0.15f)
                    {
                        sprite += "2";
                    }
                    else
                    {
                        sprite += "1";
                    }
                }
                else
                {
                    if (remainingLife <= maxLife * 0.15f)
                    {
                        sprite += "4";
                    }
                    else
                    {
                        sprite += "3";
                    }
                    registerHit = false;
                }

                GFX.Game[sprite].DrawCentered(Position);
            }

            public System.Collections.IEnumerator MoveRoutine(Level level)
            {
                // Moves 2 units left per frame until at or past node B's X; the node is looked up
                // again every frame.
                while (Position.X > CutsceneNode.Find(node + "B").Position.X)
                {
                    Position.X -= 2f;
                    yield return null;
                }
                // Hittable only after arrival; the lane's flag is set 0.7 s later.
                Invincible = false;
                yield return 0.7f;
                level.Session.SetFlag(flag, true);
            }

            /// <summary>
            /// Clears the lane flag set by MoveRoutine and plays the explosion on the lane's B node
            /// before the shared wave bookkeeping.
            /// </summary>
            public override void Destroy()
            {
                (Scene as Level).Session.SetFlag(flag, false);
                eh.explodeNodes[startNode].Play("explode");
                base.Destroy();
            }
        }

        [TrackedAs(typeof(Enemy))]
        public class BossShip : Enemy
        {
            Vector2 bossStart, bossEnd;

            public BossShip()
            {
                bossStart = CutsceneNode.Find("welvitia_NAOMI_BossA").Position;
                bossEnd = CutsceneNode.Find("welvitia_NAOMI_BossB").Position;
                maxLife = remainingLife = 3600;
                Position = bossStart;
                spritePath = "objects/SSC2025/welvitia/airship/enemy/boss";
                // Six boxes in one ColliderList; a bullet hits when its position lies inside any
                // of them.
                Collider = new ColliderList(
                        new Hitbox(20, 128, 0f, -64),
                        new Hitbox(20, 112, -20f, -56),
                        new Hitbox(20, 16, -40f, -52),
                        new Hitbox(20, 16, -40f, 36),
                        new Hitbox(30, 32, -50f, -16),
                        new Hitbox(30, 64, 20f, -32));
            }

            public override void Awake(Scene scene)
            {
                base.Awake(scene);
                Add(new Coroutine(MoveRoutine(Scene as Level)));
            }

            public override void Render()
            {
                base.Render();
                string sprite = spritePath;
                // The boss uses only suffixes 1 and 3, the normal frame and a one-frame hit frame.
                if (!registerHit)
                {
                    sprite += "1";
                }
                else
                {
                    sprite += "3";
                    registerHit = false;
                }

                GFX.Game[sprite].DrawCentered(Position);
            }

            public System.Collections.IEnumerator MoveRoutine(Level level)
            {
                // Moves 1 unit left per frame, half the fighter's speed, and stays invincible
                // until it reaches the end node's X.
                while (Position.X > bossEnd.X)
                {
                    Position.X -= 1;
                    yield return null;
                }
                Invincible = false;
                yield return 0.7f;
                (Scene as Level).Session.SetFlag("welvitia_NAOMI_Success", true);
                SantasGifts25Module.Session.WaveIndex = 0;
            }
        }
    }
}
