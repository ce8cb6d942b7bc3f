/*
 * Turns a refill into a reset for a rectangular zone. On awake, it collects the supported entities
 * whose hitboxes touch the zone. These include move, swap and zip blocks, switches and gates,
 * jump-throughs, spikes, springs and others. Each is wrapped in a save/load handler, and a first
 * set of copies is saved from those handlers. Touching the refill runs Load, which removes the
 * live entities, adds the saved copies, treats those copies as the new live set and saves another
 * set for the next touch. The zone is its own entity, added next to the refill, which draws its
 * bounds and tethers and flashes on each use.
 */
using System;
using System.Collections;
using Celeste.Mod.Entities;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using System.Linq;
using Celeste.Mod.MaxHelpingHand.Entities;
using Celeste.Mod.MaxHelpingHand.Module;
using Celeste.Mod.CommunalHelper.Entities;
using Celeste.Mod.VortexHelper.Entities;
using FrostHelper;
using Celeste.Mod.JackalHelper.Entities;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/StRefill")]
public class StRefill : Refill {
    /// <summary>
    /// One handler per captured entity, built from that entity's source data and the level offset;
    /// Save on each handler produces the entities that Load later adds.
    /// </summary>
    private List<Mod.SantasGifts25.SaveLoadHandlers.SaveLoadHandler> Handlers;
    /// <summary>
    /// Entities saved from the handlers and not yet in the scene; Load adds them and then replaces
    /// this list with a newly saved set.
    /// </summary>
    private List<Entity> copies;
    /// <summary>
    /// Entities currently standing for the zone's state; Load removes them all, so after the first
    /// touch these are the copies it added rather than the map's own entities.
    /// </summary>
    private List<Entity> originals;
    CaptureZone Area;
    Vector2[] nodes;
    Vector2 Offset;

    public StRefill(EntityData data, Vector2 offset) : base(data, offset) {
        Color color = data.GetColor("color", "FFFFFF");

        // At least two nodes are needed: the first is the zone's top-left corner and the second
        // its bottom-right, both shifted into level coordinates.
        nodes = data.NodesOffset(offset);
        Offset = offset;

        Handlers = new List<Mod.SantasGifts25.SaveLoadHandlers.SaveLoadHandler>();
        copies = new List<Entity>();
        originals = new List<Entity>();

        Area = new CaptureZone(this, nodes[0], nodes[1], color);

        // The base Refill's touch handler, sprites and images are stripped so they do not run
        // alongside the ones added below; ToArray snapshots each set before removing from it.
        foreach (PlayerCollider playerCollider in Components.GetAll<PlayerCollider>().ToArray()) {
            Remove(playerCollider);
        }
        foreach (Sprite sprite in Components.GetAll<Sprite>().ToArray()) {
            Remove(sprite);
        }
        foreach (Image image in Components.GetAll<Image>().ToArray()) {
            Remove(image);
        }

        string spritePath = "objects/SSC2025/StRefill/";
        Add(outline = new Image(GFX.Game[spritePath + "outline"]));
        outline.CenterOrigin();
        outline.Visible = false;

        Add(sprite = new Sprite(GFX.Game, spritePath + "idle"));
        sprite.AddLoop("idle", "", 0.1f);
        sprite.Play("idle");
        sprite.CenterOrigin();

        Add(flash = new Sprite(GFX.Game, spritePath + "flash"));
        flash.Add("flash", "", 0.05f);
        // The flash animation hides itself once it has played through.
        flash.OnFinish = (string _) => {
            flash.Visible = false;
        };
        flash.CenterOrigin();

        // A wiggle value v scales both sprites by 1 + 0.2v, so v = 1 gives 1.2 times normal size.
        Add(wiggler = Wiggler.Create(1f, 4f, delegate (float v) {
            sprite.Scale = flash.Scale = Vector2.One * (1f + v * 0.2f);
        }));

        Add(new PlayerCollider(OnPlayer));
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        // The zone must be in the scene before Awake, since Capture uses its collider against the
        // scene's entities.
        scene.Add(Area);
    }

