/*
 * Base actor for the RPG scene. Each property forwards to the current RpgGameScene, and
 * CurrentRoomData looks up the map's current room in its room table by key.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class RoguelikeActor : Actor
{
    public RoguelikeActor(Vector2 position)
        : base(position)
    {
    }

    /// <summary>
    /// This is null outside an RpgGameScene, so every forwarding property below then throws.
    /// </summary>
    protected RpgGameScene Scene => base.Scene as RpgGameScene;

    public RpgPlayer Player => Scene.Player;

    public ParticleSystem Particles => Scene.Particles;

    public ParticleSystem ParticlesBG => Scene.ParticlesBG;

    public ParticleSystem ParticlesFG => Scene.ParticlesFG;

    public ParticleSystem ParticlesHUD => Scene.ParticlesHUD;

    public Tracker Tracker => Scene.Tracker;

    public RoomData CurrentRoomData => Scene.Map.Rooms[Scene.Map.CurrentRoom];
}
