/*
 * Draws the player HUD in the 320x180 pixel layer: heart icons, mana bars, owned passive item
 * slots and a teleport cooldown meter. It also draws a boss health bar while the scene's
 * ShowBossBar flag is set. When an attack fails for lack of mana, NoManaRoutine swaps the mana
 * bars for a shaking failure image for about 0.27 s. During that time it also sets the player's
 * mana regeneration timer. Particles mark each drop in boss health.
 */
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;

[Tracked(false)]
public class PlayerHud : RoguelikeEntity
{
   private readonly MTexture HeartTexture;
   private readonly MTexture NoHeartTexture;
   private readonly MTexture BarTexture;
   private readonly MTexture NoBarTexture;
   private readonly MTexture ItemSquareTexture;
   private readonly MTexture FailBarTexture;

   /// <summary>
   /// Boss health fraction from the previous boss-bar frame. It starts at 0, so the first frame
   /// never emits hit particles.
   /// </summary>
   private float LastProgress;
   private bool FailAttack;

   private Vector2 ShakeVector = Vector2.Zero;
   private ParticleType HitParticle = new()
   {
        Color = Calc.HexToColor("cf573c"),
        Color2 = Calc.HexToColor("da863e"),
        ColorMode = ParticleType.ColorModes.Choose,
        Direction = 0,
        DirectionRange = (float)Math.PI / 2, // 90°
        FadeMode = ParticleType.FadeModes.Late,
        SpeedMin = 60,
        SpeedMax = 80,
        LifeMax = 0.25f,
        LifeMin = 0.1f
   };
   public PlayerHud(Vector2 position) : base(position)
   {
        Depth = -10000;
        Tag |= TagsExt.SubHUD;
        HeartTexture = GFX.Game["rpg/hud/heartmomentsandaura"];
        NoHeartTexture = GFX.Game["rpg/hud/noheart"];
        BarTexture = GFX.Game["rpg/hud/bar"];
        NoBarTexture = GFX.Game["rpg/hud/bare"];
        FailBarTexture = GFX.Game["rpg/hud/barx"];
        ItemSquareTexture = GFX.Game["rpg/hud/itemsquare"];
   }

   public override void Render()
   {
        DrawHealth();
        DrawItems();
        DrawMana();
        DrawTeleportCooldown();

        if (Scene.ShowBossBar)
        {
       
            RenderBossBar();        
        }
        base.Render();
   }

   private void RenderBossBar()
   {
        Vector2 barPosition = new Vector2(40, 160); // posizione HUD in pixel scalati
        float barWidth = 244;
        float barHeight = 8;
        // This needs a tracked Butterfly in the scene whenever ShowBossBar is set.
        Butterfly Boss = Tracker.GetEntity<Butterfly>();
        // For example, 30 of 120 health gives 0.25. The fill is then 61 units wide, and any hit
        // particles appear at x = 40 + 61 = 101.
        float targetProgress = Boss.Health / (float)Boss.MaxHealth;
        
        if (LastProgress > targetProgress)
        {
            ParticlesHUD.Emit(HitParticle, 16, new Vector2(barPosition.X + barWidth * targetProgress, barPosition.Y + 4), new Vector2(0, 4));
        }
        
        LastProgress = targetProgress;
        
        Draw.Rect(barPosition, barWidth, barHeight, Calc.HexToColor("38262c"));
 
        // The fill image is stretched horizontally by the filled width and moved up 3 units to
        // line up with the frame drawn later.
        GFX.Game["rpg/pixelhud/bossbar/bar"].Draw(barPosition - new Vector2(0, 3), Vector2.Zero, Color.White, new Vector2(barWidth * targetProgress, 1));

        // Overlay outline
        if (Boss.DisplayOutline)
        {
            // While the boss shows its outline, the filled part gets a faint 10% white tint.
            Draw.Rect(barPosition, barWidth * targetProgress, barHeight, Color.White * 0.1f);   
        }
        
        GFX.Game["rpg/pixelhud/bossbar/baroverlay"].Draw(barPosition - new Vector2(4,3));
   }

