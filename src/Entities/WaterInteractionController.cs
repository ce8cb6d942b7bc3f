/*
 * When the controller awakes, it resolves each configured name to entity types. A name is tried
 * first as a type name in the game's fake entry assembly, and otherwise as a registered entity
 * SID. Every entity already in the scene whose exact type matches, and which has no
 * WaterInteraction, then gets one.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using System;
using Celeste.Mod.Helpers;
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/WaterInteractionController")]
public class WaterInteractionController : Entity {
	private readonly HashSet<string> affectedTypes;
	public WaterInteractionController(EntityData data, Vector2 offset) : base(data.Position + offset) {
		// A comma-separated list of type names or entity SIDs.
		affectedTypes = new(data.Attr("affectedTypes", "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
	}
	public override void Awake(Scene scene) {
		base.Awake(scene);
		HashSet<Type> toBeAddedToIfItTurnsOutToBeEntitySids = new();
		foreach(string i in affectedTypes) {
			// A name that resolves to a type skips the SID lookup.
			Type type = FakeAssembly.GetFakeEntryAssembly().GetType(i);
			if(type is not null) {
				toBeAddedToIfItTurnsOutToBeEntitySids.Add(type);
				continue;
			}
			List<Type> sidTypes = global::Celeste.Mod.Registry.EntityRegistry.GetKnownTypesFromSid(i);
			foreach(Type _type in sidTypes) {
				toBeAddedToIfItTurnsOutToBeEntitySids.Add(_type);
			}
		}
		foreach(Entity entity in Scene.Entities) {
			// The match is on exact type, so subclasses are not included. Entities added after
			// Awake are not affected.
			if(toBeAddedToIfItTurnsOutToBeEntitySids.Contains(entity.GetType()) && entity.Get<WaterInteraction>() == null) {
				entity.Add(new WaterInteraction(() => false));
			}
		}
	}
}