    public override void Awake(Scene scene) {
        base.Awake(scene);
        AddHandlers<MoveBlock, Mod.SantasGifts25.SaveLoadHandlers.SL_MoveBlock>(Area.Capture<MoveBlock>(scene));
        AddHandlers<ToggleSwapBlock, Mod.SantasGifts25.SaveLoadHandlers.SL_SwapBlock>(Area.Capture<ToggleSwapBlock>(scene));
        AddHandlers<ZipMover, Mod.SantasGifts25.SaveLoadHandlers.SL_ZipMover>(Area.Capture<ZipMover>(scene));
        AddHandlers<TouchSwitch, Mod.SantasGifts25.SaveLoadHandlers.SL_TouchSwitch>(Area.Capture<TouchSwitch>(scene));
        // When the zone holds any touch switch, every switch gate in the room is saved, not only
        // gates inside the zone, so those gates are replaced on load along with the switches.
        if (Area.Capture<TouchSwitch>(scene).Count > 0) {
            AddHandlers<SwitchGate, Mod.SantasGifts25.SaveLoadHandlers.SL_SwitchGate>(scene.Entities.FindAll<SwitchGate>());
        }
        else {
            AddHandlers<SwitchGate, Mod.SantasGifts25.SaveLoadHandlers.SL_SwitchGate>(Area.Capture<SwitchGate>(scene));
        }
        AddHandlers<FlagTouchSwitch, Mod.SantasGifts25.SaveLoadHandlers.SL_FlagTouchSwitch>(Area.Capture<FlagTouchSwitch>(scene));
        AddHandlers<FlagSwitchGate, Mod.SantasGifts25.SaveLoadHandlers.SL_FlagSwitchGate>(Area.Capture<FlagSwitchGate>(scene));
        AddHandlers<FlagDecal, Mod.SantasGifts25.SaveLoadHandlers.SL_FlagDecal>(Area.Capture<FlagDecal>(scene));
        AddHandlers<StopwatchRefill, Mod.SantasGifts25.SaveLoadHandlers.SL_StopwatchRefill>(Area.Capture<StopwatchRefill>(scene));
        AddHandlers<AttachedJumpThru, Mod.SantasGifts25.SaveLoadHandlers.SL_AttachedJumpThru>(Area.Capture<AttachedJumpThru>(scene));
        AddHandlers<AttachedSidewaysJumpThru, Mod.SantasGifts25.SaveLoadHandlers.SL_AttachedSidewaysJumpThru>(Area.Capture<AttachedSidewaysJumpThru>(scene));
        AddHandlers<ConnectedZipMover, Mod.SantasGifts25.SaveLoadHandlers.SL_ConnectedZipMover>(Area.Capture<ConnectedZipMover>(scene));
        // Spikes, grouped spikes and springs go through helpers that first record their facing in
        // the source data.
        AddSpikeHandlers(Area.Capture<Spikes>(scene));
        AddGroupedSpikeHandlers(Area.Capture<GroupedTriggerSpikes>(scene));
        AddSpringHandlers(Area.Capture<Spring>(scene));
        // The first set of copies is saved only after every handler exists.
        foreach (Mod.SantasGifts25.SaveLoadHandlers.SaveLoadHandler entityHandler in Handlers) {
            copies.Add(entityHandler.Save());
        }
    }

    /// <summary>
    /// S is the captured entity type and T its handler type; T's ctor takes the entity's source
    /// data and the level offset and returns the handler that is stored.
    /// </summary>
    private void AddHandlers<S, T>(List<S> entities) where S : Entity where T : Mod.SantasGifts25.SaveLoadHandlers.SaveLoadHandler<S>, new() {
        foreach (S entity in entities) {
            Handlers.Add(new T().ctor(entity.SourceData, Offset));
            originals.Add(entity);
        }
    }

    private void AddSpikeHandlers(List<Spikes> entities) {
        foreach (Spikes entity in entities) {
            EntityData sourceData = entity.SourceData;

            // Writes the facing under the dir key only when it is absent, since Dictionary.Add
            // throws on an existing key; the handler can then rebuild spikes facing the same way.
            if (!sourceData.Values.ContainsKey("dir")) {
                sourceData.Values.Add("dir", entity.Direction);
            }

            Handlers.Add(new Mod.SantasGifts25.SaveLoadHandlers.SL_Spikes().ctor(sourceData, Offset));
            originals.Add(entity);
        }
    }

    private void AddGroupedSpikeHandlers(List<GroupedTriggerSpikes> entities) {
        foreach (GroupedTriggerSpikes entity in entities) {
            EntityData sourceData = entity.SourceData;
            if (!sourceData.Values.ContainsKey("dir")) {
                // The direction is read by field name through DynamicData.
                DynamicData spikeData = DynamicData.For(entity);
                sourceData.Values.Add("dir", spikeData.Get<GroupedTriggerSpikes.Directions>("direction"));
            }

            Handlers.Add(new Mod.SantasGifts25.SaveLoadHandlers.SL_GroupedTriggerSpikes().ctor(sourceData, Offset));
            originals.Add(entity);
        }
    }

    private void AddSpringHandlers(List<Spring> entities) {
        foreach (Spring entity in entities) {
            EntityData sourceData = entity.SourceData;

            if (!sourceData.Values.ContainsKey("dir")) {
                sourceData.Values.Add("dir", entity.Orientation);
            }

            Handlers.Add(new Mod.SantasGifts25.SaveLoadHandlers.SL_Spring().ctor(sourceData, Offset));
            originals.Add(entity);
        }
    }

