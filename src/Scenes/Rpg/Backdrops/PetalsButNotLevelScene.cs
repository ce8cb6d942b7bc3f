/*
 * Draws a screen-wide layer of falling, swaying petals that fades in and out with the scene's
 * Autumn flag. Thirty particles are placed once in a 352×212 field, which is the 320×180 view plus
 * 32 pixels of margin. Update drifts them downward and advances their sway phase. Render wraps
 * each position around the camera, so the field repeats endlessly instead of running out.
 */
using Monocle;
using Celeste.Mod.SantasGifts25.Scenes.Rpg;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Components;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.SantasGifts25.Scenes;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Backdrops
{
    public class PetalsButNotLevelScene : Backdrop
    {
        private struct Particle
        {
            public Vector2 Position;
            public float Speed;
            public float Spin;
            public float MaxRotate;
            public int Color;
            public float RotationCounter;
        }

        /// <summary>
        /// Each particle stores an index into this array, not a colour, so Reset and Render must
        /// agree on its length.
        /// </summary>
        private static readonly Color[] colors = new Color[]
        {
            Calc.HexToColor("F38D04"),
            Calc.HexToColor("EF3600"),
            Calc.HexToColor("FFB80D")
        };

        /// <summary>
        /// Opacity from 0 to 1. It lags behind Visible, so petals fade out rather than vanish when
        /// Autumn turns off.
        /// </summary>
        private float fade;

        private Particle[] particles = new Particle[30];

        public PetalsButNotLevelScene()
        {
            for (int i = 0; i < particles.Length; i++)
            {
                Reset(i);
            }
        }

        /// <summary>
        /// Only called from the constructor. Particles are never respawned, because the wrapping in
        /// Render recycles them.
        /// </summary>
        private void Reset(int i)
        {
            particles[i].Position = new Vector2(
                Calc.Range(Calc.Random, 0, 352),
                Calc.Range(Calc.Random, 0, 212)
            );
            particles[i].Speed = Calc.Range(Calc.Random, 12f, 20f);
            // Sway rate between 1.6 and 2.4 radians per second.
            particles[i].Spin = Calc.Range(Calc.Random, 8f, 12f) * 0.2f;
            particles[i].Color = Calc.Random.Next(colors.Length);
            particles[i].RotationCounter = Calc.NextAngle(Calc.Random);
            // Between roughly 0.47 and 0.94. It multiplies the phase inside the sine in Render, so
            // it sets sway frequency, not amplitude.
            particles[i].MaxRotate = Calc.Range(Calc.Random, 0.3f, 0.6f) * ((float)Math.PI / 2f);
        }

        public override void Update(Scene scene)
        {
            // The cast assumes the backdrop belongs to an RpgGameScene; in any other scene it
            // yields null and throws.
            Visible = (scene as RpgGameScene).Autumn;
            for (int i = 0; i < particles.Length; i++)
            {
                // Only Y changes: petals fall straight down, and sideways motion comes solely from
                // the rotation offset in Render.
                particles[i].Position.Y += particles[i].Speed * Engine.DeltaTime;
                particles[i].RotationCounter += particles[i].Spin * Engine.DeltaTime;
            }
            // Moves at 1 unit per second, so a full fade takes one second.
            fade = Calc.Approach(fade, Visible ? 1f : 0f, Engine.DeltaTime);
        }

        /// <summary>
        /// Floored modulo: the result is always in [0, m) for positive m. For example, Mod(-5, 352)
        /// gives 347, where C#'s % alone would give -5.
        /// </summary>
        private float Mod(float x, float m)
        {
            return (x % m + m) % m;
        }

        public override void Render(Scene scene)
        {
            if (fade > 0f)
            {
                Camera camera = (scene as RpgGameScene).Camera;
                MTexture petalTexture = GFX.Game["particles/petal"];
                for (int i = 0; i < particles.Length; i++)
                {
                    Vector2 position;
                    // Wrapping into 352 and shifting by -16 places petals from -16 to 336, so they
                    // enter and leave just off-screen.
                    position.X = -16f + Mod(particles[i].Position.X - camera.X, 320f + 32f);
                    position.Y = -16f + Mod(particles[i].Position.Y - camera.Y, 180f + 32f);
                    // Swings the angle by up to one radian either side of straight down (π/2).
                    float rotation = ((float)Math.PI / 2f) + ((float)Math.Sin((double)(particles[i].RotationCounter * particles[i].MaxRotate)) * 1f);
                    // Shifting 4 pixels along the angle makes the petal swing like a pendulum, not
                    // spin in place.
                    position += Calc.AngleToVector(rotation, 4f);
                    petalTexture.DrawCentered(position, colors[particles[i].Color] * fade, 1f, rotation - 0.8f);
                }
            }
        }
    }
}
