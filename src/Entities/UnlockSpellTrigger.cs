/*
 * When the player enters, adds one configured spell or ability string to the saved unlock list.
 * The constructor picks that string and seeds the list with the default set when SaveData.Unlocks
 * is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities {
	[CustomEntity("SantasGifts25/UnlockSpellTrigger")]
	public class UnlockSpellTrigger : Trigger {
		public enum SpellTriggers { Fireball, Wind, Freeze, Delay, Watchtower, OnThrow }
		private readonly string _toUnlock;
		private static string[] Triggers = new string[6] { "sp_Fireball", "sp_Wind", "sp_Freeze", "Delay", "sp_Watchtower", "onThrow" };
		private static SantasGifts25ModuleSaveData SaveData => SantasGifts25Module.SaveData;
		public UnlockSpellTrigger(EntityData data, Vector2 offset) : base(data, offset) {
			// The enum's position indexes Triggers, so Watchtower (4) gives "sp_Watchtower". Both
			// lists must keep the same order and length.
			_toUnlock = Triggers[(int) data.Enum("toUnlock", SpellTriggers.Fireball)];
			if(SaveData.Unlocks == null) SaveData.UnlockStrings = new List<String>(){"onDash", "onJump", "sp_Activate"}; // Make sure the data's there!
		}
		public override void OnEnter(Player player) {
			base.OnEnter(player);
			// The Contains check stops repeated entries from adding duplicate unlock strings.
			if(!SantasGifts25Module.SaveData.UnlockStrings.Contains(_toUnlock)) SantasGifts25Module.SaveData.UnlockStrings.Add(_toUnlock);
		}
	}
}
