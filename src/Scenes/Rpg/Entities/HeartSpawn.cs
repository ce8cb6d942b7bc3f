/*
 * A heart pickup that restores one health point when the player overlaps it and presses grab.
 * While the player overlaps it, the heart sets the player's CanInteract flag and draws a white
 * outline. Every frame it also drifts away from a player who stands within 16 units. Update does
 * the interaction check first and then applies separation. Render wraps the plain sprite draw with
 * four shader passes, each offset by one pixel. A grab at full health is ignored, so the heart
 * stays for later.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class HeartSpawn : RoguelikeActor
{
    private readonly Sprite Sprite;

    private readonly ParticleType PickupParticles = new()
    {
        SpeedMax = 5f,
        SpeedMin = 3f,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Choose,
        Color = Color.White,
        Color2 = Color.White,
        LifeMax = 0.75f,
        LifeMin = 0.5f
    };

    private readonly ParticleType BlinkParticles = new()
    {
        SpeedMax = 15f,
        SpeedMin = 12f,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Blink,
        Friction = 0f,
        Color = Color.White,
        Color2 = Color.White,
        LifeMax = 0.75f,
        LifeMin = 0.4f
    };

    private const float SeparationRadius = 16f;
    private const float SeparationStrength = 0.03f;
    private const float SeparationFriction = 0.85f;

    private Vector2 Velocity;

    private bool RenderOutline;

    public HeartSpawn(Vector2 position) : base(position)
    {
        // The 32x32 box starts 8 units up and left of Position, so it covers from -8 to +24 on
        // each axis.
        Collider = new Hitbox(32, 32, -8f, -8f);
        Sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        Sprite.AddLoop("idle", "heart", 0.16f);
        Sprite.Play("idle");
        Add(Sprite);

        Depth = -1000;
    }

    public override void Update()
    {
        base.Update();

        // Without a player collider there is nothing to test against, and separation is skipped
        // this frame too.
        if (Player?.Collider == null) return;

        if (Collider.Collide(Player.Collider))
        {
            RenderOutline = true;
            Player.CanInteract = true;
            if (RpgPlayer.GrabItemCheck())
            {
                // Returning here also skips CalculateSeparation for this frame.
                if (Player.Health == Player.MaxHealth) return;

                Pickup();

                Player.CanInteract = false;
                // Pickup has already queued removal, but Center is still valid, so the burst
                // appears where the heart was.
                ParticlesBG.Emit(PickupParticles, Calc.Random.Next(4, 12), Center, Vector2.One * 8f);
            }
        }
        else
        {
            RenderOutline = false;
            Player.CanInteract = false;
        }

        CalculateSeparation();
    }

    public override void Render()
    {
        if (RenderOutline)
        {
            var effect = SantasGifts25GFX.WhiteEffect;
            effect?.Parameters["Dimensions"]
                ?.SetValue(new Vector2(RpgBuffers.Gameplay.Width, RpgBuffers.Gameplay.Height));
            var batch = Draw.SpriteBatch;
            var origPos = Sprite.Position;
            // The active batch must be ended so it can be restarted with the white shader, which
            // draws the sprite as a solid silhouette.
            batch.End();
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, effect, Scene.Camera.Matrix);
            // Four draws shifted one pixel left, up, right and down build a one-pixel outline
            // around the sprite.
            Sprite.Position = origPos + new Vector2(-1, 0);
            Sprite.Render();
            Sprite.Position = origPos + new Vector2(0, -1);
            Sprite.Render();
            Sprite.Position = origPos + new Vector2(1, 0);
            Sprite.Render();
            Sprite.Position = origPos + new Vector2(0, 1);
            Sprite.Render();
            // The batch is restarted without an effect so the normal sprite and later entities
            // draw with plain colours.
            batch.End();
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, null, Scene.Camera.Matrix);
            // The position is put back before the plain draw below, which covers the middle of the
            // four silhouettes.
            Sprite.Position = origPos;
        }

        Sprite.Render();
    }

    private void Pickup()
    {
        Player.Health += 1;
        // The clamp keeps health at MaxHealth or below. For example, 4 of 5 becomes 5.
        Player.Health = Math.Min(Player.Health, Player.MaxHealth);

        // Empty inventory slots are null and are skipped.
        foreach (var item in Player.PassiveItems) item?.OnPlayerHealed();

        Audio.Play("event:/snowy_ssc4/sfx/itempickup");
        ParticlesBG.Emit(BlinkParticles, 4, Center, Vector2.One * 8f);
        RemoveSelf();
    }

    private void CalculateSeparation()
    {
        var dist = Vector2.Distance(Center, Player.Center);
        // The 0.1 lower bound avoids normalizing a near-zero vector and dividing by a tiny
        // distance.
        if (dist < SeparationRadius && dist > 0.1f)
        {
            var separationDir = Center - Player.Center;
            separationDir.Normalize();

            // The push grows as the player comes closer. At dist 8 the factor is 16/8 = 2, giving
            // a push of length 0.06 per frame, and at dist 16 it is 1, giving 0.03.
            var separationForce = separationDir * (SeparationRadius / dist);
            separationForce *= SeparationStrength;

            Velocity += separationForce;
        }

        // Friction runs every frame, so a velocity of 0.06 falls to 0.051 and keeps shrinking once
        // the player leaves the radius.
        Velocity *= SeparationFriction;

        MoveH(Velocity.X);
        MoveV(Velocity.Y);
    }
}
