/*
 * Draws a puddle texture picked by type number and adds a mirror surface whose reflecting area is
 * the matching mask, drawn at the entity position in the surface's reflection color with a 4 px
 * reflection offset. Once awake, it turns rain on for the scene.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Components;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class Puddle : RoguelikeEntity
{
	private readonly MTexture Texture;

	private readonly MTexture mask;

	public Puddle(Vector2 position, int puddleType) : base(position)
	{
		// Monocle draws higher depths first, so 4000 keeps the puddle behind most entities.
		Depth = 4000;
		Texture = GFX.Game[$"rpg/decals/SSC2025/garrodex/puddle/puddle{puddleType}"];
		mask = GFX.Game[$"rpg/decals/SSC2025/garrodex/puddle/puddlemask{puddleType}"];
		MirrorSurface mirrorSurface = new MirrorSurface(null);
		mirrorSurface.ReflectionOffset = new Vector2(4f);
		mirrorSurface.OnRender = delegate
		{
			mask.Draw(base.Position, Vector2.Zero, mirrorSurface.ReflectionColor);
		};
		Add(mirrorSurface);
	}

	private Vector2 GetMirrorOffset()
	{
		return new Vector2(
			Calc.Range(Calc.Random, 5, 14) * Calc.Choose(Calc.Random, 1, -1),
			Calc.Range(Calc.Random, 2, 6) * Calc.Choose(Calc.Random, 1, -1)
			);
	}

	public override void Awake(Scene scene)
	{
		base.Awake(scene);

		Scene.Raining = true;
	}

	public override void Render()
	{
		base.Render();

		Texture.Draw(Position);
	}
}
