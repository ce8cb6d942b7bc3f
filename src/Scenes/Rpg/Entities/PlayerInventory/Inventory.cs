/*
 * Holds the player's passive items in two fixed arrays, six regular slots and two extended slots,
 * and turns them into the player's current stats. Adding or replacing an item writes a slot and
 * then runs RecalculateStats at once. RecalculateStats resets the stats and lets each item reapply
 * its changes, regular slots first and then extended slots. Update passes the per-frame tick only
 * to the six regular slots.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;

public class Inventory(RpgPlayer player)
{
    private RpgPlayer Player = player;

    public PassiveItem[] PassiveItems = new PassiveItem[6];
    public PassiveItem[] ExtendedPassiveItems = new PassiveItem[2];

    /// <summary>
    /// The index must be 0 to 5, and any item already in that slot is overwritten.
    /// </summary>
    public void AddItem(PassiveItem item, int index)
    {
        PassiveItems[index] = item;
        RecalculateStats();
    }

    public void ReplaceItem(PassiveItem newItem, int index)
    {
        PassiveItems[index] = newItem;
        RecalculateStats();
    }

    public PassiveItem GetItem(int index)
    {
        return PassiveItems[index];
    }

    public void Update()
    {
        foreach (var item in PassiveItems)
        {
            item?.Update();
        }
    }
    
    public void RecalculateStats()
    {
        var stats = Player.PlayerStats;
        
        // The old maximums are saved before the reset so the change can be measured afterwards.
        float maxMana = stats.MaxMana;
        var maxHealth = stats.MaxHealth;

        stats.ResetStats();
        
        foreach (var item in PassiveItems)
        {
            item?.ApplyStatChanges(stats);
        }

        foreach (var item in ExtendedPassiveItems)
        {
            item?.ApplyStatChanges(stats);
        }
        
        float maxHealthDifference = stats.MaxHealth - maxHealth;
        float maxManaDifference = stats.MaxMana - maxMana;
        
        // Only a rise in a maximum is granted as current health or mana, and a drop is handled by
        // the clamp below. Example: max health going from 3 to 4 with health 2 gives health 3.
        stats.Health += maxHealthDifference > 0 ? (int)maxHealthDifference : 0;
        stats.Mana += maxManaDifference > 0 ? (int)maxManaDifference : 0;
        
        stats.Health = Math.Clamp(stats.Health, 0, stats.MaxHealth);
        stats.Mana = Math.Clamp(stats.Mana, 0, stats.MaxMana);

        if (stats.MaxHealth == 0)
        {
            Player.TakeDamage(0, Vector2.Zero, 40);
        }

    }
}
