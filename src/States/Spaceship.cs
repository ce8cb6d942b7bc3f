/*
 * Adds a custom Player state in which the player is hidden and drawn as a ship that thrusts toward
 * the aim direction while Grab is held. Load registers the state and hooks Player.Die. Begin
 * attaches a ShipStats component and adds a RenderShip to the level; Update eases the player's
 * speed toward the aim; End restores the player and removes both. The static stats field carries
 * the current ShipStats from Begin through Update to End.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.States;

public static class Spaceship {
	
	public static int SpaceshipState { get; private set; } = -1;
	private static void AddCustomState(Player player) {
		// AddState returns the index of the new state, kept here so other code can switch to it.
		SpaceshipState = player.AddState("Spaceship", Update, Coroutine, Begin, End);
	}
	
	internal static void Load() {
		Everest.Events.Player.OnRegisterStates += AddCustomState;
		RenderShip.Load();
	}


	internal static void Unload() { 
		RenderShip.Unload();
	}

	public static ShipStats stats;
	public static float topSpeed = 350f;
	public static float accelTime = 2.5f;
	public static float decelTime = 4.5f;
	public static string sprite = "welvitia_spaceship";

	public class RenderShip : Entity {
		public Sprite sprite;
		private readonly Player player;
		/// <summary>
		/// Shared by all ships: the constructor clears it, and any successful death sets it. Once
		/// it is set, Update hides the sprite, follows the dead body, and removes the ship once the
		/// body has a deathEffect.
		/// </summary>
		private static PlayerDeadBody deadSpace;

		public RenderShip(Player player, string spritePath) : base(player.Position) {
			Tag = Tags.PauseUpdate;
			this.player = player;
			deadSpace = null;
			Add(sprite = GFX.SpriteBank.Create(spritePath));
			sprite.Play("nothrust");
			sprite.CenterOrigin();
			// Player.Position is at the feet, so moving the sprite up by half the player's height
			// centres it on the body.
			sprite.Position -= new Vector2(0, player.Height) / 2;
		}

		public  static void Load() {
			On.Celeste.Player.Die += DieInSpace;
		}

		public static void Unload() {
			On.Celeste.Player.Die -= DieInSpace;
		}

		private static PlayerDeadBody DieInSpace(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool ifInvincible, bool regDeath) {
			PlayerDeadBody result = orig(self, direction, ifInvincible, regDeath);
			if(result is not null) deadSpace = result;
			return result;
		}

		public override void Update() {
			base.Update();
			if(player is not null) 
				Position = player.Position;
			if (deadSpace is not null) {
				sprite.Visible = false;
				if(deadSpace.deathEffect is not null)
					RemoveSelf();
				Position = deadSpace.Position;
				
			}
		}

		public void SpriteDir(Vector2 dir) {
			if(dir == Vector2.Zero)
				dir = player.lastAim;
			// Adds a quarter turn so that aiming straight up, (0,-1), gives a rotation of zero:
			// atan2(-1,0) = -π/2, plus π/2.
			sprite.Rotation = Calc.Angle(dir) + MathHelper.PiOver2;
		}
	}
	
	public class ShipStats: Component {
		public RenderShip ship;
		public float topSpeed = 350f;
		public float accelTime = 2.5f;
		public float decelTime = 4.5f;
		public float accel = 1000f;
		public float decel = 1000f;
		/// <summary>
		/// Last non-zero aim; it is used as the heading while the stick is neutral.
		/// </summary>
		public Vector2 nullPoint = new Vector2(0, -1);
		
		public ShipStats() : base(true, false) {
		}
	}
	
	public static int Update(this Player player) {
		// Uses the component on the player if there is one, otherwise the stats left by Begin.
		stats = player.Components.Get<ShipStats>() ?? stats;
		if (player is null || stats is null) return 0;
		Vector2 aim = Input.Aim.Value;
		if (aim != Vector2.Zero) {
			stats.nullPoint = aim;
			stats.ship.SpriteDir(Input.Aim.Value);
		}
		else aim = stats.nullPoint;
		
		// During a cutscene the heading is still recorded, but thrust is skipped.
		if ((player.Scene as Level).InCutscene) return player.StateMachine.State;
		

		if (Input.Grab.Pressed) {
			stats.ship.sprite.Play("start");
		}
		if (Input.GrabCheck) {
			// The target velocity is the aim scaled by the static topSpeed. Begin sets accel to
			// 350/2.5 = 140 per second, so going from rest to 350 takes 2.5 seconds.
			var applyVector = Vector2.Multiply(new Vector2(topSpeed, topSpeed), aim);
			player.Speed.X = Calc.Approach(player.Speed.X, applyVector.X, stats.accel * Engine.DeltaTime);
			player.Speed.Y = Calc.Approach(player.Speed.Y, applyVector.Y, stats.accel * Engine.DeltaTime);
		}
		if (Input.Grab.Released) {
			stats.ship.sprite.Play("nothrust");
		}
		return player.StateMachine.State;
    }

    public static IEnumerator Coroutine(this Player player) {
	    yield return null;
	}
    
	public static void Begin(this Player player) {
		// Assumes the current scene is a Level; the ship entity is added to it.
		Level level = Engine.Scene as Level;
		if (player is null) return;
		player.Sprite.Visible = false;
		player.Hair.Visible = false;
		player.Speed = Vector2.Zero;
		player.Add(stats = new ShipStats());
		stats.decel = topSpeed / decelTime;
		stats.accel = topSpeed / accelTime;
	
		level.Add(stats.ship = new RenderShip(player, sprite));
	}

	public static void End(this Player player) {
		// Outside a Level, End returns without restoring the sprite or removing the ship.
		if (Engine.Scene is not Level) return;
		if (player is null) return;
		player.Sprite.Visible = true;
		player.Hair.Visible = true;
		stats.ship?.RemoveSelf();
		player.Components.Remove(stats);
		stats = null;
	}
	
}
