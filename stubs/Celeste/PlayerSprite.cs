// Stand-in for the game's PlayerSprite: the player's Sprite for a sprite mode (animations from the sprite bank, blank frames).
using System.Collections.Generic;
using Monocle;

namespace Celeste;

public class PlayerSprite : Sprite {
    /// <summary>Sprite bank ids whose frames carry hair/carry metadata.</summary>
    public static readonly HashSet<string> FramesMetadata = new();

    public PlayerSpriteMode Mode { get; private set; }
    public int HairCount = 4;
    public float CarryYOffset;

    public PlayerSprite(PlayerSpriteMode mode) : base(GFX.Game, "") {
        Mode = mode;
        GFX.SpriteBank.CreateOn(this, SpriteID(mode));
    }

    public static string SpriteID(PlayerSpriteMode mode) => mode switch {
        PlayerSpriteMode.MadelineNoBackpack => "player_no_backpack",
        PlayerSpriteMode.Badeline => "badeline",
        PlayerSpriteMode.MadelineAsBadeline => "player_badeline",
        PlayerSpriteMode.Playback => "player_playback",
        _ => "player",
    };

    public bool HasHair = true;

    /// <summary>Registers a sprite bank id as one whose frames carry player metadata.</summary>
    public static void CreateFramesMetadata(string sprite) => FramesMetadata.Add(sprite);

    public override void Render() => On.Celeste.PlayerSprite.RenderHooks.Invoke(this);
    public void orig_Render() => base.Render();
}

public enum PlayerSpriteMode { Madeline, MadelineNoBackpack, Badeline, MadelineSoH, MadelineAsBadeline, Playback }
