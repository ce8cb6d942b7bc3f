/*
 * Models a door on one edge of a room, in one of two modes fixed at construction. If the parent
 * room's door list for that edge is true at this door's index, the door is a barrier. A barrier
 * blocks nothing and is invisible until On is set; Update then restores a half-size hitbox and
 * fades in an animated sprite, and Render sprinkles it with particles. Otherwise the door stays a
 * full-size solid, and Render draws a closed-door texture, or its autumn variant when the scene's
 * Autumn flag is set.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked()]
public class RoomDoor : Solid
{
    public enum TransitionDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    private readonly TransitionDirection Direction;

    /// <summary>
    /// These hold the barrier hitbox size, halved along the transition axis for in-room doors.
    /// </summary>
    private float wWidth;

    private float hHeight;

    private readonly int Index;

    private readonly RoomData ParentRoom;

    private readonly Collider HitboxToLoad;

    public bool On;

    private readonly bool DoorInRoom;

    private readonly Sprite Sprite;

    /// <summary>
    /// Update eases this alpha toward OpacityTarget. Render sets the target from On, so a change of
    /// On starts fading one frame later.
    /// </summary>
    private float Opacity;

    private float OpacityTarget;

    /// <summary>
    /// 4.712389 is 3π/2 radians, which in y-down screen space sends particles upward. Each particle
    /// picks one of the two colors.
    /// </summary>
    private readonly ParticleType SpawningParticles = new ParticleType()
    {
        SpeedMax = 20,
        SpeedMin = 15f,
        Direction = 4.712389f,
        FadeMode = ParticleType.FadeModes.Late,
        ColorMode = ParticleType.ColorModes.Choose,
        Friction = 0.0f,
        Color = Calc.HexToColor("9d6ddb"),
        Color2 = Calc.HexToColor("b991f2"),
        LifeMax = 0.75f,
        LifeMin = 0.50f,
    };

    public RoomDoor(Vector2 position, float width, float height, TransitionDirection direction, int index, RoomData parentRoom)
        : base(position, width, height, true)
    {
        Position = position;
        Direction = direction;
        Index = index;
        ParentRoom = parentRoom;
        Depth = 999;

        wWidth = width;
        hHeight = height;

        DoorInRoom = IsDoorInRoom();
        if (DoorInRoom)
        {
            // Only one half of the door is kept: Up and Left keep the top or left half, while Down
            // and Right shift to the bottom or right half. Example: a 32x16 Down door at y=100
            // becomes 32x8 at y=108.
            switch (direction)
            {
                case TransitionDirection.Up:
                    hHeight /= 2f;
                    break;
                case TransitionDirection.Down:
                    hHeight /= 2f;
                    Position.Y += hHeight;
                    break;
                case TransitionDirection.Left:
                    wWidth /= 2f;
                    break;
                case TransitionDirection.Right:
                    wWidth /= 2f;
                    Position.X += wWidth;
                    break;
            }
        }

        // Barriers start with no collider, so they block nothing until On is set.
        if (DoorInRoom)
            Collider = null;
        HitboxToLoad = DoorInRoom ? new Hitbox(wWidth, hHeight) : new Hitbox(width, height);
        On = false;

        switch (direction)
        {
            case TransitionDirection.Up:
            case TransitionDirection.Down:
                Sprite = new Sprite(GFX.Game, "rpg/objects/door/spawned/");
                Sprite.AddLoop("idle", "barrierH", 0.08f);
                Sprite.Play("idle");

                if (direction == TransitionDirection.Up)
                    Sprite.Position.Y -= 4;
                else
                    Sprite.Position.Y -= 6;

                // Alpha starts at zero; for barriers, Render writes the faded color every frame.
                Sprite.Color = Color.White * 0f;
                Add(Sprite);
                break;
            case TransitionDirection.Left:
            case TransitionDirection.Right:
                Sprite = new Sprite(GFX.Game, "rpg/objects/door/spawned/");
                Sprite.AddLoop("idle", "barrierV", 0.08f);
                Sprite.Play("idle");

                Sprite.Color = Color.White * 0f;

                if (direction == TransitionDirection.Right)
                    Sprite.Position.X -= 8;

                Add(Sprite);
                break;
        }
    }

    /// <summary>
    /// This returns false for a missing parent room, an index outside the list or a false entry,
    /// and such doors use the closed-door mode.
    /// </summary>
    private bool IsDoorInRoom()
    {
        if (ParentRoom == null) return false;

        var doorList = Direction switch
        {
            TransitionDirection.Up => ParentRoom.NorthDoors,
            TransitionDirection.Down => ParentRoom.SouthDoors,
            TransitionDirection.Left => ParentRoom.WestDoors,
            TransitionDirection.Right => ParentRoom.EastDoors,
            _ => null
        };

        return doorList != null && Index >= 0 && Index < doorList.Count && doorList[Index];
    }

    public override void Update()
    {
        if (DoorInRoom)
        {
            Collider = On ? HitboxToLoad : null;
            // Alpha moves at most 4 per second, so a full fade takes 0.25 s.
            Opacity = Calc.Approach(Opacity, OpacityTarget, 4f * Engine.DeltaTime);
        }

        base.Update();
    }

	public override void Render()
	{
		if (DoorInRoom)
		{
            OpacityTarget = On ? 1f : 0f;
			Sprite.Color = Color.White * Opacity;
			// Every 0.2 s while On, this emits 6 particles scattered ±16 px along the door and ±2
			// px across it.
			if (On && base.Scene.OnInterval(0.2f))
			{
				RpgGameScene rpgGameScene = base.Scene as RpgGameScene;
				switch (Direction)
				{
					case TransitionDirection.Up:
						if (!(rpgGameScene == null))
						{
							rpgGameScene.ParticlesFG.Emit(SpawningParticles, 6, new Vector2(Position.X + 16f, Position.Y + 8f), new Vector2(16f, 2f));
						}
						break;
					case TransitionDirection.Down:
						if (!(rpgGameScene == null))
						{
							rpgGameScene.ParticlesFG.Emit(SpawningParticles, 6, new Vector2(Position.X + 16f, Position.Y), new Vector2(16f, 2f));
						}
						break;
					case TransitionDirection.Left:
						if (!(rpgGameScene == null))
						{
							rpgGameScene.ParticlesFG.Emit(SpawningParticles, 6, new Vector2(Position.X + 8f, Position.Y + 16f), new Vector2(2f, 16f));
						}
						break;
					case TransitionDirection.Right:
						if (!(rpgGameScene == null))
						{
							rpgGameScene.ParticlesFG.Emit(SpawningParticles, 6, new Vector2(Position.X, Position.Y + 16f), new Vector2(2f, 16f));
						}
						break;
				}
			}
		}
		else
		{
			// In closed mode, the "a" suffix picks the autumn texture. Every direction except Up
			// moves to depth -1100 and draws in front.
			string str = ((Scene as RpgGameScene).Autumn ? "a" : "");
			switch (Direction)
			{
				case TransitionDirection.Up:
					GFX.Game["rpg/objects/door/closed/doorbottom" + str].Draw(Position + new Vector2(-16f, 0f));
					break;
				case TransitionDirection.Down:
					GFX.Game["rpg/objects/door/closed/doorup" + str].Draw(Position + new Vector2(-16f, -16f));
					Depth = -1100;
					break;
				case TransitionDirection.Left:
					GFX.Game["rpg/objects/door/closed/doorright" + str].Draw(Position + new Vector2(0f, -16f));
					Depth = -1100;
					break;
				case TransitionDirection.Right:
					GFX.Game["rpg/objects/door/closed/doorleft" + str].Draw(Position + new Vector2(0f, -16f));
					Depth = -1100;
					break;
			}
		}
		base.Render();
	}

    /// <summary>
    /// Names must match exactly in lowercase; any other string, including null, gives Up.
    /// </summary>
    public static TransitionDirection ParseDirection(string direction)
    {
        return direction switch
        {
            "up" => TransitionDirection.Up,
            "down" => TransitionDirection.Down,
            "left" => TransitionDirection.Left,
            "right" => TransitionDirection.Right,
            _ => TransitionDirection.Up
        };
    }
}
