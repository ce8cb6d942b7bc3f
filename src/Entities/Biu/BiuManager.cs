/*
 * Runs a grid-based push-puzzle minigame on an in-level console. Talking to the entity puts the
 * player in the dummy state and fades the puzzle in; aim input moves the piece, Dash resets, Grab
 * undoes and the journal button exits. LoadMap builds SokobanObj entities from another room's
 * Solids string, one character per 8-pixel cell, placed at the first node. The Sequence coroutine
 * moves the piece, animates the queued IRunnableWrapper steps and pushes them onto History for
 * undo. BeforeRender draws the puzzle into a 320x180 target, and a Level.Render IL hook draws it
 * through a shader. While the "biu_manager_open" flag is set, spike and crystal spinner player
 * collisions are skipped.
 */
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.Helpers;
using Celeste.Mod.SantasGifts25.Utils;
using FrostHelper;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Cil;
using MonoMod.ModInterop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.SantasGifts25.Entities.Biu;

[CustomEntity("SantasGifts25/BiuManager")]
[Tracked(false)]
public class BiuManager : Entity
{
    #region GetSet
    public string Flag;
    public string Extra;

    private static Chooser<MTexture> sourceChooser = new Chooser<MTexture>(
        GFX.Game["particles/smoke0"],
        GFX.Game["particles/smoke1"],
        GFX.Game["particles/smoke2"],
        GFX.Game["particles/smoke3"]
    );
    /// <summary>
    /// Smoke puffs aimed downward (PiOver2 with y pointing down) that fade from the first color to
    /// the second late in their life.
    /// </summary>
    public static ParticleType Boom = new ParticleType
    {
        SourceChooser = sourceChooser,
        Color = Calc.HexToColor("ffc9a3"),
        Color2 = Calc.HexToColor("3d2b2b"),
        ColorMode = ParticleType.ColorModes.Fade,
        FadeMode = ParticleType.FadeModes.Late,
        Acceleration = new Vector2(0, 4),
        LifeMin = .1f,
        LifeMax = .3f,
        Size = 1.4f,
        SizeRange = 0.1f,
        Direction = MathHelper.PiOver2,
        DirectionRange = 0.5f,
        SpeedMin = 40,
        SpeedMax = 120,
        RotationMode = ParticleType.RotationModes.Random,
        SpinFlippedChance = true,
        SpinMin = 10,
        SpinMax = 20,
        Friction = 430f,
        ScaleOut = true,
        UseActualDeltaTime = true
    };

    /// <summary>
    /// Background tile textures keyed by the characters of the puzzle room's Bg string; '0' is
    /// skipped in BeforeRender and has no entry.
    /// </summary>
    public static readonly Dictionary<char, MTexture> BGTiles = new Dictionary<char, MTexture>{
        {'9',GFX.Game["objects/SSC2025/calsanor/sokoban/void"]},
        {'1',GFX.Game["objects/SSC2025/calsanor/sokoban/ground"]},
        {'5',GFX.Game["objects/SSC2025/calsanor/sokoban/reed"]}
    };

    public bool LeftPressed => Input.Aim.Left.Pressed(Input.Gamepad, 0.25f);
    public bool RightPressed => Input.Aim.Right.Pressed(Input.Gamepad, 0.25f);
    public bool UpPressed => Input.Aim.Up.Pressed(Input.Gamepad, 0.25f);
    public bool DownPressed => Input.Aim.Down.Pressed(Input.Gamepad, 0.25f);

    private float openPercent;
    /// <summary>
    /// The setter keeps the session flag "biu_manager_open" equal to OpenPercent &gt; 0, so the
    /// static spike and spinner hooks can see whether any console is open.
    /// </summary>
    public float OpenPercent
    {
        get => openPercent;
        set
        {
            openPercent = value;
            if(Scene is Level level)
            {
                level.Session.SetFlag("biu_manager_open", value > 0f);
            }
        }
    }


    /// <summary>
    /// Clears the open flag and frees the render target; BeforeRender creates a new target if it
    /// runs again.
    /// </summary>
    public override void Removed(Scene scene)
    {
        (Scene as Level).Session.SetFlag("biu_manager_open", false);
        buffer?.Dispose();
        buffer = null;
        base.Removed(scene);
    }

