/*
 * Draws a field of one-pixel dust motes that drift across the screen, each living for a random
 * span and fading in and out. The constructor reads colors, speed and duration ranges, a session
 * flag name and a count from map data. It then seeds every mote. Update advances each mote's life
 * and position, reverses motion while the flag is set, and respawns finished motes. Render wraps
 * positions into a 320x180 window relative to the camera and scales color by alpha and an overall
 * fade.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.SantasGifts25.Utils;
using Celeste.Mod.Backdrops;
using MonoMod.ModInterop;

namespace Celeste.Mod.SantasGifts25.Backdrops;

[CustomBackdrop("SantasGifts25/GravityDust")]
public class GravityDust : Backdrop
{
    private Particle[] particles;
    private Color[] colors;

    private float minSpeed, maxSpeed;
    private float minDuration, maxDuration;

    private string gravityFlag;

    private float fade;
    
    public GravityDust(BinaryPacker.Element data)
    {
        this.colors = data.Attr("colors", "ffffffff,d8baf8ff")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(CalcExtensions.HexToColorWithNonPremultipliedAlpha).ToArray();
        this.minSpeed = data.AttrFloat("minSpeed", 2);
        this.maxSpeed = data.AttrFloat("maxSpeed", 5);
        this.minDuration = data.AttrFloat("minDuration", 1);
        this.maxDuration = data.AttrFloat("maxDuration", 4);

        this.gravityFlag = data.Attr("gravityFlag", "SantasGifts25/ChronoHelperGravityModeUp");

        particles = new Particle[data.AttrInt("particleCount", 50)];
        for (int i = 0; i < particles.Length; i++)
            Reset(i, Calc.NextFloat(Calc.Random));
    }

    private void Reset(int i, float percent)
    {
        particles[i].Percent = percent;
        particles[i].Position = new(Calc.Range(Calc.Random, 0, 320), Calc.Range(Calc.Random, 0, 180));
        particles[i].Speed = Calc.Range(Calc.Random, minSpeed, maxSpeed);
        particles[i].Spin = Calc.Range(Calc.Random, 0.25f, MathF.PI * 6);
        particles[i].Duration = Calc.Range(Calc.Random, minDuration, maxDuration);
        // Angles between π/4 and 3π/4 give unit vectors with positive Y, so motes drift downward
        // within a 90° cone because screen Y grows down.
        particles[i].Direction = Calc.AngleToVector(MathF.PI/4 + Calc.NextFloat(Calc.Random, MathF.PI/2), 1);
        particles[i].Color = colors[Calc.Random.Next(colors.Length)];
    }
    
    public override void Update(Scene scene)
    {
        base.Update(scene);
        bool gravFlag = !string.IsNullOrEmpty(this.gravityFlag) && (scene as Level).Session.GetFlag(gravityFlag);
        
        for (int i = 0; i < particles.Length; i++)
        {
            // Percent rises by DeltaTime / Duration, so a 2-second Duration gains 0.5 per second;
            // once it reaches 1, the mote respawns at a new random spot.
            if (particles[i].Percent >= 1)
                Reset(i, 0);

            particles[i].Percent += Engine.DeltaTime / particles[i].Duration;

            if (gravFlag)
                particles[i].Position -= particles[i].Direction * particles[i].Speed * Engine.DeltaTime;
            else
                particles[i].Position += particles[i].Direction * particles[i].Speed * Engine.DeltaTime;
            
            Calc.Rotate(particles[i].Direction, particles[i].Spin * Engine.DeltaTime);
        }

        // Approaching by DeltaTime makes a full fade in or out take one second.
        fade = Calc.Approach(fade, Visible ? 1 : 0, Engine.DeltaTime);
    }
    
    public override void Render(Scene scene)
    {
        if (fade > 0)
        {
            Camera camera = (scene as Level).Camera;
            for (int i = 0; i < particles.Length; i++)
            {
                Vector2 pos = new(Mod(particles[i].Position.X - camera.X, 320), Mod(particles[i].Position.Y - camera.Y, 180));
                float per = particles[i].Percent;
                // Alpha ramps from 0 to 1 over the first 30% of life, holds at 1, then drops to 0
                // over the last 30%; Percent 0.15 and 0.85 both give 0.5.
                float alpha = per < 0.7f ? Calc.ClampedMap(per, 0, 0.3f, 0, 1) : Calc.ClampedMap(per, 0.7f, 1, 1, 0);
                Draw.Rect(pos, 1, 1, particles[i].Color * (fade * alpha));
            }
        }
    }

    private static float Mod(float x, float m)
    {
        // C# % keeps the dividend's sign, so adding m before the second modulo keeps results
        // non-negative: x = -10 and m = 320 give 310.
        return (x % m + m) % m;
    }
    
    private struct Particle
    {
        public Vector2 Position;
        public float Percent;
        public float Duration;
        public Vector2 Direction;
        public float Speed;
        public float Spin;
        public Color Color;
    }
}
