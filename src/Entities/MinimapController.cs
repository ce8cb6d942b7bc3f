/*
 * Level entity that marks the session minimap as active and adds a HUD-tagged Minimap, which draws
 * a small map of the level bounds at a fixed screen point. The minimap collects tracked Planet
 * entities by name on the first update that finds any. It places an arrow for the player and a
 * sprite for each activated planet by their fractions across the bounds. The arrow turns with
 * non-zero aim input. The controller clears the session flag when the scene ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities {
    // This is here to add the minimap that checks for the player position
    [CustomEntity("SantasGifts25/MinimapController")]
    public class MinimapController : Entity {
        private int Xoffset;
        private int Yoffset;
        private string spritePath;

        public MinimapController(EntityData data, Vector2 offset) : base(data.Position + offset) {
            SantasGifts25Module.Session.MinimapActive = true;
            Xoffset = data.Int("offsetX", 0);
            Yoffset = data.Int("offsetY", 0);

            spritePath = data.Attr("spritePath", "minimapbg");
        }

        public override void Added(Scene scene) {
            Level lvl = scene as Level;

            // The player here may be null; Minimap looks the player up again every frame in
            // Render.
            Player player = lvl.Tracker.GetEntity<Player>();
            // Our minimap!
            lvl.Add(new Minimap(Xoffset, Yoffset, player, lvl));
        }

        public override void SceneEnd(Scene scene) {
            base.SceneEnd(scene);

            SantasGifts25Module.Session.MinimapActive = false;
        }
    }

    // Something like the Glider HUD but with the celestial map/planets
    [Tracked(false)]
    public class Minimap : Entity {
        private int Xoffset;
        private int Yoffset;
        private Rectangle bounds;

        private Player player;
        private Vector2 mapCenter;
        private float relPlayerPosX;
        private float relPlayerPosY;
        private float rotation;

        private Dictionary<string, Planet> planets;

        public Minimap(int Xoffset, int Yoffset, Player player, Level level){
            Tag = Tags.HUD;

            this.Xoffset = Xoffset;
            this.Yoffset = Yoffset;
            bounds = level.Bounds;
            this.player = player;

            // Map center in HUD space, toward the lower right of the 1920 by 1080 HUD, moved by
            // the configured offsets.
            mapCenter = new Vector2(1680 + Xoffset, 960 + Yoffset);

            planets = new Dictionary<string, Planet>();
        }

        // Gets the planets
        public override void Update() {
            base.Update();

            // Filled only while empty, so it tries again each frame until planets exist and then
            // stays fixed. Two planets with the same Name would make Dictionary.Add throw.
            if (planets.Count == 0) {
                // Planets
                foreach (Planet plnt in Scene.Tracker.GetEntities<Planet>()) {
                    planets.Add(plnt.Name, plnt);
                }
            }
        }

        public override void Render() {
            base.Render();

            // Looked up every frame, so the arrow follows a respawned player; without a player,
            // the last stored fractions and rotation are drawn again.
            Player player = (Scene as Level).Tracker.GetEntity<Player>();

            // Celestial Map!
            MTexture background = GFX.Game["objects/SSC2025/welvitia/minimap/minimapbg"];
            // Player
            MTexture spacecraft = GFX.Game["objects/SSC2025/welvitia/minimap/shipIndicator"];

            // Draw it all
            background.DrawCentered(mapCenter, Color.White, 2);

            if (player != null) {
                // Player position
                relPlayerPosX = (player.Position.X - bounds.Left) / (bounds.Right - bounds.Left);
                relPlayerPosY = (player.Position.Y - bounds.Top) / (bounds.Bottom - bounds.Top);

                // Rotation
                if (Input.Aim.Value != Vector2.Zero) {
                    Calc.Angle(Input.Aim.Value);
                } else {
                    Calc.Angle(player.lastAim);
                }

                // Rotation changes only while aim is held, so the arrow keeps its last heading. A
                // quarter turn is added to the aim angle, so aiming right (angle 0) gives π/2.
                if (Input.Aim.Value != Vector2.Zero) {
                    // Initial check to allow angle change only when moving the aim
                    // The angle value is calculated here once to check if the inputs changed
                    rotation = Calc.Angle(Input.Aim.Value) + MathF.PI / 2f;
                }
            }

            // Center the player relative position then multiply it by the minimap size
            Vector2 playerOffset = new Vector2(relPlayerPosX - 0.5f, relPlayerPosY - 0.5f);
            // The map area is 480 by 240 HUD pixels. A player 75% across and 50% down is drawn 120
            // px right of mapCenter and level with it.
            playerOffset.X *= 480;
            playerOffset.Y *= 240;

            // Center da circle
            Vector2 relPlayerPos = Vector2.Add(mapCenter, playerOffset);

            // Draw the player as an arrow
            spacecraft.DrawCentered(relPlayerPos, Color.White, 0.6f, rotation);

            // Planets
            if (planets.Count > 0) {
                foreach(var plnt in planets.Values) {
                    // Get real positions
                    if (plnt.Activated) {
                        MTexture planet = GFX.Game[$"objects/SSC2025/welvitia/minimap/{plnt.Name}"];

                        // Same mapping as the player arrow, applied to each activated planet's
                        // position.
                        Vector2 relativePos = new(
                            ((plnt.Position.X - bounds.Left) / (bounds.Right - bounds.Left) - 0.5f) * 480,
                            ((plnt.Position.Y - bounds.Top) / (bounds.Bottom - bounds.Top) - 0.5f) * 240);

                        Vector2 spritePos = Vector2.Add(mapCenter, relativePos);

                        // The planet named Strawberry appears only once the
                        // welvitia_escalla_strawberry session flag is set; other activated planets
                        // are always drawn.
                        if (plnt.Name != "Strawberry" || (Scene as Level).Session.GetFlag("welvitia_escalla_strawberry"))
                            planet.DrawCentered(spritePos, Color.White, 0.1f);
                    }
                }
            }
        }
    }
}
