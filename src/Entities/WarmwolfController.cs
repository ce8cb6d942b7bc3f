/*
 * Lets a straight-down dash, made while a session flag is set, spawn a short-lived area at the
 * player. The area follows the player, plays a warmwolf animation, and breaks CrumbleWallOnRumble
 * entities within a radius. The controller only listens for dashes and checks the flag at dash
 * time. Each RumbleArea then tracks the player itself and removes itself after one second.
 */
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/WarmwolfController")]
public class WarmwolfController : Entity {
	private readonly float Radius;
	private readonly string FlagName;

	public WarmwolfController(EntityData data, Vector2 offset) : base(data.Position + offset) {
		Radius = data.Float("radius", 48f);
		FlagName = data.Attr("flagName", "SSC2025_mappernamenospoilersherexdxdxdlmaoxdxdxdxdyouthought_nospoilersforthemapeitheridcaboutsscownedasfstopreadingiknowyourasshadtoscrolltoseethisorcopyandpastesomewhereelsegetout");
		Add(new DashListener {
			OnDash = (dir) => {
				// Only a purely downward dash counts; diagonal down dashes have a nonzero X and
				// are ignored.
				if(dir.Y > 0 && dir.X == 0) {
					CreateRumbleAreaOnPlayer();
				}
			}
		});
	}

	private void CreateRumbleAreaOnPlayer() {
		Level level = Scene as Level;
		if(level == null) return;

		Player player = Scene.Tracker.GetEntity<Player>();
		if(player == null) return;

		// The flag is read at dash time, so clearing it later does not stop areas already spawned.
		if(level.Session.GetFlag(FlagName)) {
			Scene.Add(new RumbleArea(player.Center, Radius));
		}
	}

	private class RumbleArea : Entity {
		float Timer = 1f;
		readonly float TheOtherRadiusWithAbsolutelyNoVariableNamingConflicts;
		readonly Sprite WarmWolfAnim;

		public RumbleArea(Vector2 position, float radius) : base(position) {
			Depth = -100001;
			TheOtherRadiusWithAbsolutelyNoVariableNamingConflicts = radius;
			WarmWolfAnim = new Sprite(GFX.Game, "SSC2025/thysirslime/");
			WarmWolfAnim.Add("warmwolf", "warmwolf", 0.04f);
			WarmWolfAnim.Play("warmwolf", false, false);
			WarmWolfAnim.Position -= new Vector2(16, 32);
			Add(WarmWolfAnim);
		}

		public override void Update() {
			base.Update();
			Player player = Scene.Tracker.GetEntity<Player>();
			if(player == null) return;
			// Recentred on the player every update, so the area moves with them during its
			// one-second life.
			Center = player.Center;

			Timer -= Engine.DeltaTime;
			if(Timer <= 0f) {
				RemoveSelf();
			}

			// Walls are tested only while the animation shows frame 8. At 0.04 s per frame, that
			// is about 0.32 s after the area spawns.
			if(WarmWolfAnim.CurrentAnimationFrame != 8) return;

			Collider = new Circle(TheOtherRadiusWithAbsolutelyNoVariableNamingConflicts);

			// The circle collider exists only for this query. It is cleared below, so the area
			// never collides on other frames.
			List<Entity> list = CollideAll<CrumbleWallOnRumble>();
			if(list.Count > 0) {
				foreach(Entity entity in list) {
					if(entity is not CrumbleWallOnRumble crumbleWallOnRumble) return;
					crumbleWallOnRumble.Break();
				}
			}

			Collider = null;
		}
	}
}
