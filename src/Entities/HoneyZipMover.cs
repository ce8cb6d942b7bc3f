/*
 * A solid block that a dash sets moving from its placed position to its first node, carrying the
 * player. It returns to the start once the player jumps off or lets go. The Sequence coroutine
 * drives the movement and writes percent, the fraction of the path covered. Render reads percent
 * to spin the inner cogs, and the nested path renderer reads it to spin the end cogs and scroll
 * the rope ticks. OnDashed only records the dash direction in signal, and the coroutine reads and
 * clears it. BeforeRender draws the wobbling gold outline into honeyLayer before each frame, and
 * Render draws that layer over the block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/HoneyZipMover")]
public class HoneyZipMover : Solid {
    /// <summary>
    /// A separate entity added to the scene next to the block, with Depth 5000 so it draws far
    /// behind it. It draws the rope and cogs between the block's two resting centres.
    /// </summary>
    private class HoneyZipMoverPathRenderer : Entity {
        public HoneyZipMover Parent;

        private MTexture cog;

        private Vector2 from;

        private Vector2 to;

        private Vector2 sparkAdd;

        private float sparkDirFromA;

        private float sparkDirFromB;

        private float sparkDirToA;

        private float sparkDirToB;

        public HoneyZipMoverPathRenderer(HoneyZipMover zipMover) {
            Depth = 5000;
            Parent = zipMover;
            // from and to are the block's centre at its start and at its node. They are computed
            // once, so they assume the block's size and endpoints never change after it is added.
            from = Parent.start + new Vector2(Parent.Width / 2f, Parent.Height / 2f);
            to = Parent.target + new Vector2(Parent.Width / 2f, Parent.Height / 2f);
            // A 5 px vector at right angles to the path, so sparks appear on both sides of each
            // end of the rope.
            sparkAdd = Calc.Perpendicular(Calc.SafeNormalize(from - to, 5f));
            // num points from the target end toward the start end. Sparks at the start end go out
            // within ±π/8 of it, away from the rope, and sparks at the target end go the opposite
            // way, num + π ± π/8.
            float num = Calc.Angle(from - to);
            sparkDirFromA = num + (float)Math.PI / 8f;
            sparkDirFromB = num - (float)Math.PI / 8f;
            sparkDirToA = num + (float)Math.PI - (float)Math.PI / 8f;
            sparkDirToB = num + (float)Math.PI + (float)Math.PI / 8f;
            cog = GFX.Game["objects/SSC2025/calsanor/HoneyZipMover/cog"];
        }

        /// <summary>
        /// Emits four background sparks, one on each side of each end, each jittered by up to 1 px
        /// on both axes.
        /// </summary>
        public void CreateSparks() {
            (Scene as Level).ParticlesBG.Emit(ZipMover.P_Sparks, from + sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirFromA);
            (Scene as Level).ParticlesBG.Emit(ZipMover.P_Sparks, from - sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirFromB);
            (Scene as Level).ParticlesBG.Emit(ZipMover.P_Sparks, to + sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirToA);
            (Scene as Level).ParticlesBG.Emit(ZipMover.P_Sparks, to - sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirToB);
        }

        /// <summary>
        /// The black pass, one pixel lower, is a drop shadow under the coloured pass.
        /// </summary>
        public override void Render() {
            DrawCogs(Vector2.UnitY, Color.Black);
            DrawCogs(Vector2.Zero);
        }

        private void DrawCogs(Vector2 offset, Color? colorOverride = null) {
            Vector2 vector = Calc.SafeNormalize(to - from);
            Vector2 vector2 = Calc.Perpendicular(vector) * 3f;
            Vector2 vector3 = -Calc.Perpendicular(vector) * 4f;
            float rotation = Parent.percent * ((float)Math.PI * 2f);
            Draw.Line(from + vector2 + offset, to + vector2 + offset, colorOverride ?? ropeColor);
            Draw.Line(from + vector3 + offset, to + vector3 + offset, colorOverride ?? ropeColor);
            // Offset of the first tick, which scrolls as percent changes. At percent 0 it is 4. At
            // percent 0.1 it is 4 − (0.8π mod 4) ≈ 1.49. The ticks on one side are measured from
            // the start end and those on the other side from the target end, so the two sides
            // appear to run in opposite directions.
            float num = 4f - Parent.percent * ((float)Math.PI * 8f) % 4f;
            while (num < (to - from).Length()) {
                Vector2 vector4 = from + vector2 + Calc.Perpendicular(vector) + vector * num;
                Vector2 vector5 = to + vector3 - vector * num;
                Draw.Line(vector4 + offset, vector4 + vector * 2f + offset, colorOverride ?? ropeLightColor);
                Draw.Line(vector5 + offset, vector5 - vector * 2f + offset, colorOverride ?? ropeLightColor);
                num += 4f;
            }
            cog.DrawCentered(from + offset, colorOverride ?? Color.White, 1f, rotation);
            cog.DrawCentered(to + offset, colorOverride ?? Color.White, 1f, rotation);
        }
    }

    private static Color ropeColor = Calc.HexToColor("663931");

    private static Color ropeLightColor = Calc.HexToColor("9b6157");

    private Sprite streetlight;

    private BloomPoint bloom;

    private HoneyZipMoverPathRenderer pathRenderer;

    private List<MTexture> innerCogs;

    private bool drawBlackBorder;

    private Vector2 start;

    private Vector2 target;

    private float percent;

    /// <summary>
    /// 3×3 grid of 8 px tiles cut from the block texture: corners, edges and a centre that Render
    /// skips.
    /// </summary>
    private MTexture[,] edges = new MTexture[3, 3];

    /// <summary>
    /// Passed to GetSubtexture for every cog drawn, so each crop reuses this one object.
    /// </summary>
    private MTexture temp = new MTexture();

    private SoundSource sfx = new SoundSource();

    /// <summary>
    /// Dash direction recorded by OnDashed. Vector2.Zero means no dash is waiting to be handled.
    /// </summary>
    private Vector2 signal;

    private bool oopsCanYouDoADifferentGoToEnd;

    /// <summary>
    /// From entity data, default 1. The outward trip advances at 2 × speed per second and the
    /// return at 0.5 × speed, so with speed 1 they take 0.5 s and 2 s.
    /// </summary>
    private readonly float speed;

    /// <summary>
    /// The outline's wobble blends from the wobbleFrom phase to the wobbleTo phase as wobbleEase
    /// goes from 0 to 1.
    /// </summary>
    private float wobbleFrom = Calc.NextFloat(Calc.Random, (float)Math.PI * 2f);

    private float wobbleTo = Calc.NextFloat(Calc.Random, (float)Math.PI * 2f);

    private float wobbleEase;

    /// <summary>
    /// Off-screen target that holds the gold outline. Its 4 px margin on each side lets the outline
    /// stick out past the block.
    /// </summary>
    private VirtualRenderTarget honeyLayer;

    public HoneyZipMover(EntityData data, Vector2 offset)
        : base(data.Position + offset, data.Width, data.Height, safe: false) {
        Depth = -9999;
        start = Position;
        // Only the first node is used, and at least one node must exist.
        target = data.Nodes[0] + offset;
        speed = data.Float("speed", 1f);
        // This coroutine handles every movement the block makes.
        Add(new Coroutine(Sequence()));
        Add(new LightOcclude());
        string path = "objects/SSC2025/calsanor/HoneyZipMover/light";
        string text = "objects/SSC2025/calsanor/HoneyZipMover/block";
        string impostorID = "objects/SSC2025/calsanor/HoneyZipMover/innercog";
        drawBlackBorder = true;
        // The animation frames of one inner cog. Render picks a frame for each cog from its
        // rotation, not by playing an animation.
        innerCogs = GFX.Game.GetAtlasSubtextures(impostorID);
        Add(streetlight = new Sprite(GFX.Game, path));
        streetlight.Add("frames", "", 1f);
        streetlight.Play("frames");
        // The light is not animated. The coroutine sets its frame by hand: 1 at rest, 3 on the way
        // out, 2 on the way back.
        streetlight.Active = false;
        streetlight.SetAnimationFrame(1);
        streetlight.Position = new Vector2(base.Width / 2f - (float)(streetlight.Width / 2), 0f);
        // Update moves the bloom down by 3 px per light frame.
        Add(bloom = new BloomPoint(1f, 6f));
        bloom.Position = new Vector2(Width / 2f, 4f);
        for (int i = 0; i < 3; i++) {
            for (int j = 0; j < 3; j++) {
                // Cuts a 24×24 region of the block texture into the nine 8 px edge tiles.
                edges[i, j] = GFX.Game[text].GetSubtexture(i * 8, j * 8, 8, 8);
            }
        }
        SurfaceSoundIndex = 36;
        sfx.Position = new Vector2(base.Width, base.Height) / 2f;
        Add(sfx);
        OnDashCollide = OnDashed;
        // Runs BeforeRender before the level's main draw, so switching render targets does not
        // happen in the middle of its sprite batch.
        Add(new BeforeRenderHook(BeforeRender));
        honeyLayer = VirtualContent.CreateRenderTarget("SSC2025_calsanor_honeyLayer", (int)base.Width + 8, (int)base.Height + 8);
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        // The path renderer lives as its own scene entity, so Removed must also take it out.
        scene.Add(pathRenderer = new HoneyZipMoverPathRenderer(this));
    }

    public override void Removed(Scene scene) {
        scene.Remove(pathRenderer);
        pathRenderer = null;
        // The render target is released both here and in SceneEnd. BeforeRender creates it again
        // if it is used while null.
        honeyLayer?.Dispose();
        honeyLayer = null;
        base.Removed(scene);
    }

    public override void SceneEnd(Scene scene) {
        base.SceneEnd(scene);
        honeyLayer?.Dispose();
        honeyLayer = null;
    }

    public override void Update() {
        base.Update();
        bloom.Y = streetlight.CurrentAnimationFrame * 3;
        // Each wobble blend lasts 0.5 s. When it ends, the old target phase becomes the start and
        // a new random target is chosen, so the outline never stops moving.
        wobbleEase += Engine.DeltaTime * 2f;
        if (wobbleEase > 1f) {
            wobbleEase = 0f;
            wobbleFrom = wobbleTo;
            wobbleTo = Calc.NextFloat(Calc.Random, (float)Math.PI * 2f);
        }
    }

    /// <summary>
    /// Draws into honeyLayer with its origin at (4,4): a gold rectangle 2 px larger than the block
    /// on every side, then one wobbling line per side. The sides go clockwise from the top, and
    /// each has its own phase offset so they don't move together.
    /// </summary>
    public void BeforeRender() {
        if (honeyLayer == null) {
            honeyLayer = VirtualContent.CreateRenderTarget("SSC2025_calsanor_honeyLayer", (int)base.Width + 4, (int)base.Height + 4);
        }
        Engine.Graphics.GraphicsDevice.SetRenderTarget(honeyLayer);
        Engine.Graphics.GraphicsDevice.Clear(Color.Transparent);
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
        float num = 4f, num2 = 4f;
        Draw.Rect(new Rectangle((int)(num - 2f), (int)(num2 - 2f), (int)base.Width + 4, (int)base.Height + 4), Color.Gold);
        WobbleLine(new Vector2(num, num2 - 2f), new Vector2(num + base.Width, num2 - 2f), 0f);
        WobbleLine(new Vector2(num + base.Width + 2f, num2), new Vector2(num + base.Width + 2f, num2 + base.Height), 0.7f);
        WobbleLine(new Vector2(num + base.Width, num2 + base.Height + 2f), new Vector2(num, num2 + base.Height + 2f), 1.5f);
        WobbleLine(new Vector2(num - 2f, num2 + base.Height), new Vector2(num - 2f, num2), 2.5f);
        Draw.SpriteBatch.End();
        Engine.Graphics.GraphicsDevice.SetRenderTarget(null);
    }

    /// <summary>
    /// Shifts the block by its shake offset for this frame only. It draws a black inner fill, a
    /// grid of cogs 8 px apart, the border tiles, its components, and the honey layer at 20%
    /// opacity. Then it puts the position back.
    /// </summary>
    public override void Render() {
        Vector2 position = Position;
        Position += base.Shake;
        Draw.Rect(base.X + 1f, base.Y + 1f, base.Width - 2f, base.Height - 2f, Color.Black);
        // num is the spin direction of the current cog, ±1, and it flips after every cog. num2
        // adds π/3 of phase per cog so neighbours show different frames.
        int num = 1;
        float num2 = 0f;
        int count = innerCogs.Count;
        for (float num3 = 4f; num3 <= base.Height - 4f; num3 += 8f) {
            int num4 = num;
            for (float num5 = 4f; num5 <= base.Width - 4f; num5 += 8f) {
                // Frame = fraction of a quarter turn × frame count. With 8 frames, num2 = 0, num =
                // 1 and percent = 0.1: 0.4π / (π/2) = 0.8, so the index is 6. Cogs with negative
                // num turn the other way, and mod keeps that value non-negative.
                int index = (int)(mod((num2 + (float)(num * percent) * (float)Math.PI * 4f) / ((float)Math.PI / 2f), 1f) * (float)count);
                MTexture mTexture = innerCogs[index];
                Rectangle value = new Rectangle(0, 0, mTexture.Width, mTexture.Height);
                Vector2 zero = Vector2.Zero;
                // Cogs in the outer row or column lose 2 px on their outward side and are nudged
                // inward, so they stay inside the border tiles.
                if (num5 <= 4f) {
                    zero.X = 2f;
                    value.X = 2;
                    value.Width -= 2;
                }
                else if (num5 >= base.Width - 4f) {
                    zero.X = -2f;
                    value.Width -= 2;
                }
                if (num3 <= 4f) {
                    zero.Y = 2f;
                    value.Y = 2;
                    value.Height -= 2;
                }
                else if (num3 >= base.Height - 4f) {
                    zero.Y = -2f;
                    value.Height -= 2;
                }
                mTexture = mTexture.GetSubtexture(value.X, value.Y, value.Width, value.Height, temp);
                // Cogs that turn backwards are drawn at half opacity.
                mTexture.DrawCentered(Position + new Vector2(num5, num3) + zero, Color.White * ((num < 0) ? 0.5f : 1f));
                num = -num;
                num2 += (float)Math.PI / 3f;
            }
            // If the row held an even number of cogs, num is back where it began, so it is flipped
            // to keep a checkerboard from row to row.
            if (num4 == num) {
                num = -num;
            }
        }
        for (int i = 0; i < base.Width / 8f; i++) {
            for (int j = 0; j < base.Height / 8f; j++) {
                // Column 0 uses tile column 0, the last column uses 2 and any other uses 1. Rows
                // follow the same rule. The centre tile (1,1) is never drawn, so the black fill
                // and cogs show through.
                int num6 = ((i == 0) ? 0 : (((float)i != base.Width / 8f - 1f) ? 1 : 2));
                int num7 = ((j == 0) ? 0 : (((float)j != base.Height / 8f - 1f) ? 1 : 2));
                if (num6 != 1 || num7 != 1) {
                    edges[num6, num7].Draw(new Vector2(base.X + (float)(i * 8), base.Y + (float)(j * 8)));
                }
            }
        }
        base.Render();
        // The −4 offset lines up the layer's (4,4) origin with the block's top-left corner.
        Draw.SpriteBatch.Draw(honeyLayer, Position - Vector2.One * 4f, Color.White * 0.2f);
        Position = position;
    }

    /// <summary>
    /// Every 0.03 s, when the block is moving straight along one axis, it emits scrape particles
    /// along any side that runs against another solid. Diagonal movement emits none.
    /// </summary>
    private void ScrapeParticlesCheck(Vector2 to) {
        if (!base.Scene.OnInterval(0.03f))
            return;
        bool flag = to.Y != ExactPosition.Y;
        bool flag2 = to.X != ExactPosition.X;
        if (flag && !flag2) {
            int num = Math.Sign(to.Y - ExactPosition.Y);
            // For vertical movement it checks 2 px beyond the left and right sides at the leading
            // corner. Particles fall in 8 px steps near the leading end. For a 32 px tall block
            // moving down they are at rows 20 and 28, and moving up at rows 4 and 12.
            Vector2 position = ((num != 1) ? TopLeft : BottomLeft);
            int num2 = 4;
            if (num == 1)
                num2 = Math.Min((int)base.Height - 12, 20);
            int num3 = (int)base.Height;
            if (num == -1)
                num3 = Math.Max(16, (int)base.Height - 16);
            if (base.Scene.CollideCheck<Solid>(position + new Vector2(-2f, num * -2))) {
                for (int i = num2; i < num3; i += 8) {
                    SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, TopLeft + new Vector2(0f, i + (float)(num * 2)), (num == 1) ? ((float)Math.PI / -4f) : ((float)Math.PI / 4f));
                }
            }
            if (base.Scene.CollideCheck<Solid>(position + new Vector2(base.Width + 2f, num * -2))) {
                for (int j = num2; j < num3; j += 8) {
                    SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, TopRight + new Vector2(-1f, j + (float)(num * 2)), (num == 1) ? ((float)Math.PI * -3f / 4f) : ((float)Math.PI * 3f / 4f));
                }
            }
        }
        else {
            if (!flag2 || flag)
                return;
            int num4 = Math.Sign(to.X - ExactPosition.X);
            // Horizontal movement follows the same pattern with the axes swapped, checking above
            // and below the leading corner.
            Vector2 position2 = ((num4 != 1) ? TopLeft : TopRight);
            int num5 = 4;
            if (num4 == 1)
                num5 = Math.Min((int)base.Width - 12, 20);
            int num6 = (int)base.Width;
            if (num4 == -1)
                num6 = Math.Max(16, (int)base.Width - 16);
            if (base.Scene.CollideCheck<Solid>(position2 + new Vector2(num4 * -2, -2f))) {
                for (int k = num5; k < num6; k += 8) {
                    SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, TopLeft + new Vector2(k + (float)(num4 * 2), -1f), (num4 == 1) ? ((float)Math.PI * 3f / 4f) : ((float)Math.PI / 4f));
                }
            }
            if (base.Scene.CollideCheck<Solid>(position2 + new Vector2(num4 * -2, base.Height + 2f))) {
                for (int l = num5; l < num6; l += 8) {
                    SceneAs<Level>().ParticlesFG.Emit(ZipMover.P_Scrape, BottomLeft + new Vector2(l + (float)(num4 * 2), 0f), (num4 == 1) ? ((float)Math.PI * -3f / 4f) : ((float)Math.PI * -1f / 4f));
                }
            }
        }
    }

    /// <summary>
    /// Every dash into the block bounces the player. Only the first direction is kept until
    /// Sequence clears signal.
    /// </summary>
    private DashCollisionResults OnDashed(Player player, Vector2 direction) {
        if (signal == Vector2.Zero)
            signal = direction;
        return DashCollisionResults.Bounce;
    }

    private IEnumerator Sequence() {
        // Where the block sits when the coroutine first runs, used as the return point.
        Vector2 start = Position;
        // Fraction of the path already covered when the next outward trip begins. It is 0 from
        // rest and nonzero when a dash interrupts a return.
        float num = 0f;
        while (true) {
            Player entity = base.Scene.Tracker.GetEntity<Player>();
            // With no player present when a cycle begins, the coroutine ends and the block does
            // not move again.
            if (entity == null) {
                yield break;
            }
            while (signal == Vector2.Zero) {
                yield return null;
            }
            while (true) {
                sfx.Play("event:/modded/sunset_sscwhat/touch");
                signal = Vector2.Zero;
                // The player's offset from the block, kept fixed for the whole ride.
                Vector2 relative = entity.Position - Position;
                // Holds the player in state 11 with no gravity or speed until the ride ends.
                entity.StateMachine.State = 11;
                entity.DummyGravity = false;
                entity.ForceCameraUpdate = true;
                entity.Speed = Vector2.Zero;
                entity.dashAttackTimer = 0f;
                entity.wallSpeedRetentionTimer = 0f;
                entity.wallSpeedRetained = 0f;
                streetlight.SetAnimationFrame(3);
                StopPlayerRunIntoAnimation = false;
                Input.Rumble(RumbleStrength.Light, RumbleLength.Short);
                StartShaking(0.1f);
                yield return 0.1f;
                float num2 = 0f;
                bool arrived = true;
                bool jump = true;
                while (num2 < 1f) {
                    yield return null;
                    num2 = Calc.Approach(num2, 1f, 2f * speed * Engine.DeltaTime);
                    // LerpClamp(a, 1, num) = a + (1 − a) × num, which maps eased progress onto the
                    // part of the path still to go. With num = 0.4 and eased 0.5, percent is 0.7.
                    // The position lerps from the point 0.4 along the path toward the target, so
                    // at eased 0.5 it is also 0.7 along the path.
                    percent = Calc.LerpClamp(Ease.SineIn(num2), 1f, num);
                    Vector2 vector = Vector2.Lerp(Vector2.Lerp(start, target, num), target, Ease.SineIn(num2));
                    ScrapeParticlesCheck(vector);
                    if (base.Scene.OnInterval(0.1f)) {
                        pathRenderer.CreateSparks();
                    }
                    MoveTo(vector);
                    if ((entity = base.Scene.Tracker.GetEntity<Player>()) != null) {
                        // Y is moved before X, and facing follows the horizontal input.
                        entity.MoveToY(Position.Y + relative.Y);
                        entity.MoveToX(Position.X + relative.X);
                        if (Input.MoveX > 0) {
                            entity.Facing = Facings.Right;
                        }
                        else if (Input.MoveX < 0) {
                            entity.Facing = Facings.Left;
                        }
                    }
                    // A jump stops the ride early, and the player is launched below.
                    if (Input.Jump.Pressed) {
                        arrived = false;
                        break;
                    }
                    // If the player touches no side of the block within 1 px, it is released
                    // without a jump.
                    if ((entity = base.Scene.Tracker.GetEntity<Player>()) != null && !CollideCheck(entity, Position + Vector2.UnitX) && !CollideCheck(entity, Position - Vector2.UnitX) && !CollideCheck(entity, Position + Vector2.UnitY) && !CollideCheck(entity, Position - Vector2.UnitY)) {
                        arrived = false;
                        jump = false;
                        break;
                    }
                }
                Audio.Play("event:/modded/sunset_sscwhat/impact", Center);
                // At the target the block waits until Jump is pressed or the player is more than 2
                // px from every side.
                if (arrived) {
                    sfx.Stop();
                    StartShaking(0.2f);
                    Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
                    SceneAs<Level>().Shake();
                    while (!Input.Jump.Pressed) {
                        if ((entity = base.Scene.Tracker.GetEntity<Player>()) != null) {
                            if (Input.MoveX > 0) {
                                entity.Facing = Facings.Right;
                            }
                            else if (Input.MoveX < 0) {
                                entity.Facing = Facings.Left;
                            }
                            if (!CollideCheck(entity, Position + Vector2.UnitX * 2f) && !CollideCheck(entity, Position - Vector2.UnitX * 2f) && !CollideCheck(entity, Position + Vector2.UnitY * 2f) && !CollideCheck(entity, Position - Vector2.UnitY * 2f)) {
                                Audio.Play("event:/modded/sunset_sscwhat/impact", Center);
                                jump = false;
                                break;
                            }
                        }
                        // While waiting, LiftSpeed is kept at zero so a jump from rest gets no
                        // lift from the block.
                        LiftSpeed = Vector2.Zero;
                        yield return null;
                    }
                }
                if (jump && (entity = base.Scene.Tracker.GetEntity<Player>()) != null) {
                    // The player inherits the block's lift speed, jumps and gets the dash back.
                    entity.LiftSpeed = LiftSpeed;
                    entity.Jump();
                    entity.RefillDash();
                }
                if ((entity = base.Scene.Tracker.GetEntity<Player>()) != null) {
                    // Puts the player back in state 0 with gravity.
                    entity.StateMachine.State = 0;
                    entity.DummyGravity = true;
                }
                // Starting point of the return. After a full trip percent is 1, so num is 0. After
                // a stop at 0.7, num is 0.3, and the return lerps from the point 0.3 of the way
                // back, which is where the block is.
                num = 1f - percent;
                StartShaking(0.2f);
                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
                SceneAs<Level>().Shake();
                sfx.Play("event:/modded/sunset_sscwhat/return" + (Calc.Random.Next(3) + 1));
                sfx.Param("release", 0f);
                // Clears any dash recorded during the outward trip, so only a dash during the
                // return counts.
                signal = Vector2.Zero;
                StopPlayerRunIntoAnimation = false;
                streetlight.SetAnimationFrame(2);
                num2 = 0f;
                while (num2 < 1f) {
                    yield return null;
                    num2 = Calc.Approach(num2, 1f, 0.5f * speed * Engine.DeltaTime);
                    percent = 1f - Calc.LerpClamp(Ease.SineIn(num2), 1f, num);
                    Vector2 vector2 = Vector2.Lerp(Vector2.Lerp(target, start, num), start, Ease.SineIn(num2));
                    MoveTo(vector2);
                    // A dash during the return interrupts it and starts a new outward trip from
                    // the current point.
                    if (signal != Vector2.Zero) {
                        break;
                    }
                }
                StopPlayerRunIntoAnimation = true;
                StartShaking(0.2f);
                streetlight.SetAnimationFrame(1);
                sfx.Param("release", 1f);
                // Without a dash the inner loop ends, num is reset to 0, and the coroutine waits
                // for the next dash at rest.
                if (!(signal != Vector2.Zero)) {
                    break;
                }
                if ((entity = base.Scene.Tracker.GetEntity<Player>()) != null) {
                    // Nudges the player one unit along each axis of the dash, then the next trip
                    // starts from the current percent.
                    entity.MoveH(signal.X);
                    entity.MoveV(signal.Y);
                }
                num = percent;
            }
            num = 0f;
        }
    }

    /// <summary>
    /// Remainder that is never negative for positive m. For example, mod(−0.3, 1) = 0.7.
    /// </summary>
    private float mod(float x, float m) {
        return (x % m + m) % m;
    }

    /// <summary>
    /// Draws a line in 16 px segments from 2 px after from to 2 px before to. Each segment ends at
    /// a sideways offset of 0 to 3 px and the next starts where it ended. The last segment ends at
    /// zero so the line meets the corner. Three strokes 0, 1 and 2 px apart give it thickness.
    /// </summary>
    private void WobbleLine(Vector2 from, Vector2 to, float offset) {
        float num = (to - from).Length();
        Vector2 value = Vector2.Normalize(to - from);
        // The direction turned 90°, used for the sideways offset.
        Vector2 value2 = new Vector2(value.Y, 0f - value.X);
        Color color = Color.Gold;
        Color color2 = Color.Gold;
        float num2 = 0f;
        int num3 = 16;
        for (int i = 2; (float)i < num - 2f; i += num3) {
            float num4 = Calc.LerpClamp(LineAmplitude(wobbleFrom + offset, i), LineAmplitude(wobbleTo + offset, i), wobbleEase);
            if ((float)(i + num3) >= num) {
                num4 = 0f;
            }
            // The last segment is shortened so it stops exactly 2 px before to.
            float num5 = Math.Min(num3, num - 2f - (float)i);
            Vector2 vector = from + value * i + value2 * num2;
            Vector2 vector2 = from + value * ((float)i + num5) + value2 * num4;
            Draw.Line(vector - value2, vector2 - value2, color2);
            Draw.Line(vector - value2 * 2f, vector2 - value2 * 2f, color2);
            Draw.Line(vector, vector2, color);
            num2 = num4;
        }
    }

    /// <summary>
    /// The nested sine distorts the phase, and sin + 1 spans 0 to 2, so the amplitude is always
    /// between 0 and 3 px.
    /// </summary>
    private float LineAmplitude(float seed, float index) {
        return (float)(Math.Sin(seed + index / 16f + Math.Sin(seed * 2f + index / 32f) * ((float)Math.PI * 2f)) + 1.0) * 1.5f;
    }
}
