/*
 * Runs a self-contained, room-based mini game as its own Monocle scene and then hands control back
 * to the Celeste Level it was started from. Begin loads the map's current room through
 * LevelLoader. Update then drives pausing, room transitions, door locking and enemy waves, camera
 * shake and backdrops. Render draws gameplay into RpgBuffers, applies the glitch pass, keeps a
 * zoomed copy around the living player in the death-recap buffer, scales the level to the screen,
 * and draws the HUD and pause overlay last. Rooms change through TransitionToRoom, which clears
 * room entities behind a fade wipe and loads the next room while the player, HUD, menus and
 * particle systems persist. Win and the pause menu's quit both set a session flag on ReturnTo and
 * load that session again.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Backdrops;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Renderers;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using static Celeste.TextMenu;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg
{
    /// <summary>
    /// Scene for one play of the map: owns the camera, the renderers, the current room's layers,
    /// the shake and pause state, and the run statistics used when returning to the Level.
    /// </summary>
    public class RpgGameScene : Scene
    {
        /// <summary>
        /// Level restored on win or quit; its Session receives the playmap flag at construction and
        /// winmap, silverwin or quitout at the end.
        /// </summary>
        public Level ReturnTo;
        public string RoomName;
        public Camera Camera { get; private set; }
        /// <summary>
        /// Opacity of the black pause overlay, eased by PauseCheck toward 0.75 while a menu is open
        /// and toward 0 otherwise.
        /// </summary>
        public float PauseFade = 0;
        /// <summary>
        /// Audio snapshot for the pause menu; every path that closes the menu, leaves the scene or
        /// restarts it releases it and sets it to null.
        /// </summary>
        public EventInstance Snapshot;

        /// <summary>
        /// Set by the quit button so further pause presses are ignored while the exit fade plays.
        /// </summary>
        private bool Leaving = false;
        /// <summary>
        /// True from the start of TransitionToRoom until its fade-in completes; it blocks a second
        /// transition and keeps DoorsUpdate idle.
        /// </summary>
        public bool Transitioning = false;
        private TextMenu PauseMenu;

        /// <summary>
        /// Player must already exist here, which LevelLoader ensures from the first playerspawn
        /// entity.
        /// </summary>
        public bool CanPause
            => PauseMenu == null
            && !Player.IsCutsceneState();
        public bool ShowBossBar = false;
        /// <summary>
        /// Rooms is looked up by room id, and CurrentRoom names the room being played.
        /// </summary>
        public MapData Map;
        public string MapPath;

        /// <summary>
        /// Drawn in order inside Render: gameplay into RpgBuffers.Gameplay, then the pixel HUD,
        /// then the high-resolution layer.
        /// </summary>
        private RpgGameplayRenderer GameplayRenderer;
        private RpgPixelHudRenderer PixelHudRenderer;
        private RpgHiresRenderer HiresRenderer;

        /// <summary>
        /// Holds the rain and petal backdrops; BackdropUpdate ticks them and Render draws them over
        /// the level buffer.
        /// </summary>
        private BackdropRenderer Foreground;
        /// <summary>
        /// Created on the first LevelLoader call and kept across room transitions.
        /// </summary>
        private RoguelikeMirrorSurfaces MirrorSurfaces;

        public LightingRenderer Lighting;
        public BloomRenderer Bloom;

        /// <summary>
        /// Tile layers of the current room, reassigned in Begin and TransitionToRoom before
        /// LevelLoader builds tiles from them.
        /// </summary>
        private TileLayerData BaseTilesLayer;
        private TileLayerData BgTilesLayer;
        private TileLayerData SolidsLayer;
        private TileLayerData VariationLayer;
        private EntityLayerData EntityLayer;
        private EntityLayerData DecorationLayer;
        /// <summary>
        /// Transition id that loading zones in the next room take on; LevelLoader moves the player
        /// to the first matching zone and then clears it.
        /// </summary>
        public string PendingTransitionId;
        /// <summary>
        /// Room id that ordinary loading zones of a newly loaded room are redirected to.
        /// </summary>
        public string SourceRoomId;

        /// <summary>
        /// Rebuilt after every room load so it matches that room's data.
        /// </summary>
        public Pathfinder Pf;
        /// <summary>
        /// The four particle systems are created together on the first load and survive transitions
        /// because TransitionToRoom never removes ParticleSystem entities.
        /// </summary>
        public ParticleSystem Particles;
        public ParticleSystem ParticlesFG; //front particle system
        public ParticleSystem ParticlesBG; //back particle system
        public ParticleSystem ParticlesHUD; //hud particle system

        /// <summary>
        /// Read by DoorsUpdate so a wave is neither started nor counted as cleared while spawning
        /// is in progress; this class never assigns it.
        /// </summary>
        public bool spawning = false;
        public int ObservatoryCount;

        //VARIABLES EVER FOR SHAKING AND STUFF LIKE THAT

        Vector2 shakeDirection = Vector2.Zero;
        /// <summary>
        /// Camera position saved before BeforeRender adds the shake offset and restored in
        /// AfterRender, so the shake never moves the camera's logical position.
        /// </summary>
        private Vector2 cameraPreShake;
        /// <summary>
        /// Offset added to the camera each frame; each axis ends up as -shakeStrength, 0 or
        /// +shakeStrength.
        /// </summary>
        private Vector2 shakeVector = Vector2.Zero;
        /// <summary>
        /// Flips between 1 and -1 for directional shakes so the camera swings back and forth;
        /// starts at 1 when still 0.
        /// </summary>
        private int lastDirectionalShake;

        private float shakeStrength = 0;
        /// <summary>
        /// Remaining shake time; it decays at 1.5 times raw delta time, and Shake can only lengthen
        /// it.
        /// </summary>
        private float shakeTimer;

        /// <summary>
        /// glitchTimer accumulates game time and glitchSeed is rerolled every frame; Render passes
        /// both to the glitch pass.
        /// </summary>
        private float glitchTimer = 0;
        private float glitchSeed = 0;

        /// <summary>
        /// Created once from the first playerspawn entity and kept across rooms; most of the scene
        /// dereferences it without a null check.
        /// </summary>
        public RpgPlayer Player;

        /// <summary>
        /// PlayerDead also counts a win, so either outcome stops TimeInMap and freezes the
        /// death-recap buffer.
        /// </summary>
        public bool PlayerWon = false;
        public bool PlayerDead =>
            Player.Health <= 0 || PlayerWon;
        /// <summary>
        /// Counts down from 0.75 s after a transition starts; DoorsUpdate does nothing while it is
        /// positive or Transitioning is set.
        /// </summary>
        private float transitionTimer = 0f;
        /// <summary>
        /// Run statistics: RoomsCleared grows in OnRoomCompleted, and a HitsTaken of 0 is one of
        /// the Silver conditions.
        /// </summary>
        public int DamageDealt;
        public int HitsTaken;
        public int RoomsCleared;
        public float TimeInMap;

        /// <summary>
        /// Compared with a uniform roll in [0, 1) in SpawnItems; a value of 1 or more always passes
        /// the roll.
        /// </summary>
        private float ItemSpawnChance => Player.PlayerStats.ItemSpawnChance;
        /// <summary>
        /// Only computed in Win, just before Silver is read.
        /// </summary>
        private bool AllRoomsCleared;
        /// <summary>
        /// A silver win needs no hits taken, no uncleared room left in the map, and the player's
        /// HasSilver stat.
        /// </summary>
        private bool Silver => HitsTaken == 0 && AllRoomsCleared && Player.PlayerStats.HasSilver;

        /// <summary>
        /// Both are reset to false at the start of every room load.
        /// </summary>
        public bool Raining;
        public bool Autumn;
        /// <summary>
        /// Only stores state and builds the camera and renderers; buffers, the room and its
        /// entities are set up in Begin. The playmap flag on the returning session is set right
        /// away.
        /// </summary>
        public RpgGameScene(Level returnTo, string mapPath)
        {
            ReturnTo = returnTo;
            ReturnTo.Session.SetFlag("playmap", true);
            Map = new MapData(31);
            MapPath = mapPath;

            // Camera with a 320 by 180 view, which Render later scales by 6.
            Camera = new Camera(320, 180);
            GameplayRenderer = new RpgGameplayRenderer(Camera);
            PixelHudRenderer = new RpgPixelHudRenderer();
            HiresRenderer = new RpgHiresRenderer();
            Foreground = new BackdropRenderer();
        }

        /// <summary>
        /// Calls End first, so buffers, window title, icon and audio left from any earlier start
        /// are released before being created again.
        /// </summary>
        public override void Begin()
        {
            End();
            base.Begin();
            // Window title and icon are swapped for the mini game and restored in End.
            Engine.Instance.Window.Title = "24 Carrot Magic";
            MTexture icon = GFX.Gui["SSC2025/garrodex/carrotsdl"];
            SnowyWindowIcons.SetWindowIconFromMTexture(Engine.Instance.Window.Handle, icon);
            // Silences Celeste's music, ambience and gameplay sounds; LevelLoader starts the mini
            // game's music afterwards unless the room has an event override.
            Audio.SetMusic(null, true, true);
            Audio.SetAltMusic(null);
            Audio.SetAmbience(null);
            Audio.BusStopAll("bus:/gameplay_sfx", false);
            Audio.ReleaseSnapshot(Snapshot);
            Snapshot = null;

            // Render targets used by every pass in Render; both sets are unloaded in End.
            RpgBuffers.Create();
            GameplayBuffers.Create();

            // Begin plays whichever room MapData already holds as CurrentRoom, and that room must
            // provide the base, bgtiles, solids and tiles layers.
            RoomData currentRoom = Map.Rooms[Map.CurrentRoom];

            BaseTilesLayer = currentRoom.TileLayerData["base"];
            BgTilesLayer = currentRoom.TileLayerData["bgtiles"];
            SolidsLayer = currentRoom.TileLayerData["solids"];
            VariationLayer = currentRoom.TileLayerData["tiles"];
            EntityLayer = currentRoom.EntityLayerData["entities"];
            DecorationLayer = currentRoom.EntityLayerData["deco"];

            Add(new Cursor(Vector2.Zero));

            // The room must be loaded before the Pathfinder is built from it.
            LevelLoader(currentRoom);

            Pf = new Pathfinder(currentRoom);

            new AngledWipe(this, wipeIn: true);
        }

        /// <summary>
        /// Restores the Celeste window title and icon, frees both buffer sets, lets the backdrops
        /// clean up, and silences audio and releases the snapshot.
        /// </summary>
        public override void End()
        {
            base.End();
            Engine.Instance.Window.Title = "Celeste";
            MTexture icon = GFX.Gui["SSC2025/garrodex/strawberrysdl"];
            SnowyWindowIcons.SetWindowIconFromMTexture(Engine.Instance.Window.Handle, icon);
            RpgBuffers.Unload();
            GameplayBuffers.Unload();
            Foreground.Ended(this);

            Audio.SetMusic(null, true, true);
            Audio.SetAltMusic(null);
            Audio.SetAmbience(null);
            Audio.BusStopAll("bus:/gameplay_sfx", false);
            Audio.ReleaseSnapshot(Snapshot);
            Snapshot = null;
        }

        /// <summary>
        /// Order per frame: entities first, then the timer, pause input, room change detection,
        /// door and wave logic, shake and backdrops.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // The run timer stops once the player dies or wins.
            if (!PlayerDead)
                TimeInMap += Engine.DeltaTime;

            PauseCheck();
            CheckRoomTransition();
            DoorsUpdate();

            ShakeUpdate();
            BackdropUpdate();

            glitchTimer += Engine.DeltaTime;
            glitchSeed = Calc.NextFloat(Calc.Random);
        }

        /// <summary>
        /// Ticks every backdrop in the foreground renderer; nothing runs if the renderer is
        /// missing.
        /// </summary>
        private void BackdropUpdate()
        {
            if (Foreground is null)
                return;

            foreach (var backdrop in Foreground.Backdrops)
                backdrop.Update(this);
        }

        /// <summary>
        /// Every 0.04 s of raw time a new offset is chosen; between picks the last offset holds.
        /// Example: shakeTimer 0.3 gives num 3, so each random axis is drawn from -3..3, but only
        /// its sign survives, times shakeStrength 0.25, giving -0.25, 0 or 0.25 per axis.
        /// </summary>
        void ShakeUpdate()
        {
            if (shakeTimer > 0)
            {
                if (OnRawInterval(0.04f))
                {
                    // Spread of the random pick; 0.3 s left gives ceil(3.0) = 3.
                    int num = (int)System.Math.Ceiling(shakeTimer * 10);
                    if (shakeDirection == Vector2.Zero)
                    {
                        shakeVector = new Vector2(-num + Calc.Random.Next((num * 2) + 1), -num + Calc.Random.Next((num * 2) + 1));
                    }
                    else
                    {
                        if (lastDirectionalShake == 0)
                        {
                            lastDirectionalShake = 1;
                        }
                        else
                        {
                            lastDirectionalShake *= -1;
                        }

                        // Directional shakes push against shakeDirection and alternate sign on
                        // each pick.
                        shakeVector = (-shakeDirection) * lastDirectionalShake * num;
                    }

                    float x = Math.Sign(shakeVector.X);
                    float y = Math.Sign(shakeVector.Y);
                    // Only the sign of each axis is kept, so the size of the offset always equals
                    // shakeStrength.
                    shakeVector = new Vector2(x, y) * shakeStrength;
                }
                // Decays at 1.5 times real time, so a default 0.3 s shake lasts about 0.2 s.
                shakeTimer -= Engine.RawDeltaTime * 1.5f;
            }
            else
            {
                // Clears any offset left over once the shake ends.
                shakeVector = Vector2.Zero;
            }
        }

        /// <summary>
        /// Starts a non-directional shake. The new strength always replaces the old one, but the
        /// time only grows: a 0.1 s call during 0.25 s of remaining shake keeps 0.25 s.
        /// </summary>
        public void Shake(float time = 0.3f, float strength = 0.25f)
        {
            shakeDirection = Vector2.Zero;
            shakeStrength = strength;
            shakeTimer = Math.Max(shakeTimer, time);
        }

        /// <summary>
        /// Runs the HUD's no-mana routine on the tracked PlayerHud; nothing happens if no HUD is in
        /// the scene.
        /// </summary>
        public void ShakeMana() => Tracker.GetEntity<PlayerHud>()?.Add(new Coroutine(Tracker.GetEntity<PlayerHud>().NoManaRoutine()));

        /// <summary>
        /// Per-frame room state: decides when waves start, when the room counts as cleared, and
        /// whether its doors are on. Started and Cleared live on the RoomData, so a cleared room
        /// stays cleared when it is revisited.
        /// </summary>
        public void DoorsUpdate()
        {
            RoomData room = Map.Rooms[Map.CurrentRoom];
            RpgPlayer player = Tracker.GetEntity<RpgPlayer>();
            if (player == null)
                return;

            // While a room is being swapped, and until the 0.75 s cooldown runs out, no waves
            // start and no clear is counted.
            if(Transitioning || transitionTimer > 0)
            {
                transitionTimer -= Engine.DeltaTime;
                return;
            }

            Vector2 playerCenter = player.Center;

            // The player must be 16 px inside the room's edges to start a wave. With room X 0 and
            // Width 320, the center X must lie between 16 and 304.
            float margin = 16f;
            bool playerInRoom = playerCenter.X >= room.X + margin &&
                playerCenter.X <= room.X + room.Width - margin &&
                playerCenter.Y >= room.Y + margin &&
                playerCenter.Y <= room.Y + room.Height - margin;
            // remainingEnemies counts live enemies, and remainingEnemiesSpawns counts spawner
            // entities still in the scene.
            int remainingEnemies = Tracker.CountEntities<Enemy>();
            int remainingEnemiesSpawns = Tracker.CountEntities<EnemySpawn>();
            // Start, boss, item-entrance and observatory rooms hold no fight; they are forced
            // started and cleared every frame, so their doors stay off.
            if (room.Id == "room_0" ||
                room.Id.StartsWith("boss_") ||
                room.Id.StartsWith("itementrance") ||
                room.Id.StartsWith("observatory"))
            {
                room.Started = true;
                room.Cleared = true;
            }

            // Item and outro rooms spawn items once, forced past the chance roll; Cleared then
            // marks that the items were already given.
            if (room.Id.StartsWith("spawnitem") || room.Id.StartsWith("outro_"))
            {
                room.Started = true;

                if (!room.Cleared)
                {
                    if (room.Id.StartsWith("outro_"))
                    {
                        Audio.Play("event:/snowy_ssc4/sfx/itemspawn");
                    }
                    SpawnItems(true);
                    room.Cleared = true;
                }
            }

            // Trigger initial enemy spawns
            if ((!room.Started && playerInRoom && remainingEnemiesSpawns > 0 && !room.Cleared && !spawning) ||
                (room.Started && playerInRoom && remainingEnemies == 0 && remainingEnemiesSpawns > 0 && !room.Cleared && !spawning))
            {
                SpawnEnemies();
                room.Started = true;
                
                // Lock doors
                foreach (var door in room.Doors)
                {
                    // Every door of the room is switched on while a wave is active.
                    door.On = true;
                }
                // Returning here keeps the clear check below from running on the frame a wave
                // starts.
                return;
            }

            // Check if room is cleared
            if (room.Started && !room.Cleared && remainingEnemies == 0 && remainingEnemiesSpawns == 0 && !spawning)
            {
                // Clearing needs no enemies and no spawners left, and because Cleared is set here
                // the completion rewards run only once per room.
                room.Cleared = true; // mark before calling OnRoomCompleted
                OnRoomCompleted();
            }

            // If room cleared, unlock doors (that are open)
            if (room.Cleared)
            {
                // A cleared room switches all its doors off every frame, including rooms cleared
                // by the id rules above.
                foreach (var door in room.Doors)
                {
                    door.On = false;
                }
            }
        }
        /// <summary>
        /// Reward for finishing a fight: the rooms-cleared count goes up, confetti appears near the
        /// player, and an item spawn is rolled.
        /// </summary>
        private void OnRoomCompleted()
        {
            // Increment rooms cleared
            RoomsCleared++;

            // Play confetti like summit checkpoint
            Audio.Play("event:/game/07_summit/checkpoint_confetti");
            // Confetti is placed 8 px right and 8 px down from the player's Position.
            Add(new SummitCheckpoint.ConfettiRenderer(Player.Position + new Vector2(8, 8)));

            // Spawn some items
            SpawnItems();
        }
        /// <summary>
        /// One roll decides for the whole call unless force is set. With ItemSpawnChance 0.3, a
        /// roll of 0.5 spawns nothing, while a roll of 0.2 triggers every ItemSpawnPoint, with a
        /// sound for each, and every HeartSpawnPoint.
        /// </summary>
        public void SpawnItems(bool force = false)
        {
            if(Calc.NextFloat(Calc.Random) > ItemSpawnChance && !force)
                return; // skip spawning items based on the player's item spawn chance
            // Spawn regular items
            foreach (ItemSpawnPoint spawnPoint in Tracker.GetEntities<ItemSpawnPoint>())
            {
                spawnPoint?.SpawnItem();
                Audio.Play("event:/snowy_ssc4/sfx/itemspawn");
            }

            // Spawn hearts separately
            foreach (HeartSpawnPoint heartPoint in Tracker.GetEntities<HeartSpawnPoint>())
            {
                heartPoint?.SpawnItem();
            }
        }
        /// <summary>
        /// Fires one wave: only the spawners sharing the smallest WaveIndex spawn. With spawners on
        /// waves 2, 2 and 5, the two wave-2 spawners fire now, and the wave-5 spawner waits for
        /// DoorsUpdate's next call after the enemies are gone.
        /// </summary>
        public void SpawnEnemies()
        {
            // Make sure this room hasn't been cleared
            if (Map.Rooms[Map.CurrentRoom].Cleared) return;

            // Get waves in order
            var spawns = Tracker.GetEntities<EnemySpawn>()
                                .Cast<EnemySpawn>()
                                .ToList();
            // This guard must come before Min, because Min on an empty sequence of ints throws.
            if (spawns.Count == 0) return; // nothing to spawn

            Audio.Play("event:/game/02_old_site/sequence_badeline_intro");
            int lowestId = spawns.Min(s => s.WaveIndex);

            // Get all spawns with the lowest wave
            var waveSpawns = spawns.Where(s => s.WaveIndex == lowestId).ToList();

            if (waveSpawns.Count > 0)
            {
                foreach (EnemySpawn spawner in waveSpawns)
                {
                    // Only the first spawner of the wave rolls whether the following wave is
                    // skipped, so a wave with many spawners rolls once.
                    if (spawner == waveSpawns.First())
                        spawner.SpawnWave(firstPoint: true);
                    else
                        spawner.SpawnWave(firstPoint: false);
                }
            }
        }

        /// <summary>
        /// Stores the strength that the glitch pass in Render reads through the same static Value.
        /// </summary>
        public void SetGlitch(float value)
        {
            GlitchDotCsButTalveLinDoesntHaveAForcefulCrashForUsingItInANonLevelScene.Value = value;
        }    

        /// <summary>
        /// Starts the player's glitch coroutine on the player entity, so Player must already exist.
        /// </summary>
        public void GlitchEffect()
        {
            Player.Add(new Coroutine(Player.GlitchRoutine()));
        }

        /// <summary>
        /// Adds the current shake offset and floors the camera to whole pixels before any drawing.
        /// Visible BeforeRenderHook callbacks then run with the shaken camera; AfterRender puts the
        /// saved position back.
        /// </summary>
        public override void BeforeRender()
        {
            base.BeforeRender();
            cameraPreShake = Camera.Position;
            Camera.Position += shakeVector;
            Camera.Position = Calc.Floor(Camera.Position);
            foreach (BeforeRenderHook component in Tracker.GetComponents<BeforeRenderHook>())
            {
                if (component.Visible)
                {
                    component.Callback();
                }
            }
        }

        /// <summary>
        /// Four passes: gameplay into RpgBuffers.Gameplay, a copy into RpgBuffers.Level with
        /// backdrops and glitch on top, a zoomed capture for the death recap while the player is
        /// alive, then the level scaled to the back buffer under the HUD and pause overlay.
        /// </summary>
        public override void Render()
        {
            SpriteBatch spriteBatch = Draw.SpriteBatch;
            GraphicsDevice gd = Engine.Graphics.GraphicsDevice;

            // ==============================
            // PASS 1: GAMEPLAY TO RpgBuffers.Gameplay
            // ==============================
            gd.SetRenderTarget(RpgBuffers.Gameplay);
            // Areas the gameplay renderer leaves empty come out black.
            gd.Clear(Color.Black);

            // Render gameplay entities and tiles
            GameplayRenderer.Render(this);

            // ==============================
            // PASS 2: Copy RpgBuffers.Gameplay to RpgBuffers.Level (full screen)
            // ==============================
            gd.SetRenderTarget(RpgBuffers.Level);
            gd.Clear(Color.Black);

            // PointClamp keeps the low-resolution pixels sharp in this copy and in the later
            // scaled draws.
            spriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.Default,
                RasterizerState.CullNone,
                null,
                Matrix.Identity
            );
            spriteBatch.Draw(RpgBuffers.Gameplay, Vector2.Zero, Color.White);
            spriteBatch.End();

            // ==============================
            // PASS 3: Render foreground with glitch effect
            // ==============================

            //Foreground
            Foreground?.Render(this);

            // Applied to the finished level buffer, so the glitch also covers the backdrops drawn
            // just before it.
            GlitchDotCsButTalveLinDoesntHaveAForcefulCrashForUsingItInANonLevelScene.Apply(RpgBuffers.Level, glitchTimer * 2, glitchSeed, MathF.Tau);

            ////////////////////////////////
            ////////////////////////////////
            // DEATH RECAP TIME
            ////////////////////////////////
            ////////////////////////////////
            Matrix MagicScrewItAllDownTheDrainMatrix = Matrix.CreateScale(6f) * Engine.ScreenMatrix;

            // The recap buffer is refreshed only while the player is alive and has not won, so
            // after that it keeps the last frame around the player.
            if (!PlayerDead)
            {
                // Clear target
                gd.SetRenderTarget(RpgBuffers.DeathRecap);
                gd.Clear(Color.Black);
                // The player's position relative to the camera, which is the level buffer's pixel
                // position when the buffer maps one to one to the camera view.
                Vector2 playerScreenPos = Player.Center - Camera.Position;

                // Calculate source rectangle 112x112 centered on playerScreenPos
                Rectangle sourceRect = new Rectangle(
                    (int)(playerScreenPos.X - 55.916668f), // half of 112
                    (int)(playerScreenPos.Y - 55.916668f),
                    112,
                    112
                );

                // Begin spriteBatch for level zoom
                spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.AlphaBlend,
                    SamplerState.PointClamp,
                    DepthStencilState.Default,
                    RasterizerState.CullNone,
                    null,
                    Matrix.CreateScale(6f) // Zoom x6
                );

                // The 112 by 112 region around the player, drawn at scale 6, fills 672 by 672
                // pixels of the recap buffer.
                spriteBatch.Draw(RpgBuffers.Level, Vector2.Zero, sourceRect, Color.White);

                spriteBatch.End();
            }

            // ==============================
            // PASS 4: Draw the level to the screen
            // ==============================
            gd.SetRenderTarget(null);
            // From here on, drawing goes to the back buffer.
            gd.Clear(Color.Black);

            // Begin spriteBatch for level zoom
            spriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.Default,
                RasterizerState.CullNone,
                null,
                MagicScrewItAllDownTheDrainMatrix // Zoom x6
            );

            // At scale 6, each pixel of the level buffer covers 6 by 6 units of the 1920 by 1080
            // space that Engine.ScreenMatrix maps onto the window.
            spriteBatch.Draw(RpgBuffers.Level, Vector2.Zero, Color.White);

            spriteBatch.End();

            ////////////////////////////////
            ////////////////////////////////
            // render HUD layers after the level
            ////////////////////////////////
            ////////////////////////////////

            PixelHudRenderer.Render(this);
            // The HUD layers are drawn after the scaled level, so the glitch and the 6x zoom do
            // not apply to them; the pause overlay goes last so it dims everything.
            HiresRenderer.Render(this);
            PauseRender();
            base.Render();
        }

        /// <summary>
        /// Undoes the shake offset added in BeforeRender, so the camera's logical position never
        /// keeps the shake.
        /// </summary>
        public override void AfterRender()
        {
            base.AfterRender();
            Camera.Position = cameraPreShake;
        }

        /// <summary>
        /// Builds all entities of a room from RoomData, placing entity coordinates relative to the
        /// room's X and Y. It runs on the first load and after each transition, so shared objects
        /// are created only when still missing.
        /// </summary>
        void LevelLoader(RoomData data)
        {
            Vector2 center = new Vector2(data.X, data.Y);

            Raining = false;
            Autumn = false;

            // Backdrops and particle systems are created only when none exist yet, so transitions
            // do not add duplicates.
            if (Particles == null && ParticlesBG == null && ParticlesFG == null)
            {
                Foreground.Backdrops.Add(new RainFGButNotLevelScene(1f));
                Foreground.Backdrops.Add(new PetalsButNotLevelScene());

                // Depths 30, 1000, -2000 and -2000000 place these layers; lower depths draw in
                // front, and the HUD system also carries the SubHUD tag.
                Particles = new ParticleSystem(30, 400);
                Particles.AddTag(Tags.Global);
                Add(Particles);

                ParticlesBG = new ParticleSystem(1000, 400);
                ParticlesBG.AddTag(Tags.Global);
                Add(ParticlesBG);

                ParticlesFG = new ParticleSystem(-2000, 800);
                ParticlesFG.AddTag(Tags.Global);
                Add(ParticlesFG);

                ParticlesHUD = new ParticleSystem(-2000000, 800);
                ParticlesHUD.AddTag(Tags.Global);
                ParticlesHUD.AddTag(TagsExt.SubHUD);
                Add(ParticlesHUD);
            }
            if (MirrorSurfaces == null)
            {
                MirrorSurfaces = new RoguelikeMirrorSurfaces();
                Add(MirrorSurfaces);
            }

            bool hasEventOverride = false;

            // Observatory rooms get no base or variation tiles; every room gets the background and
            // solids layers.
            if (!data.Id.StartsWith("observatory_"))
            {
                Add(new RpgTiles(center, BaseTilesLayer, 5100, false, "rpg/tiles/foresttiles", "rpg/tiles/autumntiles"));
                Add(new RpgTiles(center, VariationLayer, 4999, false, "rpg/tiles/foresttiles", "rpg/tiles/autumntiles"));

            }
            Add(new RpgTiles(center, BgTilesLayer, 5000, false, "rpg/tiles/foresttiles", "rpg/tiles/autumntiles"));
            Add(new RpgTiles(center, SolidsLayer, 1000, true, "rpg/tiles/foresttiles", "rpg/tiles/autumntiles"));
            Add(new RpgTiles(center, SolidsLayer, -1000, false, "rpg/tiles/foresttiles", "rpg/tiles/autumntiles"));
            // Room bounds are built from the solids layer.
            Add(new RoomBoundary(center, SolidsLayer));

            foreach (var layer in data.EntityLayerData.Values)
            {
                foreach (RpgEntity entity in layer.EntityData)
                {
                    switch (entity.Name)
                    {
                        case "playerspawn":
                            // Only the first playerspawn ever creates the player. In that same
                            // room a silver berry item is placed 256 px right and 64 px down from
                            // the room origin.
                            if (Player == null)
                            {
                                Add(Player = new RpgPlayer(center + new Vector2(entity.X, entity.Y), true));
                                ItemSpawn silverBerry = new ItemSpawn(center + new Vector2(256, 64), new Entities.PlayerInventory.PassiveItems.SilverBerryItem(Player));
                                Add(silverBerry);
                            }
                            break;
                        case "decal":
                            Add(new RpgDecal(center + new Vector2(entity.X, entity.Y), entity.Attributes["sprite"], int.Parse(entity.Attributes["depth"]), float.Parse(entity.Attributes["offset"])));
                            break;
                        case "npc":
                            // Facing is parsed from a string attribute by RpgNpc.ParseDirection.
                            Entities.RpgNpc.Direction npcFacing = RpgNpc.ParseDirection(entity.Attributes["facingDirection"]);
                            Add(new RpgNpc(center + new Vector2(entity.X, entity.Y), entity.Attributes["dialogId"], entity.Attributes["spritePath"], npcFacing));
                            break;
                        case "loadingzone":
                            var dir = RpgLoadingZone.ParseDirection(entity.Attributes["enterDirection"]);
                            var zone = new RpgLoadingZone(
                                center + new Vector2(entity.X, entity.Y),
                                entity.Attributes["roomId"],
                                dir,
                                entity.Attributes["transitionId"],
                                int.Parse(entity.Attributes["width"]),
                                int.Parse(entity.Attributes["height"]),
                                bool.Parse(entity.Attributes["input"])
                            );

                            // Zones that do not lead to o, b, observatory or boss rooms are
                            // redirected to SourceRoomId and given PendingTransitionId, so they
                            // lead back to where the player came from.
                            if (zone.RoomId != "o" && !zone.RoomId.StartsWith("observatory") && zone.RoomId != "b" && !zone.RoomId.StartsWith("boss"))
                            {
                                zone.RoomId = SourceRoomId;
                                zone.TransitionId = PendingTransitionId;
                            }
                            // Zones whose target is an outro room are built but never added, so
                            // they have no effect.
                            if (!zone.RoomId.StartsWith("outro"))
                                Add(zone);

                            // Because redirected zones take PendingTransitionId as their id, the
                            // first one processed matches. The player is moved beside it, and
                            // clearing the id stops later zones from moving the player again.
                            if (!string.IsNullOrEmpty(PendingTransitionId) && zone.TransitionId == PendingTransitionId)
                            {
                                LoadingZoneOffset(Player, zone);
                                PendingTransitionId = null;
                            }
                            break;
                        case "door":
                            // Each door is tied to the current room's RoomData, which DoorsUpdate
                            // switches on and off.
                            var entanceDir = RoomDoor.ParseDirection(entity.Attributes["direction"]);
                            var door = new RoomDoor(
                                center + new Vector2(entity.X, entity.Y),
                                float.Parse(entity.Attributes["width"]),
                                float.Parse(entity.Attributes["height"]),
                                entanceDir,
                                int.Parse(entity.Attributes["index"]),
                                Map.Rooms[Map.CurrentRoom]
                            );
                            Add(door);
                            data.Doors.Add(door); // track per-room for cleanup
                            break;
                            case "enemyspawner":
                            // spawnid, nextchance and waveid are parsed from attributes; waveid is
                            // the WaveIndex that SpawnEnemies orders waves by.
                            Add(new EnemySpawn(center + new Vector2(entity.X, entity.Y), 
                                int.Parse(entity.Attributes["spawnid"]),
                                float.Parse(entity.Attributes["nextchance"]),
                                int.Parse(entity.Attributes["waveid"])));
                            break;
                        case "offgridsolid":
                            Add(new OffGrid(center + new Vector2(entity.X, entity.Y),
                                float.Parse(entity.Attributes["width"]),
                                float.Parse(entity.Attributes["height"])));
                            break;
                        case "itemspawn":
                            // Every itemspawn entity offers a MauveSmoothie for the current
                            // player.
                            ItemSpawn testItem = new ItemSpawn(center + new Vector2(entity.X, entity.Y), new Entities.PlayerInventory.PassiveItems.MauveSmoothie(Player));
                            Add(testItem);
                            break;
                        case "observatory":
                            // Observatories are shifted 12 px right and 12 px down from the entity
                            // position.
                            Observatory observatory = new Observatory(center + new Vector2(entity.X + 12, entity.Y + 12));
                            Add(observatory);
                            break;
                        case "itemspawnpoint":
                            ItemSpawnPoint item = new ItemSpawnPoint(center + new Vector2(entity.X, entity.Y));
                            Add(item);
                            break;
                        case "heartspawnpoint":
                            HeartSpawnPoint heart = new HeartSpawnPoint(center + new Vector2(entity.X, entity.Y));
                            Add(heart);
                            break;
                        case "eventoverride":
                            // A room with an event override skips the default gameplay music
                            // below.
                            hasEventOverride = true;
                            EventOverride ovr = new EventOverride(center + new Vector2(entity.X, entity.Y), entity.Attributes["event"]);
                            Add(ovr);
                            break;
                        case "bossspawn":
                            BossSpawn boss = new BossSpawn(center + new Vector2(entity.X, entity.Y));
                            Add(boss);
                            break;
                        case "puddle":
                            Puddle puddle = new Puddle(center + new Vector2(entity.X, entity.Y), int.Parse(entity.Attributes["type"]));
                            Add(puddle);
                            break;
                        case "leafpile":
                            // The three leaf pile entity names map to sizes 0, 1 and 2.
                            LeafPile leafpile = new LeafPile(center + new Vector2(entity.X, entity.Y), 0);
                            Add(leafpile);
                            break;
                        case "leafpilemed":
                            LeafPile leafpilemed = new LeafPile(center + new Vector2(entity.X, entity.Y), 1);
                            Add(leafpilemed);
                            break;
                        case "leafpilebig":
                            LeafPile leafpilebig = new LeafPile(center + new Vector2(entity.X, entity.Y), 2);
                            Add(leafpilebig);
                            break;
                    }
                }
            }

            // The glitched state is reset on every room load; Player must exist by now, so the
            // first room needs a playerspawn.
            Player.GlitchedState = false;
            if (!hasEventOverride)
            {
                Audio.SetMusic("event:/snowy_ssc4/gameplaymusic", true, true);
            }
            // Marks the room as visited once its entities are built.
            Map.Rooms[Map.CurrentRoom].Seen = true;

            // Each passive item gets a room-entry hook after the room is fully built; null slots
            // are skipped.
            foreach (var passive in Player.PassiveItems)
            {
                passive?.OnRoomEnter();
            }
        }

        /// <summary>
        /// Detects the player leaving the current room through its bounds and starts a transition
        /// to the first other room that contains the player's center. Edges count as inside and no
        /// margin applies. If no room contains the player, nothing happens.
        /// </summary>
        void CheckRoomTransition()
        {
            RpgPlayer player = Tracker.GetEntity<RpgPlayer>();
            if (player == null) return;

            Vector2 playerPos = player.Center;
            RoomData current = Map.Rooms[Map.CurrentRoom];

            // Bounds check: is player outside current room?
            if (playerPos.X >= current.X &&
                playerPos.X <= current.X + current.Width &&
                playerPos.Y >= current.Y &&
                playerPos.Y <= current.Y + current.Height)
            {
                return; // player still inside current room
            }

            // Find the room the player is in
            foreach (var room in Map.Rooms.Values)
            {
                if (room.Id == Map.CurrentRoom) continue;

                if (playerPos.X >= room.X && playerPos.X <= room.X + room.Width &&
                    playerPos.Y >= room.Y && playerPos.Y <= room.Y + room.Height)
                {
                    TransitionToRoom(room.Id, false); // fade reload
                    break;
                }
            }
        }

        /// <summary>
        /// Fades out for 0.25 s, removes room entities, loads roomId, snaps the camera, then fades
        /// in for 0.25 s and clears Transitioning. A call made while a transition is running is
        /// ignored.
        /// </summary>
        public void TransitionToRoom(string roomId, bool reload = false)
        {
            if (Transitioning) return;
            Engine.Graphics?.GraphicsDevice.Clear(Color.Black); //hack-ing fix
            Audio.Play("event:/snowy_ssc4/sfx/transition");
            Transitioning = true;
            // DoorsUpdate stays idle for whatever remains of these 0.75 s, or longer if the
            // fade-in is still running.
            transitionTimer = 0.75f; // seconds

            new FadeWipe(this, wipeIn: false, onComplete: () =>
            {
                RpgPlayer player = Tracker.GetEntity<RpgPlayer>();

                foreach (Entity entity in Entities)
                {
                    // Persistent objects survive the swap: the player, cursor, particle systems,
                    // HUDs, menus, heart spawns and mirror surfaces; everything else belongs to
                    // the old room.
                    if (entity is not RpgPlayer &&
                        entity is not Cursor &&
                        entity is not ParticleSystem &&
                        entity is not PlayerHud &&
                        entity is not HDPlayerHud &&
                        entity is not MapMenu &&
                        entity is not PassiveSwapMenu &&
                        entity is not EndMenu &&
                        entity is not HeartSpawn &&
                        entity is not RoguelikeMirrorSurfaces
                        )
                        entity.RemoveSelf();
                }

                // The room id must exist in Map.Rooms and provide the same layer keys that Begin
                // reads.
                Map.CurrentRoom = roomId;
                RoomData currentRoom = Map.Rooms[Map.CurrentRoom];

                BaseTilesLayer = currentRoom.TileLayerData["base"];
                BgTilesLayer = currentRoom.TileLayerData["bgtiles"];
                SolidsLayer = currentRoom.TileLayerData["solids"];
                VariationLayer = currentRoom.TileLayerData["tiles"];
                EntityLayer = currentRoom.EntityLayerData["entities"];
                DecorationLayer = currentRoom.EntityLayerData["deco"];

                LevelLoader(currentRoom);
                Pf = new Pathfinder(currentRoom);

                // Snapping avoids the camera panning across from the old room's position.
                player?.SnapCameraToPlayer(Camera);

                // Fade-in after we’re done
                new FadeWipe(this, wipeIn: true, onComplete: () =>
                {
                    Transitioning = false;
                }).Duration = 0.25f;
            }).Duration = 0.25f;
        }

        /// <summary>
        /// Places the player just outside the zone's center in the direction the zone is entered
        /// from, then snaps the camera there.
        /// </summary>
        private void LoadingZoneOffset(RpgPlayer player, RpgLoadingZone zone)
        {
            Vector2 offset = RpgLoadingZone.GetSpawnOffset(zone.EnterDirection);
            Vector2 newPosition = zone.Center + offset;
            player.Center = newPosition;
            player.SnapCameraToPlayer(Camera);
        }

        /// <summary>
        /// Ends the run: counts uncleared rooms for the silver check, flags the returning session,
        /// and reloads it.
        /// </summary>
        public void Win()
        {
            Audio.ReleaseSnapshot(Snapshot);
            Snapshot = null;

            int remainingRooms = 0;
            foreach (var room in Map.Rooms.Values)
            {
                if (!room.Cleared)
                    remainingRooms++;
            }

            AllRoomsCleared = remainingRooms == 0;
            // silverwin replaces winmap when Silver holds; only one of the two flags is set.
            ReturnTo.Session.SetFlag(Silver ? "silverwin" : "winmap", true);
            new FadeWipe(ReturnTo, true);
            // Replacing Engine.Scene ends this scene, and End then restores the window and audio.
            Engine.Scene = new LevelLoader(ReturnTo.Session);
        }

        /// <summary>
        /// Updates an open menu by hand; otherwise a fresh pause or escape press opens the pause
        /// menu when CanPause holds and the player is not leaving.
        /// </summary>
        private void PauseCheck()
        {
            if (PauseMenu != null)
            {
                PauseMenu.Update();
            }
            else if (!Leaving && (Input.Pause.Pressed || Input.ESC.Pressed) && CanPause)
            {
                // Consuming the buffered presses keeps the same press from acting on the new menu.
                Input.Pause.ConsumeBuffer();
                Input.ESC.ConsumeBuffer();
                CreatePauseMenu();
                Paused = true;
            }

            // Moving at 6 per second, the overlay reaches 0.75 in 0.125 s.
            PauseFade = Calc.Approach(PauseFade, PauseMenu != null ? 0.75f : 0.0f, Engine.DeltaTime * 6);
        }

        /// <summary>
        /// The rectangle runs from -1 to 1921 across and -1 to 1081 down, covering the full 1920 by
        /// 1080 screen space.
        /// </summary>
        private void PauseRender()
        {
            if (PauseFade > 0)
            {
                Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, RasterizerState.CullNone, null, Engine.ScreenMatrix);
                Draw.Rect(-1, -1, 1922, 1082, Color.Black * PauseFade);
                PauseMenu?.Render();
                Draw.SpriteBatch.End();
            }
        }

        /// <summary>
        /// The pause menu is not added to the scene; PauseCheck updates it and PauseRender draws
        /// it. Opening it pauses gameplay sound effects and starts a pause snapshot.
        /// </summary>
        private void CreatePauseMenu()
        {
            Audio.Play("event:/ui/game/pause");
            Audio.PauseGameplaySfx = true;
            Snapshot = Audio.CreateSnapshot("snapshot:/pause_menu", true);

            TextMenu pause = new TextMenu();
            // Continue runs the same handler as cancel, escape and pause.
            pause.Add(new Button(Dialog.Clean("ssc2025_snowy_continue")).Pressed(() =>
            {
                pause.OnCancel();
            }));
            // Options swaps this menu for the options menu and leaves the scene paused.
            pause.Add(new Button(Dialog.Clean("ssc2025_snowy_options")).Pressed(() =>
            {
                PauseMenu = null;
                pause.RemoveSelf();
                OpenOptionsMenu();
            }));
            // Quit unpauses at once and fades out; gameplay audio is cleaned up only when the fade
            // completes.
            pause.Add(new Button(Dialog.Clean("ssc2025_snowy_quit")).Pressed(() =>
            {
                Leaving = true;
                PauseMenu = null;
                Paused = false;
                new FadeWipe(this, wipeIn: false, onComplete: () =>
                {
                    Audio.BusStopAll("bus:/gameplay_sfx", false);
                    Audio.PauseGameplaySfx = false;
                    Audio.ReleaseSnapshot(Snapshot);
                    Snapshot = null;

                    // With no Level to return to, the fade ends and the scene stays as it is.
                    if (ReturnTo == null)
                        return;

                    ReturnTo.Session.SetFlag("quitout", true);
                    ReturnTo.Session.Audio.Apply(false);
                    new FadeWipe(ReturnTo, true);
                    Engine.Scene = new LevelLoader(ReturnTo.Session);
                });
            }));

            // Shared close handler: resumes gameplay sound, releases the snapshot and removes the
            // menu.
            pause.OnCancel = pause.OnESC = pause.OnPause = delegate
            {
                Audio.PauseGameplaySfx = false;
                Audio.ReleaseSnapshot(Snapshot);
                Audio.Play("event:/ui/game/unpause");
                Snapshot = null;
                PauseMenu = null;
                Paused = false;
                pause.RemoveSelf();
            };
            PauseMenu = pause;
        }

        /// <summary>
        /// Opens Celeste's in-game options with the pause snapshot, then trims it by removing the
        /// last two items and six consecutive items after the first.
        /// </summary>
        private void OpenOptionsMenu()
        {
            TextMenu pauseOptions = MenuOptions.Create(inGame: true, Snapshot);
            pauseOptions.Remove(pauseOptions.Items[^1]);
            pauseOptions.Remove(pauseOptions.Items[^1]);
            pauseOptions.Remove(pauseOptions.Items[1]);
            pauseOptions.Remove(pauseOptions.Items[1]);
            pauseOptions.Remove(pauseOptions.Items[1]);
            pauseOptions.Remove(pauseOptions.Items[1]);
            pauseOptions.Remove(pauseOptions.Items[1]);
            pauseOptions.Remove(pauseOptions.Items[1]);
            // Closing the options resumes the game directly rather than going back to the pause
            // menu.
            pauseOptions.OnCancel = pauseOptions.OnESC = pauseOptions.OnPause = delegate
            {
                Audio.PauseGameplaySfx = false;
                Audio.ReleaseSnapshot(Snapshot);
                Audio.Play("event:/ui/game/unpause");
                Snapshot = null;
                PauseMenu = null;
                Paused = false;
                pauseOptions.RemoveSelf();
            };
            PauseMenu = pauseOptions;
            // Unlike the pause menu, this menu is also added to the scene as an entity.
            Add(pauseOptions);
        }
    }
}
