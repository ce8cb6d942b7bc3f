/*
 * Moves the player to another room, either on contact or, for input zones, when the player talks
 * to the zone through its talk component. Teleport ignores calls during a transition. For the
 * special ids "o" and "b" it first builds observatory or boss rooms from asset files, then records
 * the transition id and source room on the scene and starts the transition. The static helpers
 * turn a direction into a 16 px spawn offset and parse direction names.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Components;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked()]
public class RpgLoadingZone : RoguelikeEntity
{
	public enum TransitionDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	public string RoomId;

	public TransitionDirection EnterDirection;

	public string TransitionId;

	public bool Input;

	private readonly ParticleType BlinkParticles = new ParticleType()
	{
		SpeedMax = 15,
		SpeedMin = 12f,
		FadeMode = ParticleType.FadeModes.Late,
		ColorMode = ParticleType.ColorModes.Choose,
		Friction = 0.0f,
		Color = Color.SlateGray,
		Color2 = Color.LightSlateGray,
		LifeMax = 0.75f,
		LifeMin = 0.40f,
	};

    public RpgLoadingZone(Vector2 position, string roomId, TransitionDirection enterDirection, string transitionId, int width, int height, bool input = false)
        : base(position)
    {
        Collider = new Hitbox(width, height);
        RoomId = roomId;
        EnterDirection = enterDirection;
        TransitionId = transitionId;
        Input = input;

        if (Input)
        {
            Depth = 100;
            Sprite spinny = new Sprite(GFX.Game, "rpg/objects/observatory/");
            spinny.AddLoop("spinny", "spinny", 0.16f);
            spinny.Play("spinny");
            spinny.Position -= Vector2.One * 4;
            Add(spinny);
            // The sprite moves -4 and the entity +4, so the sprite stays put while the hitbox,
            // talk area and particle origin shift 4 px right and down.
            Position += Vector2.One * 4;
            RoguelikeTalkComponent roguelikeTalk = new RoguelikeTalkComponent(new Rectangle(0, 0, 8, 8), Vector2.One, OnTalk) { Active = true };
            Add(roguelikeTalk);
        }
    }

    public override void Update()
    {
        base.Update();
        // Input zones teleport only through OnTalk.
        if (Input) return;

        if (Player != null && CollideCheck(Player))
        {
            Teleport();
        }
    }

    private void OnTalk(RpgPlayer player)
    {
        Teleport();
        // Particles burst within 4 px of the centre of the 8x8 talk area.
        ParticlesBG.Emit(BlinkParticles, 6, Position + Vector2.One * 4, Vector2.One * 4);
    }

    private void Teleport()
    {
        // This stops a second transition from starting while the player keeps overlapping during
        // one.
        if (Scene.Transitioning) return;
        if (RoomId == "o")
        {
            // Example: with ObservatoryCount 2, "observatory_2" is added at (10000, 20000) and the
            // count becomes 3, so each observatory gets its own name and vertical slot.
            string roomName = $"observatory_{Scene.ObservatoryCount}";
            if (!Scene.Map.Rooms.ContainsKey(roomName))
            {
                string assetPath = "Assets/SSC2025/garrodex/new/observatory.oel";
                int offsetX = 10000;
                int offsetY = 10000 * Scene.ObservatoryCount;

                Scene.Map.AddRoom(assetPath, roomName, 2, offsetX, offsetY);

                RoomId = roomName;
                TransitionId = roomName;
                // In the current room's "entities" layer, this rewrites roomId on entities up to
                // and including the first one that also has transitionId, which gets the new room
                // name too.
                foreach (var rpgEntity in CurrentRoomData.EntityLayerData["entities"].EntityData)
				{
					if (rpgEntity.Attributes.ContainsKey("roomId"))
					{
						rpgEntity.Attributes["roomId"] = roomName;
						if (rpgEntity.Attributes.ContainsKey("transitionId"))
						{
							rpgEntity.Attributes["transitionId"] = roomName;
							break;
						}
					}
				}

                Scene.ObservatoryCount++;
            }
        }
        if (RoomId == "b")
        {
            // Boss rooms take ObservatoryCount into their name but do not advance it, and always
            // go at (-10000, -10000).
            string roomName = $"boss_{Scene.ObservatoryCount}";
            if (!Scene.Map.Rooms.ContainsKey(roomName))
            {
                string assetPath = "Assets/SSC2025/garrodex/new/boss.oel";
                int offsetX = -10000;
                int offsetY = -10000;

                RoomId = roomName;
                TransitionId = roomName;

                Scene.Map.AddRoom(assetPath, roomName, 2, offsetX, offsetY);
            }
		}
		// Set the pending transition data to be used during the next scene load.
		Scene.PendingTransitionId = TransitionId;
		// This is read before TransitionToRoom runs, while the map's current room is the one this
		// zone is in.
		Scene.SourceRoomId = Scene.Map.CurrentRoom;

		Scene.TransitionToRoom(RoomId, false);
    }

    /// <summary>
    /// Each direction gives 16 px opposite to its name (Up gives +16 y), and undefined enum values
    /// give zero.
    /// </summary>
    public static Vector2 GetSpawnOffset(TransitionDirection enterDirection)
    {
        return enterDirection switch
        {
            TransitionDirection.Up => new Vector2(0f, 16f),
            TransitionDirection.Down => new Vector2(0f, -16f),
            TransitionDirection.Left => new Vector2(16f, 0f),
            TransitionDirection.Right => new Vector2(-16f, 0f),
            _ => Vector2.Zero
        };
    }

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
