/*
 * A decorative sprite that stays in the level only when the session's DoNotLoad set holds the
 * d-bedroom 948 entity ID, which case 2 of the lilac isle cutscene trigger adds.
 */
using System;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle {
    [CustomEntity("SantasGifts25/BrokenMiniHeart")]
    public class BrokenMiniHeart : Entity {
        public BrokenMiniHeart(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Add(GFX.SpriteBank.Create("SSC2025_LilacIsle_BrokenHeart"));
            Depth = -11000;
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);

            if (!(scene as Level).Session.DoNotLoad.Contains(new EntityID("d-bedroom", 948))) {
                this.RemoveSelf();
            }
        }


    }
}
