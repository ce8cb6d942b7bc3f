/*
 * Shows a ghost character that starts hidden and is shown with Appear or hidden again with Vanish.
 * Both calls play the same pitched-down sound, screen displacement burst and particle burst at the
 * entity's centre. Vanish finds the level through SceneAs, so the ghost must already be in a Level
 * before it is called.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle
{
    public class GhostNPC : NPC
    {
        public GhostNPC(Vector2 position) : base(position)
        {
            // The tint keeps the sprite slightly see-through at 90% opacity.
            Sprite = GFX.SpriteBank.Create("SSC2025_LilacIsle_Ghost");
            Sprite.Color = Color.White * 0.9f;
            Add(Sprite);
            Sprite.FlipX = true;
            Add(new VertexLight(new Vector2(0f, -8f), Color.White, 1f, 32, 64));

            // The ghost stays invisible until Appear is called.
            Visible = false;
            Depth = -10100;
        }


        public void Appear(Level level)
        {
            Visible = true;
            Audio.Play("event:/char/badeline/appear", Position).setPitch(0.25f);
            // Appear takes the level as a parameter, while Vanish looks it up itself, so Appear
            // can be called before the ghost's scene is fully set.
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            level.Displacement.AddBurst(Center, 0.5f, 24f, 96f, 0.4f);
            level.Particles.Emit(BadelineOldsite.P_Vanish, 12, Center, Vector2.One * 6f);
        }

        public void Vanish()
        {
            Visible = false;
            Audio.Play("event:/char/badeline/disappear", Position).setPitch(0.25f);
            SceneAs<Level>().Displacement.AddBurst(Center, 0.5f, 24f, 96f, 0.4f);
            SceneAs<Level>().Particles.Emit(BadelineOldsite.P_Vanish, 12, Center, Vector2.One * 6f);
        }
    }
}
