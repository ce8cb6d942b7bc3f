/*
 * A space-map planet that the player talks to through a UniversalTalker. Talking calls Teleport,
 * which sets a session flag chosen by the planet name, removes the tracked Minimap for three of
 * the names, and removes the talker. When added to a level, session flags decide whether a planet
 * is activated or loses its talker. Activating it also spawns a MapPing on the HUD at a spot
 * derived from where the planet sits within the level bounds.
 */
using Celeste.Mod.Entities;
using Celeste.Mod;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.SantasGifts25;
using Celeste.Mod.SantasGifts25.Components;

namespace Celeste.Mod.SantasGifts25.Entities
{
    [Tracked()]
    [CustomEntity("SantasGifts25/Planet")]
    public class Planet : Entity
    {
        /// <summary>
        /// Set to true only by Activate; Added sets it to false for Escalla.
        /// </summary>
        public bool Accessible { get; set; }
        public bool Activated { get; set; } 
        /// <summary>
        /// the planet name
        /// </summary>
        public string Name { get; set; }
        private UniversalTalker talker;
        public Planet(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // Comes from the "active" attribute, and an inactive planet keeps its talker disabled
            // until Activate.
            this.Activated = data.Bool("active", false);
            this.Name = data.Attr("planetName", "");
            // The talk zone is a 200x200 area starting 100 px left of and 50 px above the planet's
            // position.
            Add(talker = new UniversalTalker(new Rectangle(-100, -50, 200, 200), Vector2.Zero, Teleport));
            if (!this.Activated)
                talker.Active = false;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            // Names not listed keep the talker exactly as the constructor set it up.
            switch (this.Name)
            {
                case "Escalla":
                    Remove(talker);
                    this.Accessible = false;
                    break;
                case "Cyanil":
                    // The activation check runs before the visited check, so a visited planet is
                    // still activated but loses its talker.
                    if ((this.Scene as Level).Session.GetFlag("welvitia_planet_cyanilAct")) { this.Activate(); }
                    if ((this.Scene as Level).Session.GetFlag("welvitia_space_cyanilVis")) { Remove(talker); }
                    break;
                case "Mycelia":
                    if ((this.Scene as Level).Session.GetFlag("welvitia_planet_myceliaAct")) { this.Activate(); }
                    if ((this.Scene as Level).Session.GetFlag("welvitia_space_myceliaVis")) { Remove(talker); }
                    break;
            }
        }

        public void Activate()
        {
            this.Accessible = true;
            this.Activated = true;
            talker.Active = true;
            Rectangle bounds = (Scene as Level).Bounds;
            // Maps the planet's place within the level onto a 480x240 HUD area. A planet at the
            // level's center gives (0,0), which becomes (1680,960); one at the top-left corner
            // gives (-240,-120), which becomes (1440,840).
            Vector2 vector = new Vector2((Position.X - (float)bounds.Left) / (float)(bounds.Right - bounds.Left) - 0.5f, (Position.Y - (float)bounds.Top) / (float)(bounds.Bottom - bounds.Top) - 0.5f) * new Vector2(480f, 240f);
            vector = vector + new Vector2(1680f, 960f);
            this.Scene.Add(new MapPing(vector));
        }

        private void Teleport(Player player)
        { 
            // Stops the player before the flag-driven teleport takes over.
            player.Speed = Vector2.Zero;
            switch (this.Name)
            {
                case "Escalla":
                    Flag("welvitia_space_escallaport");
                    if (Scene.Tracker.GetEntity<Minimap>() != null)
                        Scene.Remove(Scene.Tracker.GetEntity<Minimap>());
                    break;
                case "Cyanil":
                    Flag("welvitia_space_cyanilport");
                    if (Scene.Tracker.GetEntity<Minimap>() != null)
                        Scene.Remove(Scene.Tracker.GetEntity<Minimap>());
                    break;
                case "Mycelia":
                    Flag("welvitia_space_myceliaport");
                    if (Scene.Tracker.GetEntity<Minimap>() != null)
                        Scene.Remove(Scene.Tracker.GetEntity<Minimap>());
                    break;
                case "Strawberry":
                    Flag("welvitia_space_strawberry");
                    break;
            }
            // Removing the talker means each planet can be used once while this entity exists.
            if (talker != null)
                Remove(talker);
        }

        /// <summary>
        /// Sets a session flag; val defaults to true.
        /// </summary>
        private void Flag(string flagName, bool val = true)
        {
            (Scene as Level).Session.SetFlag(flagName, val);
        }
    }

    /// <summary>
    /// A HUD-tagged burst of expanding gold rings that plays a ping sound once it wakes. It removes
    /// itself after its counter passes 35.
    /// </summary>
    public class MapPing : Entity
    {
        public FMOD.Studio.EventInstance pingSfx;
        /// <summary>
        /// Frame counter that Render advances, not Update. Each ring's radius is derived from it.
        /// </summary>
        public int circles;
        public MapPing(Vector2 position) : base(position)
        {
            Tag |= Tags.HUD;
            this.circles = 0;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            pingSfx = Audio.Play("event:/welvitia/ssc25/sfx/ping");
        }

        public override void Update()
        {
            base.Update();
            // Removal happens on the first update after the counter passes 35, so the third ring,
            // drawn from 31 onward, only appears briefly.
            if(circles > 35)
                RemoveSelf();
        }

        public override void Render()
        {
            base.Render();
            // Rings are drawn only on even counts, so they blink. At a count of 20, the first ring
            // has radius 20 and the second has radius 10.
            if (circles < 25 && circles % 2 == 0)
                Draw.Circle(Position, circles, Color.LightGoldenrodYellow, 100);
            if (circles > 15 && circles < 40 && circles % 2 == 0)
                Draw.Circle(Position, (circles - 10), Color.LightGoldenrodYellow, 100);
            if (circles > 30 && circles < 55 && circles % 2 == 0)
                Draw.Circle(Position, circles - 20, Color.LightGoldenrodYellow, 100);
            circles++;
        }
    }
}
