/*
 * Adds this component to each spawning player that lacks one, and hooks dash refills so that while
 * its flag is set the refill is skipped and reports false.
 */
namespace Celeste.Mod.SantasGifts25.Components;

public class NoOshiroRefillComponent : Monocle.Component {

	public bool SuppressOshiroRefill;

	public NoOshiroRefillComponent() : base(false, false) {}

	internal static void Load() {
		Everest.Events.Player.OnSpawn += AddComponent;
		On.Celeste.Player.RefillDash += SuppressRefill;
	}

	internal static void Unload() {
		Everest.Events.Player.OnSpawn -= AddComponent;
		On.Celeste.Player.RefillDash -= SuppressRefill;
	}

	private static void AddComponent(Player player) {
		if (player.Get<NoOshiroRefillComponent>() == null)
			player.Add(new NoOshiroRefillComponent());
	}

	private static bool SuppressRefill(On.Celeste.Player.orig_RefillDash orig, Player self) {
		NoOshiroRefillComponent comp = self.Get<NoOshiroRefillComponent>();
		// A player without the component, or with the flag clear, gets the game's normal refill
		// and its result.
		if (comp != null && comp.SuppressOshiroRefill) {
			return false;
		}
		return orig(self);
	}
}
