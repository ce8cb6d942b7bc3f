/*
 * Runs a light that loops through coloured phases and speeds up or slows rotating and track
 * spinners to match. The Awake hooks give each spinner to the first tracked light. That light
 * deactivates it and updates it itself each frame, with Engine.DeltaTime swapped for the
 * phase-weighted time from advance. When a light is removed, its spinners pass to another light or
 * resume normal updates.
 */
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/TrafficLight"), Tracked]
public class TrafficLight : Entity {
	/// <summary>
	/// One phase: texture index (1 red, 2 yellow, 3 green, 0 turns the glow off), a speed
	/// multiplier for enrolled entities, and how many seconds it lasts.
	/// </summary>
	private struct SequenceItem {
		public int tex;

		public float change;

		public float duration;

		public SequenceItem(int t, float c, float d) => (tex, change, duration) = (t, c, d);
	}

	private List<SequenceItem> seq;

	private int idx;

	private List<MTexture> texs;

	private VertexLight light;

	private float rem;

	public TrafficLight(EntityData d, Vector2 o) : base(d.Position + o) {
		Depth = 15;
		if(string.IsNullOrWhiteSpace(d.Attr("fancySequence", ""))) {
			seq = new() { new(3, d.Float("greenSpeed", 1.5f), d.Float("greenDuration", 3.2f)), new(2, d.Float("yellowSpeed", 0.75f), d.Float("yellowDuration", 1.6f)), new(1, d.Float("redSpeed", 0f), d.Float("redDuration", 2.4f)) };
		} else {
			seq = new();
			// Each ';' entry reads colour,duration,speed. The colour is 1 to 3 or a word starting
			// with r, y or g, and anything else gives 0. A missing or unparsable duration or speed
			// falls back to that colour's attribute, so "y,2" lasts 2 s at yellowSpeed.
			foreach(var item in d.Attr("fancySequence", "").Split(';')) {
				var parts = item.Split(',').Select(x => x.Trim()).ToArray();
				int parsed = 0;
				if(int.TryParse(parts[0], out int value)) {
					parsed = value switch {
						_ when value >= 1 && value <= 3 => value,
						_ => 0
					};
				} else if(parts[0].Length > 0) {
					parsed = parts[0][0] switch {
						'r' => 1,
						'y' => 2,
						'g' => 3,
						_ => 0
					};
				}
				string key = parsed switch {
					1 => "red",
					2 => "yellow",
					3 => "green",
					_ => ""
				};
				seq.Add(new(parsed, parts.Length >= 3 && float.TryParse(parts[2], out float f) ? f : d.Float(key + "Speed", 0f), parts.Length >= 2 && float.TryParse(parts[1], out f) ? f : d.Float(key + "Duration", 0.001f)));
			}
			if(seq.Count == 0) seq.Add(new(0, 0, 1));
		}
		rem = seq[0].duration;
		texs = GFX.Game.GetAtlasSubtextures("objects/SSC2025/trafficLight/trafficLight");
		foreach(var p in d.NodesWithPosition(-d.Position)) {
			var img = new Image(texs[seq[0].tex]);
			// Nodes are relative to the entity, so the negated offset centres each image on its
			// node.
			img.SetOrigin(-p.X + texs[0].Width / 2, -p.Y + texs[0].Height / 2);
			Add(img);
			imgs.Add(img);
		}
		Add(light = new VertexLight(Color.White, 0.8f, 32, 64));
		advance(d.Float("beginningOffset", 0f));
	}

	private Color lightColor(int tex) => tex switch {
		1 => new Color(1f, 0.3f, 0.3f, 1f),
		2 => new Color(1f, 1f, 0.3f, 1f),
		3 => new Color(0.3f, 1f, 0.4f, 1f),
		_ => new Color(0, 0, 0, 0)
	};

	private List<Image> imgs = new();

	private List<Entity> controls = new();

	public void Enroll(Entity e) {
		e.Active = false;
		controls.Add(e);
	}

	/// <summary>
	/// Spends amount seconds across phases and returns each stretch times its phase's speed. With
	/// 0.01 s of default green left and amount 0.02, it returns 0.01×1.5 + 0.01×0.75 = 0.0225 and
	/// lands in yellow with 1.59 s left.
	/// </summary>
	private float advance(float amount) {
		var a = amount;
		var r = 0f;
		bool c = false;
		while(a > rem && seq.Sum(s => s.duration) > 0) {
			r += rem * seq[idx].change;
			a -= rem;
			idx = (idx + 1) % seq.Count;
			rem = seq[idx].duration;
			c = true;
		}
		r += a * seq[idx].change;
		rem -= a;
		// Visuals change only on a phase switch, and the glow moves 8 px down per index.
		if(c) {
			var i = seq[idx].tex;
			foreach(var img in imgs) {
				img.Texture = texs[i];
			}
			if(i == 0) {
				light.Alpha = 0f;
			} else {
				light.Color = lightColor(i);
				light.Alpha = 1f;
				light.Position = (8 * i) * Vector2.UnitY;
			}
		}
		return r;
	}

	public override void Update() {
		base.Update();
		var dt = Engine.DeltaTime;
		// Enrolled entities are inactive, so only this loop updates them, and they see the scaled
		// delta.
		Engine.DeltaTime = advance(Engine.DeltaTime);
		foreach(var c in controls) {
			if(c.Scene != null) c.Update();
		}
		Engine.DeltaTime = dt;
	}

	public override void Removed(Scene scene) {
		base.Removed(scene);
		// Controls still in a scene move to the first other light; with no other light they become
		// active again.
		foreach(var o in scene.Tracker.GetEntities<TrafficLight>()) {
			if(o != this) {
				foreach(var c in controls) {
					if(c.Scene != null) ((TrafficLight)o).Enroll(c);
				}
				return;
			}
		}
		foreach(var c in controls) {
			c.Active = true;
		}
	}

	private static void Hook(On.Celeste.TrackSpinner.orig_Awake orig, TrackSpinner e, Scene s) {
		orig(e, s);
		s.Tracker.GetEntity<TrafficLight>()?.Enroll(e);
	}

	private static void Hook(On.Celeste.RotateSpinner.orig_Awake orig, RotateSpinner e, Scene s) {
		orig(e, s);
		s.Tracker.GetEntity<TrafficLight>()?.Enroll(e);
	}

	public static void Load() {
		On.Celeste.RotateSpinner.Awake += Hook;
		On.Celeste.TrackSpinner.Awake += Hook;
	}

	public static void Unload() {
		On.Celeste.RotateSpinner.Awake -= Hook;
		On.Celeste.TrackSpinner.Awake -= Hook;
	}
}
