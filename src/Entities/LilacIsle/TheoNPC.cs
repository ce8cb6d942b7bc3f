/*
 * Builds an NPC from a base sprite with extra animations merged in from a second sprite. play_dead
 * chooses which of those animations it starts with. The NPC faces flipped and carries a small
 * light.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle
{
    public class TheoNPC : NPC
    {
        public TheoNPC(Vector2 position, bool play_dead) : base(position)
        {
            Sprite = GFX.SpriteBank.Create("theo");
            Monocle.Sprite spr = GFX.SpriteBank.Create("SSC2025_LilacIsle_Theo");
            // Each animation is copied by its key. Dictionary Add throws if a key already exists
            // in the base sprite.
            foreach (string key in spr.Animations.Keys)
            {
                Sprite.Animations.Add(key, spr.Animations[key]);
            }
            Add(Sprite);
            Sprite.Play(play_dead ? "play_dead" : "ghost_hold");
            Sprite.FlipX = true;
            Add(new VertexLight(new Vector2(0f, -8f), Color.White, 1f, 32, 64));
        }
    }
}
