/*
 * A tracked marker that, on its first SpawnItem call, spawns an ItemSpawn holding a random passive
 * item the player does not yet own. SpawnItem first filters the ItemTypes table through
 * PlayerHasItem. PlayerHasItem builds a throwaway item and compares runtime types against both
 * inventory arrays. ChooseWeightedRandom then picks among the remaining keys by rarity, and
 * CreateItemByType builds the chosen item. HasSpawned is set before the other checks, so a point
 * that finds no inventory or no remaining item never tries again.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked(false)]
public class ItemSpawnPoint : RoguelikeEntity
{
    private string ItemType;
    private bool HasSpawned;

    /// <summary>
    /// Weights are relative: Common 1, Uncommon 0.75, Rare 0.5. With all 14 available the total is
    /// 7 + 3 + 1.5 = 11.5, so each rare item has 0.5 / 11.5, about a 4.3% chance.
    /// </summary>
    private static readonly (string Type, float Weight)[] ItemTypes =
    {
        ("heart", Rare),
        ("map", Rare),
        ("tail", Rare),
        ("blink", Uncommon),
        ("prism", Uncommon),
        ("sauce", Uncommon),
        ("lancer", Uncommon),
        ("luxor", Common),
        ("bounce", Common),
        ("planet", Common),
        ("sob", Common),
        ("mauve", Common),
        ("memleak", Common),
        ("routing", Common),
    };

    private const float DebugUltraCommon = 100f;
    private const float Common = 1f;
    private const float Uncommon = 3 / 4f;
    private const float Rare = 1 / 2f;

    /// <summary>
    /// Each key builds a new item bound to the current Player, and an unknown key yields null.
    /// </summary>
    private PassiveItem CreateItemByType(string type)
    {
        return type switch
        {
            "blink" => new BlinkItem(Player),
            "mauve" => new MauveSmoothie(Player),
            "tail" => new TailItem(Player),
            "map" => new MapItem(Player),
            "routing" => new RoutingListStar(Player),
            "heart" => new CrystalHeartItem(Player),
            "bounce" => new BounceSpikeItem(Player),
            "sauce" => new SauceItem(Player),
            "luxor" => new TestItem(Player),
            "lancer" => new LancerItem(Player),
            "planet" => new PlanetItem(Player),
            "prism" => new PrismItem(Player),
            "memleak" => new MemoryLeakItem(Player),
            "sob" => new SobItem(Player),
            _ => null
        };
    }

    private readonly ParticleType BlinkParticles = new()
    {
        SpeedMax = 15f,
        SpeedMin = 12f,
        DirectionRange = 30 * Calc.DegToRad,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Blink,
        Friction = 0f,
        Color = Color.White,
        LifeMax = 0.75f,
        LifeMin = 0.4f
    };

    public ItemSpawnPoint(Vector2 position) : base(position)
    {
    }

    public void SpawnItem()
    {
        if (HasSpawned) return;

        HasSpawned = true;

        // CreateItemByType needs the player, and PlayerHasItem reads both inventory arrays, so
        // nothing proceeds without them.
        if (Player?.Inventory == null) return;

        var available = new List<(string Type, float Weight)>();
        foreach (var item in ItemTypes)
        {
            if (!PlayerHasItem(item.Type))
                available.Add(item);
        }

        if (available.Count == 0)
        {
            Logger.Log(LogLevel.Info, "DEBUG", "Player owns all items, not spawning");
            return;
        }

        ItemType = ChooseWeightedRandom(available.ToArray());

        var newItem = CreateItemByType(ItemType);
        if (newItem != null)
        {
            Particles.Emit(BlinkParticles, 6, Position, Vector2.One * 8f);
            Scene.Add(new ItemSpawn(Position, newItem));
        }
    }

    private bool PlayerHasItem(string itemType)
    {
        var typeToBeThere = CreateItemByType(itemType);
        // An unknown key counts as not owned, but it then builds no item, so nothing spawns for
        // it.
        if (typeToBeThere == null) return false;

        foreach (var item in Player.Inventory.PassiveItems)
        {
            // Matching is by exact runtime type, so two instances of the same item class count as
            // the same item.
            if (item != null && item.GetType() == typeToBeThere.GetType())
                return true;
        }

        foreach (var item in Player.Inventory.ExtendedPassiveItems)
        {
            if (item != null && item.GetType() == typeToBeThere.GetType())
                return true;
        }

        return false;
    }

    private static string ChooseWeightedRandom((string Type, float Weight)[] items)
    {
        var totalWeight = 0f;
        foreach (var item in items)
        {
            totalWeight += item.Weight;
        }

        // Picks a point in [0, totalWeight) and walks the running sum. With weights [0.5, 0.75, 1]
        // (total 2.25), a roll of 1.0 passes 0.5 and stops at 1.25, which selects the second
        // entry.
        var randValue = Calc.NextFloat(Calc.Random, totalWeight);

        var currentWeight = 0f;
        foreach (var item in items)
        {
            currentWeight += item.Weight;
            if (randValue <= currentWeight)
            {
                return item.Type;
            }
        }

        // Fallback for a roll that float rounding leaves just above the final running sum.
        return items[^1].Type;
    }
}
