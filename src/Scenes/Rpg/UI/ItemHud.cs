/*
 * Pops up an item pickup box with the item's name, one or two description lines and two enlarged
 * copies of its sprite. The box stays fully visible for four seconds, then fades out over one
 * second and removes itself.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;

public class ItemHud : RoguelikeEntity
{
    private MTexture BoxTexture;
    private MTexture ItemSprite;

    private string ItemName;
    private string ItemDescription;
    private string ItemDescription2;

    /// <summary>
    /// After the initial delay, BoxLife counts down from BoxLifetime; their ratio is the fade
    /// factor for every draw.
    /// </summary>
    private float BoxLifetime = 1f;
    private float BoxLife = 1f;
    private float InitialTimer = 4f;

    public ItemHud(Vector2 position, Sprite itemSprite, string itemName, string itemDescription, string itemDescription2 = null) :
        base(position)
    {
        AddTag(Tags.HUD);

        BoxTexture = GFX.Gui["SSC2025/garrodex/itembox"];
        ItemSprite = itemSprite.Texture;
        ItemName = itemName;
        ItemDescription = itemDescription;
        if (itemDescription2 != null)
        {
            ItemDescription2 = itemDescription2;
        }
    }

    public override void Update()
    {
        InitialTimer -= Engine.DeltaTime;
        if (InitialTimer <= 0f)
        {
            BoxLife -= Engine.DeltaTime;
        }

        if (BoxLife <= 0f)
        {
            RemoveSelf();
        }
    }

    public override void Render()
    {
        base.Render();
        // Example: half a second into the fade, BoxLife is 0.5, so everything draws at half
        // opacity.
        float progress = BoxLife / BoxLifetime;
        BoxTexture.Draw(Position, Vector2.Zero, Color.White * progress);

        ActiveFont.Draw(ItemName, new Vector2(960, 770), Vector2.One / 2 , Vector2.One, Color.White * progress);
        ActiveFont.Draw(ItemDescription, new Vector2(960, 880), Vector2.One / 2, Vector2.One * 0.75f, Color.White * progress);
        if (ItemDescription2 != null)
        {
            ActiveFont.Draw(ItemDescription2, new Vector2(960, 936), Vector2.One / 2, Vector2.One * 0.75f, Color.White * progress);
        }

        SpriteBatch spriteBatch = Draw.SpriteBatch;
        // The batch is restarted with a 6x scale and point sampling so the small pixel-art sprite
        // stays sharp when enlarged; the positions and 2x scale below are in that scaled space.
        spriteBatch.End();
        Matrix mat = Engine.ScreenMatrix * Matrix.CreateScale(6f);
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
            RasterizerState.CullNone, null, mat);
        ItemSprite.Draw(new Vector2(65f, 125f), Vector2.Zero, Color.White * progress, Vector2.One * 2f);
        ItemSprite.Draw(new Vector2(224f, 125f), Vector2.Zero, Color.White * progress, Vector2.One * 2f);
        spriteBatch.End();
        // Restores the linear-sampled batch with the plain screen matrix, so later HUD drawing is
        // not scaled.
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None,
            RasterizerState.CullNone, null, Engine.ScreenMatrix);
    }
}