   private void DrawHealth()
   {
        if (Player?.PlayerStats == null) return;

        // Hearts are 16 units apart, with the first Health slots filled. For example, Health 3 of
        // 5 draws full hearts at x 0, 16 and 32, and empty ones at 48 and 64.
        for (int i = 0; i < Player.PlayerStats.MaxHealth; i++)
        {
            if (i > Player.PlayerStats.Health - 1)
            {
                NoHeartTexture.Draw(new Vector2(16 * i, 1));
            }
            else
            {
                HeartTexture.Draw(new Vector2(16 * i, 1));
            }
        }
   }

   private void DrawMana()
   {
        if (Player?.PlayerStats == null) return;

        for (int i = 0; i < Player.PlayerStats.MaxMana; i++)
        {
            if (!FailAttack)
            {
                if (i > Player.PlayerStats.Mana - 1)
                {
                    NoBarTexture.Draw(new Vector2(4 * i + 4, 19));
                }
                else
                {
                    BarTexture.Draw(new Vector2(4 * i + 4, 19));
                }  
            }
            else
            {
                // During a failed attack every slot uses the failure image. It is placed 1 instead
                // of 4 units from the slot's x and offset by the current shake.
                FailBarTexture.Draw(ShakeVector + new Vector2(4 * i + 1, 19));
            }

        }
   }

   public IEnumerator NoManaRoutine()
   {
        FailAttack = true;
        Audio.Play("event:/char/madeline/handhold", "surface_index", 13.3f);
   
        float duration = 0.26666668f;
        // The mana regeneration timer is set to the same length as the shake.
        Player.ManaRegenTimer = duration;
        bool pickedLastFrame = false;

        while (duration > 0)
        {
            duration -= Engine.DeltaTime;

            if (!pickedLastFrame)
            {
                // NextInt64's upper bound is exclusive, so each component is -1 or 0. A new offset
                // is picked only every other frame.
                ShakeVector = new Vector2(Calc.Random.NextInt64(-1, 1), Calc.Random.NextInt64(-1, 1));
                pickedLastFrame = true;
            }
            else
            {
                pickedLastFrame = false;
            }

            yield return null;
        }

        ShakeVector = Vector2.Zero;
        FailAttack = false;
   }

   private void DrawItems()
   {
        Entities.PlayerInventory.PassiveItem[] passiveItems = Player.PassiveItems;
        for (int i = 0; i < passiveItems.Length; i++)
        {
            // Slots are 17 apart and end near the right edge at x = 320. For 6 items the first is
            // at 218 and the last at 303, the same x as the teleport meter.
            Vector2 position = new Vector2(320 - passiveItems.Length * 17 + 17 * i, 1);

            ItemSquareTexture.Draw(position);
            // Empty slots show only the square.
            passiveItems[i]?.Texture.Draw(position);
        }
   }

   private void DrawTeleportCooldown()
   {
        Vector2 position = new Vector2(303, 18);
    
        // Progress 0..1 maps to a fill height of 1..14 that grows upward from the bottom of the
        // square.
        float barHeight = MathHelper.Lerp(1f, 14f, Player.TeleportCooldownProgress);
        // The top edge is 1 + 15 - height units below the square's top. For example, progress 0.5
        // gives a height of 7.5, so the top is at y 26.5 and the drawn height is floored to 7.
        Vector2 drawPosition = position + new Vector2(1, 1 + 15 - barHeight);

        GFX.Game["rpg/hud/coolitemsquare"].Draw(position);
        GFX.Game["rpg/items/passive/tele"].Draw(position);
        Draw.Rect(drawPosition, 14f, (float)Math.Floor(barHeight), Color.White * 0.25f); 
   }
}
