/*
 * Each handler holds one level entity's EntityData and placement offset, and every Save call
 * builds a fresh entity of its target type from them. The non-generic base lets handlers for
 * different entity types sit together and be called through the same Entity-returning Save. The
 * generic layer narrows Save and ctor to the concrete types through covariant return overrides. An
 * instance made with the parameterless constructor has no data, but its ctor method can produce a
 * configured handler of the same kind for any data and offset.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using System;

namespace Celeste.Mod.SantasGifts25.SaveLoadHandlers
{
    /// <summary>
    /// Type-erased base, so handlers for unrelated entity types can be stored and used through one
    /// type.
    /// </summary>
    internal abstract class SaveLoadHandler
    {
        /// <summary>
        /// Map data the entity is rebuilt from on each Save; set by the generic constructor.
        /// </summary>
        public EntityData Data;
        /// <summary>
        /// Placement offset passed unchanged to every entity constructor.
        /// </summary>
        public Vector2 Offset;
        /// <summary>
        /// Returns a newly constructed entity each call, not a stored one, so two calls yield two
        /// independent entities.
        /// </summary>
        public abstract Entity Save();
    }

    /// <summary>
    /// Ties a handler to one entity type T, so callers holding the generic type get T back from
    /// Save without a cast.
    /// </summary>
    abstract class SaveLoadHandler<T> : SaveLoadHandler where T : Entity
    {
        /// <summary>
        /// Covariant override: still satisfies the base Entity-returning Save while exposing T.
        /// </summary>
        public abstract override T Save();
        /// <summary>
        /// Factory method: lets a data-less instance create a handler bound to the given data and
        /// offset, each subclass returning its own type.
        /// </summary>
        public abstract SaveLoadHandler<T> ctor(EntityData data, Vector2 offset);

        /// <summary>
        /// Leaves Data and Offset unset; such an instance is only useful for calling ctor.
        /// </summary>
        public SaveLoadHandler() { }

        public SaveLoadHandler(EntityData data, Vector2 offset)
        {
            Data = data;
            Offset = offset;
        }
    }

    /// <summary>
    /// Concrete handlers all follow one pattern: constructors forward to the base, ctor returns a
    /// new handler of the same class, and Save passes Data and Offset to the entity's (EntityData,
    /// Vector2) constructor.
    /// </summary>
    class SL_MoveBlock : SaveLoadHandler<MoveBlock>
    {
        public SL_MoveBlock() : base() { }
        public SL_MoveBlock(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_MoveBlock ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override MoveBlock Save() => new MoveBlock(Data, Offset);
    }

    /// <summary>
    /// Target type comes from the FrostHelper mod, so this handler depends on that mod's assembly
    /// being loaded.
    /// </summary>
    class SL_SwapBlock : SaveLoadHandler<FrostHelper.ToggleSwapBlock>
    {
        public SL_SwapBlock() : base() { }
        public SL_SwapBlock(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_SwapBlock ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override FrostHelper.ToggleSwapBlock Save() => new FrostHelper.ToggleSwapBlock(Data, Offset);
    }

    class SL_ZipMover : SaveLoadHandler<ZipMover>
    {
        public SL_ZipMover() : base() { }
        public SL_ZipMover(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_ZipMover ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override ZipMover Save() => new ZipMover(Data, Offset);
    }

    class SL_TouchSwitch : SaveLoadHandler<TouchSwitch>
    {
        public SL_TouchSwitch() : base() { }
        public SL_TouchSwitch(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_TouchSwitch ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override TouchSwitch Save() => new TouchSwitch(Data, Offset);
    }

    class SL_SwitchGate : SaveLoadHandler<SwitchGate>
    {
        public SL_SwitchGate() : base() { }
        public SL_SwitchGate(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_SwitchGate ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override SwitchGate Save() => new SwitchGate(Data, Offset);
    }

    /// <summary>
    /// Targets a MaxHelpingHand entity, as do several handlers below; their Save calls follow the
    /// same two-argument pattern.
    /// </summary>
    class SL_FlagTouchSwitch : SaveLoadHandler<MaxHelpingHand.Entities.FlagTouchSwitch>
    {
        public SL_FlagTouchSwitch() : base() { }
        public SL_FlagTouchSwitch(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_FlagTouchSwitch ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override MaxHelpingHand.Entities.FlagTouchSwitch Save()
            => new MaxHelpingHand.Entities.FlagTouchSwitch(Data, Offset);
    }

    class SL_FlagSwitchGate : SaveLoadHandler<MaxHelpingHand.Entities.FlagSwitchGate>
    {
        public SL_FlagSwitchGate() : base() { }
        public SL_FlagSwitchGate(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_FlagSwitchGate ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override MaxHelpingHand.Entities.FlagSwitchGate Save() => new(Data, Offset);
    }

    class SL_FlagDecal : SaveLoadHandler<MaxHelpingHand.Entities.FlagDecal>
    {
        public SL_FlagDecal() : base() { }
        public SL_FlagDecal(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_FlagDecal ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override MaxHelpingHand.Entities.FlagDecal Save() => new(Data, Offset);
    }

    /// <summary>
    /// Target type comes from JackalHelper.
    /// </summary>
    class SL_StopwatchRefill : SaveLoadHandler<JackalHelper.Entities.StopwatchRefill>
    {
        public SL_StopwatchRefill() : base() { }
        public SL_StopwatchRefill(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_StopwatchRefill ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override JackalHelper.Entities.StopwatchRefill Save() => new(Data, Offset);
    }

    /// <summary>
    /// Target type comes from VortexHelper.
    /// </summary>
    class SL_AttachedJumpThru : SaveLoadHandler<VortexHelper.Entities.AttachedJumpThru>
    {
        public SL_AttachedJumpThru() : base() { }
        public SL_AttachedJumpThru(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_AttachedJumpThru ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override VortexHelper.Entities.AttachedJumpThru Save() => new(Data, Offset);
    }

    class SL_AttachedSidewaysJumpThru : SaveLoadHandler<MaxHelpingHand.Entities.AttachedSidewaysJumpThru>
    {
        public SL_AttachedSidewaysJumpThru() : base() { }
        public SL_AttachedSidewaysJumpThru(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_AttachedSidewaysJumpThru ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override MaxHelpingHand.Entities.AttachedSidewaysJumpThru Save() => new(Data, Offset);
    }

    /// <summary>
    /// Unlike the handlers above, the Spring constructor also needs an orientation, read here from
    /// the data.
    /// </summary>
    class SL_Spring : SaveLoadHandler<Spring>
    {
        public SL_Spring() : base() { }
        public SL_Spring(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_Spring ctor(EntityData data, Vector2 offset) => new(data, offset);
        /// <summary>
        /// Reads the "dir" attribute as a Spring.Orientations value, defaulting to Floor when it is
        /// absent.
        /// </summary>
        public override Spring Save() => new(Data, Offset, Data.Enum("dir", Spring.Orientations.Floor));
    }

    class SL_GroupedTriggerSpikes : SaveLoadHandler<MaxHelpingHand.Entities.GroupedTriggerSpikes>
    {
        public SL_GroupedTriggerSpikes() : base() { }
        public SL_GroupedTriggerSpikes(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_GroupedTriggerSpikes ctor(EntityData data, Vector2 offset) => new(data, offset);
        /// <summary>
        /// Orientation comes from "dir", defaulting to Up when the attribute is missing.
        /// </summary>
        public override MaxHelpingHand.Entities.GroupedTriggerSpikes Save()
            => new(Data, Offset, Data.Enum("dir", MaxHelpingHand.Entities.GroupedTriggerSpikes.Directions.Up));
    }

    class SL_Spikes : SaveLoadHandler<Spikes>
    {
        public SL_Spikes() : base() { }
        public SL_Spikes(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_Spikes ctor(EntityData data, Vector2 offset) => new(data, offset);
        /// <summary>
        /// Same "dir" lookup as the other spike handler, defaulting to Directions.Up.
        /// </summary>
        public override Spikes Save()
            => new(Data, Offset, Data.Enum("dir",Spikes.Directions.Up));
    }

    /// <summary>
    /// Target type comes from CommunalHelper; built with the plain two-argument constructor.
    /// </summary>
    class SL_ConnectedZipMover : SaveLoadHandler<CommunalHelper.Entities.ConnectedZipMover>
    {
        public SL_ConnectedZipMover() : base() { }
        public SL_ConnectedZipMover(EntityData data, Vector2 offset) : base(data, offset) { Data = data; }
        public override SL_ConnectedZipMover ctor(EntityData data, Vector2 offset) => new(data, offset);
        public override CommunalHelper.Entities.ConnectedZipMover Save() => new(Data, Offset);
    }
}
