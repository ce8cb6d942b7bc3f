/*
 * Silver-berry variant whose carried state lives in the save-data flag hasLobbyPlat, so it can
 * follow the player between rooms and levels. Touching the berry sets the flag. While the flag is
 * set, Awake moves the berry to the player and removes another silver berry in the room.
 * Collection only goes through while the player is inside a LobbyPlatinumCollectTrigger. Static
 * hooks, added by Load and taken off by Unload, send a player who dies carrying it into a fresh
 * session of a fixed map with resetPlatinum set, and clear the flag on death.
 */
using Celeste.Mod.CollabUtils2.Entities;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using FMOD.Studio;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/LobbyPlatinum")]
[Tracked]
[RegisterStrawberry(false, true)]
public class LobbyPlatinum : SilverBerry
{
    private static bool flag;

    private static SantasGifts25ModuleSaveData SaveData
    {
        get
        {
            return SantasGifts25Module.SaveData;
        }
    }

    private EntityID id;

    private bool alwaysSpawn;

    public LobbyPlatinum(EntityData data, Vector2 offset, EntityID gid)
        : base(data, offset, gid)
    {
        alwaysSpawn = data.Bool("alwaysSpawn");
    }


    public static void Load()
    {
        On.Celeste.Player.Die += hook_Die;
        On.Celeste.Strawberry.OnCollect += hook_OnCollect;
    }


    public static void Unload()
    {
        On.Celeste.Player.Die -= hook_Die;
        On.Celeste.Strawberry.OnCollect -= hook_OnCollect;
    }

    private static PlayerDeadBody hook_Die(On.Celeste.Player.orig_Die orig, Player player, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats)
    {
        PlayerDeadBody db = orig(player, direction, evenIfInvincible, registerDeathInStats);
        // A null body means no death took place, so the save flag is kept as it is.
        if (db == null)
        {
            return db;
        }

        if (SaveData.hasLobbyPlat)
        {
            // Replaces the body's usual death action: a new session for the fixed map is built
            // with the resetPlatinum flag set and entered directly.
            db.DeathAction = () =>
            {
                new LevelExit(LevelExit.Mode.GoldenBerryRestart, db.SceneAs<Level>().Session);
                Session s = new(AreaData.Get("SSC2025/3-Hard/grog").ToKey(AreaMode.Normal));

                s.SetFlag("resetPlatinum", true);
                LevelEnter.Go(s, false);
            };
        }

        // Cleared only after the check above, so the restart action is set up only for a player
        // carrying the berry; the berry is then lost on any death that produces a body.
        SaveData.hasLobbyPlat = false;
        return db;
    }

    private static void hook_OnCollect(On.Celeste.Strawberry.orig_OnCollect orig, Strawberry self)
    {
        // Other berries always collect normally. A LobbyPlatinum collects only while the player
        // overlaps a collect trigger, and in that case it clears the save flag first.
        if (self is not LobbyPlatinum || self.Scene.Tracker.GetEntity<Player>().CollideCheck<LobbyPlatinumCollectTrigger>())
        {
            if (self is LobbyPlatinum)
            {
                SaveData.hasLobbyPlat = false;
            }

            orig(self);
        }

    }

    public override void Awake(Scene scene)
    {
        var player = scene.Tracker.GetEntity<Player>();
        SceneAs<Level>().Session.SetFlag("lobbyPlat", SaveData.hasLobbyPlat);

        var silverBerriesInScene = Scene.Entities.OfType<SilverBerry>();

        // While the berry is carried, it moves to the player, and the first silver berry that is
        // not a LobbyPlatinum is removed. When not carried and alwaysSpawn is off, this berry
        // removes itself.
        if (silverBerriesInScene != null && silverBerriesInScene.Any() && SaveData.hasLobbyPlat)
        {
            Position = player.Position;
            silverBerriesInScene.Where(b => b is not LobbyPlatinum).FirstOrDefault()?.RemoveSelf();
        }
        else if (!alwaysSpawn && !SaveData.hasLobbyPlat)  //don't spawn if flag isn't true
        {
            RemoveSelf();
        }
        else if (SaveData.hasLobbyPlat)
        {
            Position = player.Position;
        }

        base.Awake(scene);

        
        // Swaps the base berry's sprite, read by field name through DynamicData, for the platinum
        // sprite, then stores the new sprite under the same name so later reads of that field
        // return it.
        var dynamicData = DynamicData.For(this);
        Remove(dynamicData.Get<Sprite>("sprite"));

        var sprite = GFX.SpriteBank.Create("SSC2025_platinumberry");
        Add(sprite);
        sprite.Play("idle");

        dynamicData.Set("sprite", sprite);

        var pc = Components.components.OfType<PlayerCollider>().FirstOrDefault();

        if (pc != null)
        {
            // Runs the normal touch handling and then sets the save flag, which later Awakes read
            // to bring the berry along.
            pc.OnCollide = delegate (Player p)
            {
                OnPlayer(p);
                SaveData.hasLobbyPlat = true;
            };
        }
    }

    public override void Update()
    {
        // Only the components update here, not the base berry update. The rest runs every 0.08 s,
        // and only while something is following the berry.
        Components.Update();

        if (Follower.Leader == null || !Scene.OnInterval(0.08f))
        {
            return;
        }

        ParticleType type = ((!isGhostBerry) ? (Golden ? Strawberry.P_GoldGlow : (Moon ? Strawberry.P_MoonGlow : Strawberry.P_Glow)) : Strawberry.P_GhostGlow);
        SceneAs<Level>().ParticlesFG.Emit(type, Position + Calc.Range(Calc.Random, -Vector2.One * 6f, Vector2.One * 6f));

        if (Scene.Tracker.GetEntity<Player>().CollideCheck<LobbyPlatinumCollectTrigger>())
        {
            SaveData.hasLobbyPlat = false;
        }

        // This goes through hook_OnCollect, so it is attempted on every such interval but only
        // collects while the player stands in a collect trigger.
        base.OnCollect();
    }
}

/// <summary>
/// Marker trigger with no behavior of its own; the player overlapping it is what allows a
/// LobbyPlatinum to be collected.
/// </summary>
[CustomEntity("SantasGifts25/LobbyPlatinumCollectTrigger")]
[Tracked]
public class LobbyPlatinumCollectTrigger(EntityData data, Vector2 offset) : Trigger(data, offset)
{
    
}
