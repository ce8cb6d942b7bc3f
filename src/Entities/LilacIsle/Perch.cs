/*
 * A midair grab point for the player. Its refill setting picks the tint of its light and waving
 * flag, and decides how dashes refill on a grab. While the player overlaps its 20-radius circle in
 * the air and in control, and is not already perched, the perch highlights. Holding grab then
 * stores the perch as the PerchComponent's ActiveHook and switches the player into that
 * component's registered state. Render also draws a ring of dots that brighten toward the player
 * and fade with distance and player presence.
 */
using Monocle;
using MonoMod.ModInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

[CustomEntity("SantasGifts25/BlackbeakPerch")]
public class Perch : Entity {
    public enum Refill {
        None,All,Two
    }
    private Refill DashRefill;
    public Vector2 Hit = Vector2.Zero;
    private Color Tint;
    public List<MTexture> Main = GFX.Game.GetAtlasSubtextures("objects/SSC2025/lilacisle/perch_point");
    private Sprite Flag;

    /// <summary>
    /// OnPlayer sets this during collision, and Render clears it after drawing, so the highlighted
    /// frame shows only while the player keeps overlapping.
    /// </summary>
    private bool Highlighted;
    private Vector2 lastPlayerPos = Vector2.Zero;
    /// <summary>
    /// Moves between 0 and 1 at one unit per second, depending on whether a player exists.
    /// </summary>
    private float playerAliveFade = 0f;

    public Perch(EntityData data, Vector2 offset) : base(data.Position + offset) {
        DashRefill = data.Enum("refill", Refill.None);

        switch (DashRefill)
        {
            case Refill.All:
            {
                Tint = "e6f497".HexToColor();
                break;
            }
            case Refill.Two:
            {
                Tint = "f497e6".HexToColor();
                break;
            }
            case Refill.None:
            default:
            {
                Tint = "97e6f4".HexToColor();
                break;
            }
        }

        Add(new VertexLight(Tint, 0.5f, 10, 32));

        Flag = GFX.SpriteBank.Create("SSC2025_LilacIsle_BlackbeakPerchWave");
        Flag.Color = Tint;
        Add(Flag);

        Collider = new Circle(20f);
        Add(new PlayerCollider(OnPlayer,null,null));
    }

    public override void Render()
    {
        base.Render();
        Main[Highlighted ? 1 : 0].DrawCentered(Position);
        Highlighted = false;

        // Distance maps to 0 at 128 pixels and to 1 at 96 pixels or closer. For example, at 112
        // pixels with a full alive fade, fadeEff is 0.5.
        float fadeEff = playerAliveFade * Calc.ClampedMap((Position - lastPlayerPos).Length(), 128f, 96f);

        if (fadeEff <= 0f) {
            return;
        }

        float magicAng = Calc.Angle(lastPlayerPos - Position);

        for (int i = 0; i < 28; i ++) {
            float magicWind = 0.02f;
            // The 28 dots are spaced evenly around a full turn, and the whole ring sways by up to
            // 0.02 of a turn.
            float ang = Calc.Map((float)i / 28f + (float)Math.Sin(Scene.TimeActive * 0.5f) * magicWind, 0f, 1f, 0f, MathF.PI * 2f);
            Vector2 anglevec = Calc.AngleToVector(ang, 1f);
            Vector2 pt = Position + anglevec * 24f;

            // Dots within 90 degrees of the player's direction get some brightness, reaching full
            // brightness within 10 degrees (PI/18).
            float pointScale = Calc.ClampedMap(Calc.AbsAngleDiff(ang, magicAng), MathF.PI / 2f, MathF.PI / 18f);
            pointScale = Ease.CubeOut(pointScale)*0.8f*fadeEff;

            if (pointScale > 0f) {
                Vector2 stretch = anglevec * MathF.Sin(Scene.TimeActive * 2f + 0.6f*i);
                // Alternate dots pulse in opposite radial directions, so the ring shimmers instead
                // of breathing uniformly.
                if (i % 2 == 0) {
                    stretch *= -1f;
                }
                pt += stretch;
                // Dots facing the player most directly are drawn as 3-pixel lines pointing inward
                // instead of single points.
                if (Calc.AbsAngleDiff(ang, magicAng) <= MathF.PI / 18f) {
                    Draw.Line(pt, pt-anglevec*3f, Color.White * pointScale);
                } else {
                    Draw.Point(pt, Color.White * pointScale);
                }
            }
        }
    }
    public override void Update() {
        base.Update();
        Player player = Scene.Tracker.GetEntity<Player>();
        if (player == null)
        {
            // With no player, the ring fades out over about a second; lastPlayerPos keeps its last
            // value while it fades.
            playerAliveFade = Calc.Approach(playerAliveFade, 0f, 1f * Engine.DeltaTime);
            return;
        }
        playerAliveFade = Calc.Approach(playerAliveFade, 1f, 1f * Engine.DeltaTime);
        lastPlayerPos = player.Center;
    }
    public void OnPlayer(Player p) {
        PerchComponent p2 = p.Get<PerchComponent>();
        int perchstate = p2?.StPerch??-1;
        // A player without a PerchComponent yields -1 here and is ignored, as is a grounded player
        // or one already perched.
        if (!p.InControl || perchstate < 0 || p.StateMachine.state == perchstate || p.onGround) {
            return;
        }
        Highlighted = true;
        if (!Input.GrabCheck) {
            return;
        }
        p2.ActiveHook = this;
        // Guarantees at least 20 stamina on grabbing, without lowering stamina that is already
        // higher.
        p.Stamina = MathF.Max(p.Stamina, 20f);
        p.StateMachine.State = perchstate;
        switch (DashRefill) {
            case Refill.All: {
                p.RefillDash();
                return;
            }
            case Refill.Two: {
                // Sets dashes to exactly two, whatever the player's normal maximum.
                p.Dashes = 2;
                return;
            }
            case Refill.None:
            default: {
                return;
            }
        }
    }
}
