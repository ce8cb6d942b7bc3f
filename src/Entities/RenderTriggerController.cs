/*
 * Draws matching triggers as tinted rectangles labelled with their type name in a small pixel
 * font, and draws lines from each trigger to its nodes. Awake gathers the triggers and their node
 * pairs. Update flashes a trigger and its node lines when the player first overlaps it, and
 * records it in Activated. Each Flash takes its trigger back out of Activated once it has faded
 * and the player has left. Load subscribes to a FrostHelper activator event through ModInterop, so
 * activations reported there flash the activator with its nodes and flash the target too.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.ModInterop;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
using Celeste;
using Celeste.Mod.Registry;
using Text = System.Text.RegularExpressions;

namespace Celeste.Mod.SantasGifts25.Entities
{
    [Tracked()]
    [CustomEntity("SantasGifts25/RenderTriggerController")]
    public class RenderTriggerController : Entity
    {
        /// <summary>
        /// Filled in Awake with every trigger whose exact type matches Types.
        /// </summary>
        public List<Trigger> Triggers;
        /// <summary>
        /// Triggers currently flashed; they are skipped by Update until their Flash removes them.
        /// </summary>
        public List<Trigger> Activated;
        /// <summary>
        /// Subscription handle from FrostHelper, disposed in Unload; it stays null when the import
        /// is unavailable.
        /// </summary>
        public static IDisposable ActivateSub;
        private const float INSIDE_ALPHA = 77f / 255;
        private const float OUTSIDE_ALPHA = 122f / 255;
        /// <summary>
        /// Element 0 tints the fill, and element 1 tints the outline and node lines.
        /// </summary>
        private Color[] Color;
        /// <summary>
        /// For each trigger with nodes, an array of {trigger center, node position} pairs, captured
        /// once in Awake.
        /// </summary>
        private Dictionary<Trigger, Vector2[][]> Nodes;
        private Player Player;
        private Vector2 Offset;
        private float OutlineAlpha, FillAlpha;
        private List<Type> Types;
        /// <summary>
        /// Maps each character of charset to its 3x5 glyph.
        /// </summary>
        private Dictionary<char, MTexture> Characters;

        public static void Load()
        {
            // Binds the FrostHelperImports fields to FrostHelper's exports. OnActivatorActivate
            // stays null if nothing is exported, and the ?. operator then skips the subscription.
            typeof(FrostHelperImports).ModInterop();
            ActivateSub = FrostHelperImports.OnActivatorActivate?.Invoke(SantasGifts25Module.Instance.Metadata.Name, OnActivate);
        }

        public static void Unload()
        {
            ActivateSub?.Dispose();
        }

        private static void OnActivate(Trigger activator, Trigger target, Player player)
        {
            // Does nothing without a player in a scene that has a controller.
            if (player?.Scene.Tracker.GetEntity<RenderTriggerController>() is not RenderTriggerController controller) return;
            // The activator gets a flash, an Activated entry and node flashes; the target only
            // gets a flash.
            if (controller.Triggers.Contains(activator))
            {
                controller.Add(new Flash(activator));
                controller.Activated.Add(activator);
                if (controller.Nodes.ContainsKey(activator))
                {
                    foreach (Vector2[] vectors in controller.Nodes[activator])
                    {
                        controller.Add(new RenderTriggerController.NodeFlash(vectors[0], vectors[1], 16));
                    }
                }
            }
            if (controller.Triggers.Contains(target))
            {
                controller.Add(new Flash(target));
            }
        }

        private Color[] GetColor(string value) => value switch
        {
            "Camera" => CameraColor,
            "Audio" => AudioColor,
            "Visual" => VisualColor,
            _ => DefaultColor
        };
        /// <summary>
        /// Each pair is {fill, outline}. Field initializers run before the constructor body, so
        /// GetColor can already return them there.
        /// </summary>
        private Color[] DefaultColor = new Color[] { new Color(47, 114, 100), new Color(39, 91, 80) };
        private Color[] CameraColor = new Color[] { new Color(220, 100, 100), new Color(255, 127, 127) };
        private Color[] AudioColor = new Color[] { new Color(220, 220, 100), new Color(255, 255, 127) };
        private Color[] VisualColor = new Color[] { new Color(220, 100, 220), new Color(255, 127, 255) };
        public RenderTriggerController(EntityData data, Vector2 offset)
        {
            Triggers = new();
            Activated = new();
            Characters = new();
            Nodes = new();
            Depth = -10500;
            Color = GetColor(data.Attr("color", "Default"));
            OutlineAlpha = data.Float("outlineAlpha", OUTSIDE_ALPHA);
            FillAlpha = data.Float("fillAlpha", INSIDE_ALPHA);
            // "*" selects every trigger; a listed ID adds only the first type registered for it
            // (matched by exact type in Awake), and unknown IDs are skipped.
            string[] types = data.Attr("types", "*").Split(',');
            Types = new();
            if (!types.Contains("*"))
            {
                foreach (string type in types)
                {
                    var knownTypes = EntityRegistry.GetKnownTypesFromSid(type);
                    if (knownTypes == null || knownTypes.Count == 0)
                        continue;
                    Types.Add(knownTypes.First());
                }
            }
            else
            {
                // typeof(Trigger) acts as the match-everything marker checked in Awake.
                Types.Add(typeof(Trigger));
            }
            var texture = GFX.Game["SSC2025/authorb/TriggerTextFont/pico8_font"];
            int charNumber = 0;
            // Glyphs are 3 px wide and 5 px tall, starting at x = 1 and spaced 4 px apart, in
            // charset order. The loop stops at the texture's edge or the end of charset.
            for(int i = 1; i < texture.Width && charNumber < charset.Length;charNumber++, i += 4)
            {
                Characters[charset[charNumber]] = texture.GetSubtexture(i, 0, 3, 5);
            }
            // Kept so Awake can turn node positions into level coordinates.
            Offset = offset;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            foreach (Trigger trigger in scene.Entities.FindAll<Trigger>())
            {
                // Matching uses the exact runtime type, so subclasses of a listed type are not
                // picked up unless every trigger is selected.
                if (Types.Contains(trigger.GetType()) || Types.Contains(typeof(Trigger)))
                {
                    Triggers.Add(trigger);
                    // The key check lets only the first node add the entry, which holds all nodes;
                    // triggers without nodes get no entry.
                    foreach (Vector2 offset in trigger.SourceData.NodesOffset(Offset))
                    {
                        if (!Nodes.ContainsKey(trigger))
                        {
                            Nodes.Add(trigger, trigger.SourceData.NodesOffset(Offset).Select((v => new Vector2[] { trigger.Center, v })).ToArray());
                        }
                    }
                }
            }
            // Player is looked up once here and reused by every Update.
            Player = scene.Tracker.GetEntity<Player>();
        }

        public override void Update()
        {
            base.Update();
            // A trigger flashes when the player overlaps it and it is not already in Activated.
            foreach (Trigger t in Triggers.Where(r => Player.CollideCheck(r) && !Activated.Contains(r)))
            {
                Add(new Flash(t));
                Activated.Add(t);
                if (Nodes.ContainsKey(t))
                {
                    foreach (Vector2[] vectors in Nodes[t])
                    {
                        Add(new NodeFlash(vectors[0], vectors[1], 16));
                    }
                }
            }
        }

        /// <summary>
        /// Labels may only use these characters, because DrawText looks each one up in Characters.
        /// </summary>
        private readonly char[] charset = ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ\"\'`-_/1234567890!?[](){}.,;:<>+=%&^*~").ToCharArray();

        public override void Render()
        {
            base.Render();
            // Node lines are drawn first, so the rectangles and labels appear over them. Only
            // triggers whose center lies inside the level bounds are drawn.
            foreach (Trigger t in Nodes.Keys)
            {
                if (SceneAs<Level>().Bounds.Contains((int)t.Center.X, (int)t.Center.Y))
                {
                    foreach (Vector2[] vectors in Nodes[t])
                    {
                        Draw.Line(t.Center, vectors[1], Color[1] * 0.5f);
                        // The same line is drawn a second time at 1.5 px thickness.
                        Draw.Line(t.Center, vectors[1], Color[1] * 0.5f, 1.5f);
                        Draw.Circle(vectors[1], 2, Color[1], 4, 20);
                    }
                }
            }
            foreach (Trigger t in Triggers)
            {
                if (SceneAs<Level>().Bounds.Contains((int)t.Center.X, (int)t.Center.Y))
                {
                    Draw.Rect(t.Position, t.Width, t.Height, Color[0] * FillAlpha);
                    DrawText(t, t.Center, t.GetType().Name == "OnCrystalEnter" ? "OnHoldableEnter" : t.GetType().Name); // for compatibility w/ vanilla trigger v2
                    Draw.HollowRect(t.Position, t.Width, t.Height, Color[1] * OutlineAlpha);
                }
            }
        }

        private void DrawText(Trigger t, Vector2 position, string text, bool inRecursion = false)
        {
            // Centers the label: each glyph advances 4 px, so a 13-character name shifts left by
            // 26 px and up by 3 px.
            position -= new Vector2((text.Length * 4 / 2), 3);
            // A label whose top would be above the trigger is not drawn.
            if (position.Y < t.Position.Y)
                return;
            // When the label is wider than the trigger, it is split before each capital letter and
            // each piece goes on its own line, 6 px apart, starting 14 px above the center. For
            // example, ChangeRespawnTrigger becomes three lines. A piece that is still too wide is
            // dropped, because the recursive call returns at this branch.
            if (position.X < t.Position.X)
            {
                if (!inRecursion) // prevent an infinite loop
                {
                    string[] strings = Text.Regex.Split(text, "(?=[QWERTYUIOPASDFGHJKLZXCVBNM])");
                    for (int i = 0; i < strings.Length; i++)
                    {
                        if ((t.Center + new Vector2(0, (6 * i - 9))).Y < t.Position.Y)
                            return;
                        DrawText(t, t.Center + new Vector2(1, (6 * i - 14)), strings[i], true);
                    }
                }
                return;
            }
            // Draws glyphs left to right, 4 px apart.
            foreach (char c in text.ToCharArray())
            {
                Characters[c].Draw(position);
                position += new Vector2(4, 0);
            }
        }

        /// <summary>
        /// A white overlay on a trigger. Its t starts at 0.5 and drops by 2 per second, so the
        /// overlay fades from full alpha to none in 0.25 s.
        /// </summary>
        internal class Flash : Component
        {
            private Trigger parent;
            private float t = 0.5f;
            public Flash(Trigger t) : base(true, true)
            {
                this.parent = t;
            }
            public override void Update()
            {
                base.Update();
                this.t -= Engine.DeltaTime * 2;
                try {
                    // Once faded, the flash waits until the player leaves the trigger. It then
                    // clears the trigger from Activated, so entering again flashes it again.
                    if (this.parent != null && this.t <= 0 && !this.parent.CollideCheck<Player>())
                    {
                        if (this.Entity is RenderTriggerController cont)
                        {
                            cont.Activated.Remove(parent);
                        }
                        this.RemoveSelf();
                    }
                }
                catch { }
            }
            public override void Render()
            {
                base.Render();
                if (this.t > 0)
                    Draw.Rect(this.parent.Position, this.parent.Width, this.parent.Height, new Color(1f, 1f, 1f) * this.t * 2);
            }
        }

        /// <summary>
        /// A 16 px white dash that travels from the trigger center to a node in one third of a
        /// second, as t falls from 1 to 0.
        /// </summary>
        internal class NodeFlash : Component
        {
            private Vector2 Start, End, Current;
            private float Length, t = 1f;
            public NodeFlash(Vector2 start, Vector2 end, float length) : base(true, true)
            {
                this.Start = start;
                this.End = end;
                this.Length = length;
            }
            public override void Update()
            {
                base.Update();
                if (t <= 0)
                {
                    RemoveSelf();
                }
                // Lerping from End to Start by t places Current at Start when t is 1 and at End
                // when t is 0.
                Current = Vector2.Lerp(End, Start, this.t);
                this.t -= Engine.DeltaTime * 3;
            }
            public override void Render()
            {
                base.Render();
                Draw.Line(this.Current, Calc.Approach(Current, End, Length), new Color(1f, 1f, 1f) * 0.7f, 1.5f);
                // Approach caps the step at Length, so the node circle lights up once the dash is
                // within 16 px of the node.
                if (Calc.Approach(Current, End, Length) == End)
                {
                    Draw.Circle(End, 2, new Color(1f, 1f, 1f), 4, 20);
                }
            }
        }

        /// <summary>
        /// ModInterop fills these static fields from the FrostHelper.Events exports. The delegate
        /// takes a mod name and a callback and returns a disposable subscription.
        /// </summary>
        [ModImportName("FrostHelper.Events")]
        public static class FrostHelperImports
        {
            public static Func<string, Action<Trigger, Trigger, Player>, IDisposable> OnActivatorActivate;
        }
    }
}
