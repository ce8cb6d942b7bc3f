// Stand-in for the MaxHelpingHand mod's flag switches, flag gate, flag decal, sideways jumpthru and grouped trigger spikes.
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.MaxHelpingHand.Entities;

/// <summary>A touch switch that sets its session flag when the player touches it.</summary>
[CustomEntity("MaxHelpingHand/FlagTouchSwitch")]
public class FlagTouchSwitch : Entity {
    public string Flag;

    public FlagTouchSwitch(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Flag = data.Attr("flag");
        Collider = new Hitbox(16f, 16f, -8f, -8f);
    }

    public override void Update() {
        base.Update();
        if (CollideCheck<Player>()) SceneAs<Level>()?.Session.SetFlag(Flag, true);
    }
}

/// <summary>A solid gate that moves to its node once its session flag is set.</summary>
[CustomEntity("MaxHelpingHand/FlagSwitchGate")]
public class FlagSwitchGate : Solid {
    public string Flag;
    public Vector2 Start, Target;

    public FlagSwitchGate(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
        Flag = data.Attr("flag");
        Start = Position;
        Target = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
    }

    public override void Update() {
        base.Update();
        if (Position != Target && SceneAs<Level>()?.Session.GetFlag(Flag) == true)
            MoveTo(Calc.Approach(ExactPosition, Target, 120f * Engine.DeltaTime));
    }
}

/// <summary>A decal shown only while its session flag is set (or unset when inverted).</summary>
[CustomEntity("MaxHelpingHand/FlagDecal")]
public class FlagDecal : Entity {
    public string Flag, Texture;
    public bool Inverted;

    public FlagDecal(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Flag = data.Attr("flag");
        Texture = data.Attr("decalPath");
        Inverted = data.Bool("inverted");
    }

    public override void Update() {
        base.Update();
        if (SceneAs<Level>() is Level level) Visible = level.Session.GetFlag(Flag) != Inverted;
    }
}

/// <summary>A jumpthru standing on a wall, as tall as placed; "left" says which side it faces.</summary>
[CustomEntity("MaxHelpingHand/AttachedSidewaysJumpThru")]
public class AttachedSidewaysJumpThru : Entity {
    public bool AllowLeftToRight;

    public AttachedSidewaysJumpThru(EntityData data, Vector2 offset) : base(data.Position + offset) {
        AllowLeftToRight = data.Bool("left");
        Collider = new Hitbox(3f, data.Height, AllowLeftToRight ? 5f : 0f, 0f);
    }
}

/// <summary>Spikes of a group that share one direction.</summary>
[CustomEntity("MaxHelpingHand/GroupedTriggerSpikesUp = LoadUp", "MaxHelpingHand/GroupedTriggerSpikesDown = LoadDown",
    "MaxHelpingHand/GroupedTriggerSpikesLeft = LoadLeft", "MaxHelpingHand/GroupedTriggerSpikesRight = LoadRight")]
public class GroupedTriggerSpikes : Entity {
    public enum Directions { Up, Down, Left, Right }

    private Directions direction;

    public GroupedTriggerSpikes(EntityData data, Vector2 offset, Directions dir) : base(data.Position + offset) {
        direction = dir;
        Collider = dir switch {
            Directions.Up => new Hitbox(data.Width, 3f, 0f, -3f),
            Directions.Down => new Hitbox(data.Width, 3f),
            Directions.Left => new Hitbox(3f, data.Height, -3f, 0f),
            _ => new Hitbox(3f, data.Height),
        };
    }

    public static Entity LoadUp(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Up);
    public static Entity LoadDown(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Down);
    public static Entity LoadLeft(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Left);
    public static Entity LoadRight(Level level, LevelData levelData, Vector2 offset, EntityData data) => new GroupedTriggerSpikes(data, offset, Directions.Right);
}
