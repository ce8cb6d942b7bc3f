/*
 * Draws a foreground rain layer of 120 streaks that move every frame but are drawn only while the
 * scene reports rain. Streak positions are wrapped around the camera into a 384×244 tile, so a
 * fixed set of drops covers the view as it scrolls.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.SantasGifts25.Scenes;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Backdrops
{
    public class RainFGButNotLevelScene : Backdrop
    {
        /// <summary>
        /// Extra opacity multiplier on top of the fixed half-transparent rain colour.
        /// </summary>
        public float Alpha = 1;

        private struct Particle
        {
            public Vector2 Position;
            public Vector2 Speed;
            public float Rotation;
            public Vector2 Scale;

            public void Init()
            {
                Position = new Vector2(
                    -32 + Calc.NextFloat(Calc.Random, 384f),
                    -32 + Calc.NextFloat(Calc.Random, 244f)
                );
                // Almost straight down: π/2 plus up to ±0.05 radians.
                Rotation = (float)Math.PI / 2f + Calc.Range(Calc.Random, -.05f, .05f);
                Speed = Calc.AngleToVector(Rotation, Calc.Range(Calc.Random, 200, 600f));
                // Faster drops are longer: speed 200 gives x-scale 4, 600 gives 16, and 400 gives
                // 4 + 0.5 × 12 = 10. The y-scale stays at 1 pixel.
                Scale = Vector2.One * new Vector2(4f + (Speed.Length() - 200) / (600 - 200) * 12f, 1f) * 1;
            }
        }

        private Particle[] particles = new Particle[120];

        public RainFGButNotLevelScene(float alpha)
        {
            Alpha = alpha;
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].Init();
            }
        }

        public override void Update(Scene scene)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                // Runs even when not raining, so the streaks are already spread out when rain
                // starts.
                particles[i].Position += particles[i].Speed * Engine.DeltaTime;
            }
        }

        public override void Render(Scene scene)
        {
            if ((scene as RpgGameScene).Raining)
            {
                Color color = Calc.HexToColor("add8e6") * .5f * Alpha;
                Camera camera = (scene as RpgGameScene).Camera;
                for (int i = 0; i < particles.Length; i++)
                {
                    // Wrapping yields coordinates in [0, 384) and [0, 244), which covers the
                    // 320×180 view with margin for long streaks.
                    Vector2 position = new Vector2(mod(particles[i].Position.X - camera.X - 32, 384f),
                        mod(particles[i].Position.Y - camera.Y - 32, 244f));
                    Draw.Pixel.DrawCentered(position, color, particles[i].Scale, particles[i].Rotation);
                }
            }
        }

        /// <summary>
        /// Floored modulo, non-negative for positive m: mod(-10, 384) is 374.
        /// </summary>
        private float mod(float x, float m)
        {
            return (x % m + m) % m;
        }
    }
}
