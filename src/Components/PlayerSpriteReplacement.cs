using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Components;

/// <summary>
/// Shows its own sprite in place of the player's sprite and hair while it is on the player. The
/// sprite sits at the given offset and turns with the player's facing. A custom hair sprite, if
/// set, follows the same animations and the player's hair colour, and leaves with this component.
/// </summary>
public class PlayerSpriteReplacement : Component
{
    public Sprite Sprite;
    public Vector2 Offset;
    public Sprite CustomHairSprite { get; set; }

    public PlayerSpriteReplacement(Sprite sprite, Vector2 offset) : base(true, false)
    {
        Sprite = sprite;
        Offset = offset;
        Sprite.Position = offset;
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);
        entity.Add(Sprite);
        if (entity is Player player)
        {
            player.Sprite.Visible = false;
            player.Hair.Visible = false;
        }
    }

    public override void Removed(Entity entity)
    {
        base.Removed(entity);
        Sprite.RemoveSelf();
        CustomHairSprite?.RemoveSelf();
        if (entity is Player player)
        {
            player.Sprite.Visible = true;
            player.Hair.Visible = true;
        }
    }

    public override void Update()
    {
        base.Update();
        if (Entity is not Player player)
            return;
        Sprite.Scale.X = (int)player.Facing;
        if (CustomHairSprite != null)
        {
            CustomHairSprite.Scale.X = (int)player.Facing;
            CustomHairSprite.Color = player.Hair.Color;
        }
    }

    /// <summary>
    /// Plays the animation on the sprite and the custom hair. An animation already playing goes
    /// on; a frame of 0 or more then jumps to that frame, -1 leaves the frame as it is.
    /// </summary>
    public void PlayAnimation(string id, int frame)
    {
        foreach (Sprite sprite in new[] { Sprite, CustomHairSprite })
        {
            if (sprite == null)
                continue;
            sprite.Play(id);
            if (frame >= 0)
                sprite.SetAnimationFrame(frame);
        }
    }
}
