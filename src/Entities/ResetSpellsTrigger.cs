/*
 * When the player enters, replaces the saved unlock list with the starting set of onDash, onJump
 * and sp_Activate. This drops any spells unlocked since. The constructor seeds that same list when
 * SaveData.Unlocks is null.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities {
	[CustomEntity("SantasGifts25/ResetSpellsTrigger")]
	public class ResetSpellsTrigger : Trigger {
		public enum SpellTriggers { Fireball, Wind, Freeze, Delay }
		private readonly string _toUnlock;
		private static string[] Triggers = new string[4] { "sp_Fireball", "sp_Wind", "sp_Freeze", "Delay" };
		private static SantasGifts25ModuleSaveData SaveData => SantasGifts25Module.SaveData;
		public ResetSpellsTrigger(EntityData data, Vector2 offset) : base(data, offset) {
			// The enum's position indexes Triggers, so Freeze (2) gives "sp_Freeze". SpellTriggers
			// and Triggers must keep the same order.
			_toUnlock = Triggers[(int) data.Enum("toUnlock", SpellTriggers.Fireball)];
			if(SaveData.Unlocks == null) SaveData.UnlockStrings = new List<String>(){"onDash", "onJump", "sp_Activate"}; // Make sure the data's there!
		}
		public override void OnEnter(Player player) {
			base.OnEnter(player);
			// A new list is assigned rather than cleared, so earlier unlocks are dropped on every
			// entry.
			SaveData.UnlockStrings = new List<String>(){"onDash", "onJump", "sp_Activate"};
		}
	}
}