    public override void SceneEnd(Scene scene)
    {
        base.SceneEnd(scene);
        buffer?.Dispose();
        buffer = null;
    }
    
    /// <summary>
    /// True only once the fade-in has reached 1; input, reset and undo are all gated on it.
    /// </summary>
    public bool Open => OpenPercent >= 1f;
    #endregion
    
    
    
    
    
    
    public List<SokobanObj> objects = new List<SokobanObj>();
    public List<IRunnableWrapper> ToRun = new List<IRunnableWrapper>();
    /// <summary>
    /// Each entry holds the steps of one move in reverse order, so an undo replays them last-first.
    /// </summary>
    public Stack<List<IRunnableWrapper>> History = new Stack<List<IRunnableWrapper>>();
    private Vector2 roomOrigin;
    /// <summary>
    /// World position of the first node, where cell (0,0) of the puzzle is drawn; zero when the
    /// entity has no nodes.
    /// </summary>
    public readonly Vector2 NodeOffset;
    /// <summary>
    /// Cleared whenever objects change, so the next BeforeRender sorts them by depth again.
    /// </summary>
    private bool sorted = false;
    private VirtualRenderTarget buffer;
    private readonly string room;
    public List<ConfettiRenderer> Confetti = new List<ConfettiRenderer>();
    public Rectangle levelBounds;
    public You you;
    private Coroutine routine;
    public ParticleSystem ParticlesBG;
    public ParticleSystem ParticlesFG;
    public float TurnOffPercent;
    public float ResetPercent;
    private bool hasWinCondition = true;
    public TalkComponent Talker;
    public SoundSource Sound;
    public bool YouHasWon;
    public bool CloseSignal;
    

    public BiuManager(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
    {
        // Dialog-cleaned hint text that BiuGUI shows above the button prompts when it is not
        // blank.
        Extra = Dialog.Clean(data.String("text", ""));
        roomOrigin = offset;
        Depth = 914;
        room = data.String("room", "someRoom");
        Flag = data.String("flag", "someFlag");
        
        // Created here and recreated in BeforeRender whenever Removed or SceneEnd has disposed it.
        buffer = VirtualContent.CreateRenderTarget("SSC2025_calsanor_BiuBuffer", 320, 180);
        // The two particle systems sit one depth behind and one in front of the console; they are
        // updated in Update and drawn only into the buffer.
        ParticlesBG = new ParticleSystem(Depth+1, 250);
        ParticlesFG = new ParticleSystem(Depth-1, 250);
        
        Add(new BeforeRenderHook(BeforeRender));
        if (data.NodesOffset(offset) != null && data.NodesOffset(offset).Length >= 1)
        {
            NodeOffset = data.NodesOffset(offset)[0];
        }
        else
        {
            NodeOffset = Vector2.Zero;
        }
        // The talk area covers the entity's rectangle, with the indicator centered 8 pixels above
        // its top edge.
        Talker = new TalkComponent(new Rectangle(0, 0, data.Width, data.Height), new Vector2(data.Width / 2, -8f), OnTalk);
        Add(Talker);
        Add(new Monocle.Image(GFX.Game["objects/SSC2025/calsanor/sokoban/console"]));
        Add(Sound = new SoundSource());
    }

    /// <summary>
    /// Objects are real scene entities as well as members of this list, and Parent lets them reach
    /// the manager.
    /// </summary>
    public void AddObject(SokobanObj obj)
    {
        objects.Add(obj);
        obj.Parent = this;
        Scene.Add(obj);
        sorted = false;
    }

    public void RemoveObject(SokobanObj obj)
    {
        objects.Remove(obj);
        obj.RemoveSelf();
        sorted = false;
    }

    /// <summary>
    /// The prompt overlay is a separate HUD-tagged entity, so it draws in screen space.
    /// </summary>
    public override void Added(Scene scene)
    {
        base.Added(scene);
        scene.Add(new BiuGUI(this));
    }

    /// <summary>
    /// Loads in Awake, once the scene and session are available.
    /// </summary>
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        LoadMap(scene);
    }

