/*
 * A passive-item pickup that shows its item's sprite and outlines itself while the player overlaps
 * it. A grab opens a PassiveSwapMenu, and the pickup then removes itself. Update, Render and the
 * separation drift work as in the heart pickup, but a grab here is never refused. AddToInventory
 * finds the first free slot and counts the filled ones in the player's passive array. It passes
 * both values, the item and the array to the menu, which takes over the choice of slot.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class ItemSpawn : RoguelikeActor
{
    private readonly PassiveItem PassiveItem;
    private readonly Sprite Sprite;
    private string Name => PassiveItem.Name;
    private string Description => PassiveItem.Description;
    private string Description2 => PassiveItem.Description2;

    private readonly ParticleType PickupParticles = new()
    {
        SpeedMax = 5f,
        SpeedMin = 3f,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Choose,
        Color = Color.White,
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

    public ItemSpawn(Vector2 position, PassiveItem passiveItem) : base(position)
    {
        Collider = new Hitbox(32, 32, -8f, -8f);
        // The sprite comes from the item itself, so each item type supplies its own art.
        Sprite = passiveItem.CreateSprite();
        Add(Sprite);

        PassiveItem = passiveItem;

        Depth = -1000;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
    }

    public override void Update()
    {
        base.Update();

        if (Player?.Collider == null) return;

        if (Collider.Collide(Player.Collider))
        {
            RenderOutline = true;
            Player.CanInteract = true;
            // Unlike the heart, a grab here is never refused, because a full inventory is left for
            // the swap menu to handle.
            if (RpgPlayer.GrabItemCheck())
            {
                AddToInventory();

                Player.CanInteract = false;
                // The burst is emitted after AddToInventory has queued removal, so it uses the
                // pickup's last Center.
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
            batch.End();
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, effect, Scene.Camera.Matrix);
            Sprite.Position = origPos + new Vector2(-1, 0);
            Sprite.Render();
            Sprite.Position = origPos + new Vector2(0, -1);
            Sprite.Render();
            Sprite.Position = origPos + new Vector2(1, 0);
            Sprite.Render();
            Sprite.Position = origPos + new Vector2(0, 1);
            Sprite.Render();
            batch.End();
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone, null, Scene.Camera.Matrix);
            Sprite.Position = origPos;
        }

        Sprite.Render();
    }

    /// <summary>
    /// Returns the first null slot, or null when every slot is filled. For [A, null, B] it returns
    /// 1, and for [A, B, C] it returns null.
    /// </summary>
    private static int? GetNextItemIndex(PassiveItem[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] == null)
                return i;
        }

        return null;
    }

    private static int GetItemCount(PassiveItem[] items)
    {
        // Counts only filled slots, so [A, null, B] gives 2.
        return items.Count(t => t != null);
    }

    private void AddToInventory()
    {
        var newIndex = GetNextItemIndex(Player.Inventory.PassiveItems);
        var itemCount = GetItemCount(Player.Inventory.PassiveItems);
        Player.ToggleCutsceneState(0.01f);
        // The menu receives this pickup, the item, the live inventory array, the count and the
        // free index, which is null when no slot is empty.
        Scene.Add(new UI.PassiveSwapMenu(Vector2.Zero, this, PassiveItem, Player.Inventory.PassiveItems,
            itemCount, newIndex));
        // The pickup leaves the scene right away, and from here on the menu alone holds the item.
        RemoveSelf();
    }

    private void CalculateSeparation()
    {
        var dist = Vector2.Distance(Center, Player.Center);
        if (dist < SeparationRadius && dist > 0.1f)
        {
            var separationDir = Center - Player.Center;
            separationDir.Normalize();

            var separationForce = separationDir * (SeparationRadius / dist);
            separationForce *= SeparationStrength;

            Velocity += separationForce;
        }

        Velocity *= SeparationFriction;

        MoveH(Velocity.X);
        MoveV(Velocity.Y);
    }
}
