/*
 * Base for a stat modifier owned by a player. The constructor stores the owner and the display
 * text and fetches the sprite once; subclasses adjust a Stats value in ApplyStats.
 */
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;

public abstract class Constellation
{
    public RpgPlayer ConstellationPlayer;
    public string Name;
    public string Description;
    public string Description2;
    public MTexture Sprite;
    protected abstract MTexture GetSprite();

    public Constellation(RpgPlayer player, string name, string description, string description2)
    {
        ConstellationPlayer = player;
        Name = name;
        Description = description;
        Description2 = description2;
        Sprite = GetSprite();
    }
    
    public abstract void ApplyStats(RpgPlayer.Stats stats);
}