    /// <summary>
    /// Wins only when each Slot overlaps at least one Movable other than You and no Tile is still
    /// visible. Levels with neither Slots nor Tiles never win, because hasWinCondition is then
    /// false.
    /// </summary>
    public bool CheckWinCondition()
    {
        if (!hasWinCondition)
        {
            return false;
        }
        foreach (var item in objects.Where(o => o is Slot))
        {
            if (!((Slot)item).CollideAll<Movable>().Any(m => m is not You))
            {
                return false;
            }
        }

        if (objects.Any(o => o is Tile && o.Visible))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sets the entity's flag and adds one confetti burst at each Slot and one at You; the bursts
    /// are drawn into the buffer through Confetti.
    /// </summary>
    public void Win()
    {
        YouHasWon = true;
        Audio.Play("event:/game/07_summit/checkpoint_confetti");
        Audio.Play("event:/modded/jalvabex/biu/win");
        SceneAs<Level>().Session.SetFlag(Flag);
        foreach (var slot in objects.Where(o => o is Slot))
        {
            var conf = new ConfettiRenderer(((Slot)slot).Center);
            Scene.Add(conf);
            Confetti.Add(conf);
        }
        var conf2 = new ConfettiRenderer(you.Center);
        Scene.Add(conf2);
        Confetti.Add(conf2);
    }

    /// <summary>
    /// Also serves as the reset: the running Sequence is removed, undo history is dropped and all
    /// objects are rebuilt from the room data. If the room is missing, the method returns after
    /// clearing and no Sequence is running.
    /// </summary>
    public void LoadMap(Scene scene)
    {
        if (routine != null)
        {
            Remove(routine);
        }
        ToRun = new List<IRunnableWrapper>();
        History = new Stack<List<IRunnableWrapper>>();
        for (int i = 0; i < objects.Count; i++)
        {
            // Removes index i, then steps i back so the next pass reads the same index, which now
            // holds the following object; the loop ends when the list is empty.
            RemoveObject(objects[i--]);
        }
        Level level = scene as Level;
        LevelData levelData = level.Session.MapData.Get(room);
        if (levelData == null)
        {
            Logger.Log(LogLevel.Error, "SantasGifts25Module", $"BiuManager: Room \"{room}\" not found!");
            return;
        }
        int tileBoundsWidth = levelData.TileBounds.Width;
        int tileBoundsHeight = levelData.TileBounds.Height;
        // The position comes from the node, while the width and height are the room's size in
        // tiles.
        levelBounds = new Microsoft.Xna.Framework.Rectangle((int)NodeOffset.X, (int)NodeOffset.Y, tileBoundsWidth, tileBoundsHeight);
        string solids = levelData.Solids;
        int col = 0, row = 0;
        // Each character is one 8-pixel cell and '\n' starts a new row. For example "gm\nn" puts a
        // Wall at node+(0,0), You at node+(8,0) and a Rock at node+(0,8).
        for (int i2 = 0; i2 < solids.Length; i2++)
        {
            SokobanObj obj = null;
            if (solids[i2] == '\n')
            {
                row++;
                col = 0;
                continue;
            }
            Vector2 position = new Vector2(col * 8, row * 8) + new Vector2(levelBounds.X, levelBounds.Y);
            switch (solids[i2])
            {
                case 'g':
                    obj = new Wall(position, "objects/SSC2025/calsanor/sokoban/wall");
                    break;
                case 'h':
                    obj = new WallSuper(position);
                    break;
                case 'm':
                    obj = new You(position);
                    break;
                case 'n':
                    obj = new Rock(position);
                    break;
                case 'd':
                    obj = new Slot(position);
                    break;
                case 'b':
                    obj = new Gem(position);
                    break;
                case 'e':
                    obj = new Swap(position);
                    break;
                case '9':
                    obj = new Bomb(position,level.Session.GetFlag("biu_golden_bomb_upgrade"));
                    break;
                case 'l':
                    obj = new Tile(position);
                    break;
                // These characters, like any unlisted one, create nothing but still advance the
                // column.
                case 'c':
                    break;
                case 'f':
                    break;
                case 'i':
                    break;
                case 'j':
                    break;
                case 'k':
                    break;
            }
            if (obj != null)
            {
                AddObject(obj);
                scene.SetActualDepth(obj);
                // If several 'm' cells exist, the last one read becomes you.
                if (obj is You) you = obj as You;
            }
            col++;
        }
        // With no Slot or Tile, CheckWinCondition always returns false.
        hasWinCondition = objects.Any(s => s is Slot or Tile);
        Add(routine = new Coroutine(Sequence()));
    }



    
    public override void Update()
    {
        base.Update();
        ParticlesBG.Update();
        ParticlesFG.Update();

        // Each Movable's PlayerMover, when it has one, collides only while the console is exactly
        // fully open.
        foreach (var item in objects.Where(o => o is Movable))
        {
            if (((Movable)item).PlayerMover is { } playerMover)
            {
                playerMover.Collidable = OpenPercent == 1f;
            }
        }

        // The reset flash decays at 2 per second, so it fades from 1 to 0 in half a second.
        ResetPercent = Calc.Approach(ResetPercent, 0f, Engine.DeltaTime * 2f);
        if (Input.Dash.Pressed && Open && !YouHasWon)
        {
            // Consumes the buffered press so it is not read again on the following frames.
            Input.Dash.ConsumeBuffer();
            LoadMap(Scene);
            sorted = false;
            ResetPercent = 1f;
            Audio.Play("event:/modded/jalvabex/biu/reset").setVolume(0.6f);
        }

        if (Scene.Tracker.GetEntity<Player>() is { } player)
        {
            // If the player falls below the level while the console is open, the open state is
            // cleared and the player is put back in state 0 with auto-animation off.
            if (player.Top > SceneAs<Level>().Bounds.Bottom)
            {
                OpenPercent = 0f;
                TurnOffPercent = 0f;
                player.StateMachine.State = 0;
                player.DummyAutoAnimate = false;
            }
        }
    }

    public void OnTalk(Player player)
    {
        Add(new Coroutine(InteractSequence(player)));
    }

    /// <summary>
    /// Crystal spinner colliders are stashed and nulled while the console is open. OpenPercent
    /// rises at 1.5 per second, about 0.67 s to full. The sequence then waits for the journal
    /// button or CloseSignal (set after a win). It restores the colliders, waits 0.34 s and fades
    /// out at 8 per second (about 0.125 s) before returning the player to normal.
    /// </summary>
    public IEnumerator InteractSequence(Player player)
    {
        CloseSignal = false;
        player.StateMachine.State = Player.StDummy;
        player.DummyAutoAnimate = true;
        TurnOffPercent = 1f;
        float p = 0f;
        Sound.Play("event:/modded/jalvabex/biu/game_on");
        foreach (Entity entity in (Scene as Level).Tracker.GetEntities<CustomSpinner>())
        {
            var spinner = (CustomSpinner)entity;
            // The stashed collider lets the restore loop give each spinner back exactly the
            // collider it had.
            spinner.Add(new HeyRememberThatColliderYouHad(spinner.Collider));
            spinner.Collider = null;
        }
        while (p <= 1f)
        {
            OpenPercent = p;
            yield return null;
            p += Engine.DeltaTime * 1.5f;
        }

        OpenPercent = 1f;

        while (!Input.MenuJournal.Pressed && !CloseSignal)
        {
            yield return null;
        }
        foreach (Entity entity in (Scene as Level).Tracker.GetEntities<CustomSpinner>())
        {
            var spinner = (CustomSpinner)entity;
            var h = spinner.Get<HeyRememberThatColliderYouHad>();
            // Spinners that were added while the console was open have no stashed collider and are
            // left as they are.
            if (h != null)
            {
                spinner.Collider = h.collider;
                spinner.Remove(h);
            }
        }
        Sound.Play("event:/modded/jalvabex/biu/game_off");
        yield return 0.34f;
        p = 1f;
        while (p >= 0f)
        {
            TurnOffPercent = p;
            OpenPercent = p;
            yield return null;
            p -= Engine.DeltaTime * 8f;
        }
        OpenPercent = 0f;
        TurnOffPercent = 0f;
        player.StateMachine.State = Player.StNormal;
        player.DummyAutoAnimate = false;
    }

    /// <summary>
    /// Runs one frame per pass while idle. A move that succeeds tweens its queued steps. If a new
    /// direction is held during a tween, the current steps are finished at once and the next move
    /// starts, which chains moves without waiting. Grab pops one History entry and tweens it
    /// backwards.
    /// </summary>
    public IEnumerator Sequence()
    {
        while (true)
        {
            bool moved = false;
            if (you != null && Open && !YouHasWon)
            {
                Vector2 dir = you.QueryInput();

                if (dir != Vector2.Zero && you.TryMove(dir))
                {
                    moved = true;
                }
            }

            if (moved)
            {
                bool chained = true;
                while (chained)
                {
                    chained = false;
                    var list = ToRun;
                    // This list is the same object as ToRun, so ToRun itself is reversed before it
                    // is stored in History. Within this tween it keeps being run in that order
                    // until ToRun is replaced.
                    list.Reverse();
                    History.Push(list);

                    float j = 0f;
                    while (j <= 1f)
                    {
                        yield return null;
                        if (you is not null)
                        {
                            // Input during a tween snaps the current steps to their end, checks
                            // for a win and then tries the new direction. If that move succeeds,
                            // the outer loop pushes its steps as a new History entry.
                            if (you.QueryInput() != Vector2.Zero)
                            {
                                foreach (var item in ToRun)
                                {
                                    item.Run(1f,false);
                                }
                                ToRun = new List<IRunnableWrapper>();
                                if (CheckWinCondition())
                                {
                                    Win();
                                    // Waits one second so the confetti shows, then signals
                                    // InteractSequence to close and ends this coroutine.
                                    yield return 1f;
                                    CloseSignal = true;
                                    yield break;
                                }

                                if (you.TryMove(you.QueryInput()))
                                {
                                    chained = true;
                                    break;
                                }
                                foreach (var item in ToRun)
                                {
                                    item.Run(Ease.CubeOut(j),false);
                                }
                            }

                        }
                        foreach (var item in ToRun)
                        {
                            item.Run(Ease.CubeOut(j),false);
                        }
                        // Calc.Approach clamps j at 1, so the steps run once at exactly 1 and the
                        // loop stops. At 60 fps j grows by 10/60 per frame, so a tween takes 6
                        // frames.
                        if (j == 1f)
                        {
                            break;
                        }
                        j = Calc.Approach(j, 1f, 10f * Engine.DeltaTime);
                    }
                }
                ToRun = new List<IRunnableWrapper>();
                if (CheckWinCondition())
                {
                    Win();
                    yield return 1f;
                    CloseSignal = true;
                    yield break;
                }
                continue;
            }

            if (Input.Grab.Pressed && History.Count > 0 && Open && !YouHasWon)
            {
                Audio.Play("event:/modded/jalvabex/biu/revert");
                List<IRunnableWrapper> undo = History.Pop();

                float j = 0f;
                while (j <= 1f)
                {
                    yield return null;
                    // A second Grab press during the undo tween snaps the steps straight to their
                    // start instead of waiting for the tween.
                    if (Input.Grab.Pressed)
                    {
                        foreach (var item in undo)
                        {
                            item.Run(0f,true);
                        }
                        break;
                    }
                    foreach (var item in undo)
                    {
                        // The progress runs from 1 down to 0, the reverse of the forward tween;
                        // true marks these as undo runs.
                        item.Run(1f-Ease.CubeOut(j),true);
                    }
                    if (j == 1f)
                    {
                        break;
                    }
                    j = Calc.Approach(j, 1f, 10f * Engine.DeltaTime);
                }
                continue;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Draws into the buffer using the camera matrix, so world-positioned puzzle objects land where
    /// they appear on screen. The clear color is black at half alpha scaled by OpenPercent, which
    /// dims the scene behind the puzzle as it opens. Layers are drawn back to front: Bg tiles,
    /// background particles, visible objects by depth, foreground particles, then confetti.
    /// </summary>
    private void BeforeRender()
    {
        if (buffer == null)
        {
            buffer = VirtualContent.CreateRenderTarget("SSC2025_calsanor_BiuBuffer", 320, 180);
        }
        Engine.Graphics.GraphicsDevice.SetRenderTarget(buffer);
        Engine.Graphics.GraphicsDevice.Clear(Color.Black*0.5f*OpenPercent);
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, SceneAs<Level>().Camera.Matrix);
        if (!sorted)
        {
            sorted = true;
            objects.Sort(EntityList.CompareDepth);
        }
        LevelData levelData = (Scene as Level).Session.MapData.Get(room);
        if (levelData == null)
        {
            Logger.Log(LogLevel.Error, "SantasGifts25Module", $"BiuManager: Room \"{room}\" not found!");
            Draw.SpriteBatch.End();
            Engine.Graphics.GraphicsDevice.SetRenderTarget(null);
            return;
        }
        string bg = levelData.Bg;
        int num = 0;
        int num2 = 0;
        for (int i = 0; i < bg.Length; i++)
        {
            if (bg[i] == '\n')
            {
                num2++;
                num = 0;
                continue;
            }

            Vector2 vector = new Vector2(num * 8, num2 * 8) + new Vector2(levelBounds.X, levelBounds.Y);
            // Cells are laid out the same way as in LoadMap, so the background tiles line up with
            // the objects.
            if (bg[i] != '0') BGTiles[bg[i]].Draw(vector);
            num++;
        }
        
        ParticlesBG.Render();

        foreach (SokobanObj obj in objects)
        {
            if (obj.Visible)
            {
                obj.Draw();
            }
        }

        ParticlesFG.Render();

        foreach (var conf in Confetti)
        {
            conf.Draw();
        }
        Draw.SpriteBatch.End();
        Engine.Graphics.GraphicsDevice.SetRenderTarget(null);
    }

    /// <summary>
    /// The 320x180 buffer is drawn at the camera position with a matrix that includes a 6x scale,
    /// which fills 1920x1080 at full size. Parameters accessed with ?. are set only if the effect
    /// declares them; Percent eases the fade-in, ResetPercent sends at most 0.2 of the reset flash,
    /// and Flash eases TurnOffPercent.
    /// </summary>
    public void DrawBuffer()
    {
        
        Viewport viewport = Engine.Graphics.GraphicsDevice.Viewport;
        Matrix transformGame = Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f);
        Matrix matrix = SceneAs<Level>().Camera.Matrix * Engine.ScreenMatrix * Matrix.CreateScale(6f);
        Vector2 camPos = SceneAs<Level>().Camera.Position;

        var fx = SantasGifts25GFX.FxBiuScreen;
        fx.Parameters["Time"].SetValue(Scene.TimeActive);
        fx.Parameters["CamPos"].SetValue(camPos);
        fx.Parameters["Dimensions"].SetValue(new Vector2(320, 180));
        fx.Parameters["TransformMatrix"]?.SetValue(transformGame);
        fx.Parameters["ViewMatrix"]?.SetValue(matrix);
        fx.Parameters["Percent"]?.SetValue(Ease.CubeOut(OpenPercent));
        fx.Parameters["ResetPercent"]?.SetValue(Ease.ExpoIn(ResetPercent) * 0.2f);
        fx.Parameters["Flash"]?.SetValue(Ease.CubeOut(TurnOffPercent));
        
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, fx, matrix);
        Draw.SpriteBatch.Draw(buffer, camPos, Color.White);
        
        Draw.SpriteBatch.End();
    }
    
    #region Hooking
    /// <summary>
    /// A component that is neither active nor visible and only carries a spinner's collider while
    /// the console is open.
    /// </summary>
    private class HeyRememberThatColliderYouHad(Collider collider) : Component(false, false)
    {
        public Collider collider = collider;
    }
    /// <summary>
    /// Installs the render hook and the two collision hooks; Unload removes the same three.
    /// </summary>
    public static void Load()
    {
        IL.Celeste.Level.Render += Level_Render;
        On.Celeste.CrystalStaticSpinner.OnPlayer += CrystalStaticSpinner_OnPlayer;
        On.Celeste.Spikes.OnCollide += Spikes_OnCollide;
    }

    /// <summary>
    /// The original collision runs only when the spike is outside a Level or no console is open, so
    /// spikes cannot hurt the player during the puzzle.
    /// </summary>
    private static void Spikes_OnCollide(On.Celeste.Spikes.orig_OnCollide orig, Spikes self, Player player)
    {
        if (self.Scene is not Level level || !level.Session.GetFlag("biu_manager_open"))
        {
            orig(self, player);
        }
    }

    

    private static void CrystalStaticSpinner_OnPlayer(On.Celeste.CrystalStaticSpinner.orig_OnPlayer orig, CrystalStaticSpinner self, Player player)
    {
        if (self.Scene is not Level level || !level.Session.GetFlag("biu_manager_open"))
        {
            orig(self, player);
        }
    }

    /// <summary>
    /// Inserts a RenderBiu(this) call just before the level renders its SubHudRenderer. If that
    /// instruction sequence is not found, nothing is emitted and the puzzle is never drawn to the
    /// screen.
    /// </summary>
    private static void Level_Render(ILContext il)
    {
        ILCursor cursor = new ILCursor(il);
        if (cursor.TryGotoNextBestFit(MoveType.Before,
            instr => instr.MatchLdarg0(),
            instr => instr.MatchLdfld<Level>("SubHudRenderer"),
            instr => instr.MatchLdarg0(),
            instr => instr.MatchCallOrCallvirt<Renderer>("Render")
        ))
        {
            cursor.EmitLdarg0();
            cursor.EmitDelegate(RenderBiu);
        }
    }

    /// <summary>
    /// Every tracked manager that is at least partly open draws its buffer.
    /// </summary>
    public static void RenderBiu(Level level)
    {
        foreach (BiuManager manager in level.Tracker.GetEntities<BiuManager>())
        {
            if (manager.OpenPercent > 0f)
            {
                manager.DrawBuffer();
            }
        }
    }

    public static void Unload()
    {
        IL.Celeste.Level.Render -= Level_Render;
        On.Celeste.CrystalStaticSpinner.OnPlayer -= CrystalStaticSpinner_OnPlayer;
        On.Celeste.Spikes.OnCollide -= Spikes_OnCollide;
    }
    #endregion
    
    #region BiuGUI
    public class BiuGUI : Entity
    {
        private readonly BiuManager parent;

        /// <summary>
        /// Keeps a reference to its manager to read OpenPercent and Extra every frame.
        /// </summary>
        public BiuGUI(BiuManager parent)
        {
            AddTag(Tags.HUD);
            this.parent = parent;
        }

        /// <summary>
        /// Prompts are right-aligned against x = 1920, 40 pixels apart, with the hint text above
        /// them when present. sp is 1 when closed, which pushes each item off screen by its own
        /// width, and 0 when fully open, which leaves it 24 pixels from the right edge. Nothing is
        /// drawn while the scene is paused.
        /// </summary>
        public override void Render()
        {
            base.Render();
            if (Scene.Paused) return;
            string undoText = Dialog.Clean("SSC2025_1_Easy_calsanor_ui_undo");
            string resetText = Dialog.Clean("SSC2025_1_Easy_calsanor_ui_reset");
            string exitText = Dialog.Clean("SSC2025_1_Easy_calsanor_ui_exit");
            float sp = 1 - Ease.CubeOut(parent.OpenPercent);
            
            Vector2 pos = new Vector2(1920f, 40f);
            if (!string.IsNullOrWhiteSpace(parent.Extra))
            {
                ActiveFont.DrawOutline(parent.Extra, pos+new Vector2(
                    ActiveFont.WidthToNextLine(parent.Extra, 0) * sp - 24, 0f
                    ), new Vector2(1f, 0.5f), Vector2.One*0.5f, Color.White, 2f, Color.Black);
                pos.Y += 40f;
            }
            ButtonUI.Render(pos+new Vector2(
                ButtonUI.Width(undoText, Input.Grab) * sp - 24,0f
                ), undoText, Input.Grab);
            ButtonUI.Render(pos+new Vector2(
                ButtonUI.Width(resetText, Input.Dash) * sp - 24,40f
                ), resetText, Input.Dash);
            ButtonUI.Render(pos+new Vector2(
                ButtonUI.Width(exitText, Input.MenuJournal) * sp - 24,80f
                ), exitText, Input.MenuJournal);
        }
    }
    #endregion
}