    /// <summary>
    /// Each call swaps the live entities for the saved copies, then saves a fresh set, so every
    /// touch has unused entities to add.
    /// </summary>
    public void Load() {
        foreach (Entity entity in originals) {
            entity.RemoveSelf();
        }
        foreach (Entity entity in copies) {
            Engine.Scene.Add(entity);
            // For each touch switch added, every touch switch in the scene gets Finished cleared
            // and its icon rate set to 4 if activated or 0.1 if not.
            if (entity is TouchSwitch) {
                foreach (TouchSwitch touchSwitch in Scene.Entities.FindAll<TouchSwitch>()) {
                    touchSwitch.Switch.Finished = false;
                    touchSwitch.icon.Rate = touchSwitch.Switch.Activated ? 4f : 0.1f;
                }
            }
        }
        originals = copies;
        copies = new List<Entity>();
        foreach (Mod.SantasGifts25.SaveLoadHandlers.SaveLoadHandler entityHandler in Handlers) {
            copies.Add(entityHandler.Save());
        }
    }

    public override void Update() {
        base.Update();

        // Bobs the sprite, outline and bloom together by twice the sine value.
        bloom.Y = (outline.Y = (sprite.Y = sine.Value * 2f));
    }

    /// <summary>
    /// Unlike the base refill there is no dash or stamina check, so any touch triggers the reset
    /// and the zone flash; the respawn timer is set to 2.5.
    /// </summary>
    private void OnPlayer(Player player) {
        Audio.Play("event:/game/general/diamond_touch", Position);
        Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
        Collidable = false;
        Add(new Coroutine(RefillRoutine(player)));
        respawnTimer = 2.5f;
        Load();
        Area.Flash();
    }

    private IEnumerator RefillRoutine(Player player) {
        // Freezes for 0.05 seconds and waits one frame before shaking and hiding the sprites.
        Celeste.Freeze(0.05f);
        yield return null;
        level.Shake();
        sprite.Visible = (flash.Visible = false);
        // A one-use refill shows no outline because it removes itself at the end of this routine.
        if (!oneUse) {
            outline.Visible = true;
        }
        Depth = 8999;
        yield return 0.05f;

        // Shatter particles go out at right angles on each side of the player's direction of
        // motion.
        float angle = player.Speed.Angle();
        level.ParticlesFG.Emit(p_shatter, 5, Position, Vector2.One * 4f, angle - (float)Math.PI / 2f);
        level.ParticlesFG.Emit(p_shatter, 5, Position, Vector2.One * 4f, angle + (float)Math.PI / 2f);
        SlashFx.Burst(Position, angle);

        // The zone is a separate entity, so a one-use refill removes it explicitly along with
        // itself.
        if (oneUse) {
            Area.RemoveSelf();
            RemoveSelf();
        }
    }

    /// <summary>
    /// The zone is placed at the first node and sized to the second; if the second node lies left
    /// of or above the first, the width or height is negative.
    /// </summary>
    internal class CaptureZone : Entity {
        float width;
        float height;

        Vector2 Node1;
        Vector2 Node2;

        float flash;
        StRefill Parent;
        Color Color;

        public CaptureZone(StRefill parent, Vector2 node1, Vector2 node2, Color color) : base(node1) {
            width = node2.X - node1.X;
            height = node2.Y - node1.Y;

            Node1 = node1;
            Node2 = node2;
            Parent = parent;

            Collider = new Hitbox(width, height);

            flash = 0;
            Color = color;

            Depth = -10500;
        }

        /// <summary>
        /// Returns each entity of type T in the scene whose collider overlaps the zone, or an empty
        /// list when none do.
        /// </summary>
        public List<T> Capture<T>(Scene scene) where T : Entity {
            List<T> entities = new List<T>();
            foreach (T entity in scene.Entities.FindAll<T>()) {
                if (CollideCheck(entity)) {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        public override void Render() {
            base.Render();
            // Four tethers run from the refill's bobbing center to the top-left, top-right,
            // bottom-left and bottom-right corners of the rectangle.
            Draw.Line(Parent.Center + new Vector2(0, Parent.sine.Value), Node1, Color * 0.5f);
            Draw.Line(Parent.Center + new Vector2(0, Parent.sine.Value), Node1 + new Vector2(width, 0), Color * 0.5f);
            Draw.Line(Parent.Center + new Vector2(0, Parent.sine.Value), Node2 + new Vector2(-width, 0), Color * 0.5f);
            Draw.Line(Parent.Center + new Vector2(0, Parent.sine.Value), Node2, Color * 0.5f);
            Draw.HollowRect(Collider, Color * 0.75f);
            // The fill's alpha follows flash, which stays at 0 except just after a use.
            Draw.Rect(Collider, Color * flash);
        }

        public void Flash(){
            flash = 1f;
        }

        public override void Update() {
            base.Update();
            if (flash > 0f) {
                // Fades by 0.1 per frame, so a flash of 1 lasts 10 frames.
                flash = Calc.Approach(flash, 0f, 0.1f);
            }
        }
    }
}
