/*
 * Runs the observatory's pick-one-of-three constellation screen. On wake it draws three distinct
 * constellations by weighted random choice. EnterMenu starts a coroutine that turns the player
 * right, hides the cursor and pans the camera 720 units up over four seconds while particles fall
 * and the nebula shader and music layer fade in; the three panels and the description then appear
 * in turn. Left/right input moves a wrapping selection, and accepting applies the chosen
 * constellation's stats once, marks the menu used and runs the exit coroutine, which snaps the
 * camera back and fades everything out. Transitioning and Used gate all input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Renderers;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;

[Tracked(false)]
public class ObservatoryMenu : RoguelikeEntity
{
    /// <summary>
    /// Observatory that opened this menu; it is removed from the scene once the intro finishes.
    /// </summary>
    private readonly Observatory EntryPoint;

    /// <summary>
    /// Grows at 4 units per second and drives the sine pulse in GetSelectedColor.
    /// </summary>
    private float colorTimer;
    /// <summary>
    /// Seconds since creation, passed to the space dust shader as its Time parameter.
    /// </summary>
    private float shaderTimer;

    /// <summary>
    /// Index 0 to 2 into Constellations; wraps in both directions.
    /// </summary>
    private int CurrentSelected;

    /// <summary>
    /// True while StartRoutine runs; blocks navigation and accepting.
    /// </summary>
    private bool Transitioning;

    /// <summary>
    /// Camera position captured just before the upward pan, restored by EndRoutine.
    /// </summary>
    private Vector2 OriginalCameraPosition;

    // Animations things

    private float NebulaOpacity;

    private readonly Color SelectedOutlineColor = Color.White;
    private readonly Color SelectedOutlineColor2 = Color.LightBlue;
    private readonly Color DeselectedOutlineColor = Color.Gray;
    private readonly Color BackgroundColor = Calc.HexToColor("#12173D");


    private readonly Vector2 ConstellationSize = new Vector2(90, 50);
    private readonly Vector2 Constellation1Position = new Vector2(9f, 43f);
    private readonly Vector2 Constellation2Position = new Vector2(115f, 18f);
    private readonly Vector2 Constellation3Position = new Vector2(221f, 43f);

    /// <summary>
    /// Each animated value below chases its matching Target field in Update at 4 per second, so a
    /// change from 0 to 1 takes a quarter second.
    /// </summary>
    private float ConstellationLineWidth;
    private float ConstellationLineWidthTarget;
    private float Constellation1Opacity;
    private float Constellation2Opacity;
    private float Constellation3Opacity;
    private float ConstellationDescriptionOpacity;

    private float Constellation1OpacityTarget;
    private float Constellation2OpacityTarget;
    private float Constellation3OpacityTarget;
    private float ConstellationDescriptionOpacityTarget;

    /// <summary>
    /// Set on the first accept and never cleared, so a menu grants stats at most once and can't be
    /// reopened.
    /// </summary>
    private bool Used;

    /// <summary>
    /// Holds three nulls until Awake fills it; Render reads all three entries.
    /// </summary>
    private Constellation[] Constellations = new Constellation[3];

    private readonly ParticleType TransitionParticles = new ParticleType
    {
        SpeedMax = 300f,
        SpeedMin = 280f,
        Direction = MathHelper.PiOver2,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Choose,
        Friction = 0f,
        Color = Calc.HexToColor("d4d7de"),
        Color2 = Calc.HexToColor("97989b"),
        LifeMax = 0.75f,
        LifeMin = 0.5f
    };

    /// <summary>
    /// Used by RenderInteractButton for the F / Start prompt; accepting itself is read through
    /// AcceptPressed.
    /// </summary>
    private readonly VirtualButton FKey;

    private Constellation SelectedConst => Constellations[CurrentSelected];

    /// <summary>
    /// Tagged SubHUD so it is drawn with the HUD layers rather than in world space.
    /// </summary>
    public ObservatoryMenu(Vector2 position, Observatory entryPoint) : base(position)
    {
        AddTag(TagsExt.SubHUD);
        EntryPoint = entryPoint;

        var binding = new Binding();
        binding.Add(Keys.F);
        binding.Add(Buttons.Start);
        FKey = new VirtualButton(binding, Input.Gamepad, 0.08f, 0.2f);
    }

    /// <summary>
    /// Constellations are built here rather than in the constructor because each one is given
    /// Player.
    /// </summary>
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Constellations = ChooseConstellation();
    }

    /// <summary>
    /// Returns null for any name without a case; every name in ChooseConstellation's table has one.
    /// </summary>
    private Constellation ConstellationFromName(string type)
    {
        switch (type)
        {
            case "bunnerfly":
                return new Entities.PlayerInventory.Constellations.BunnyConstellation(Player);
            case "mage":
                return new Entities.PlayerInventory.Constellations.MageConstellation(Player);
            case "dagger":
                return new Entities.PlayerInventory.Constellations.DaggerConstellation(Player);
            case "unfunny":
                return new Entities.PlayerInventory.Constellations.UnfunnyConstellation(Player);
            case "bullet":
                return new Entities.PlayerInventory.Constellations.BulletConstellation(Player);
            case "butterfly":
                return new Entities.PlayerInventory.Constellations.ButterflyConstellation(Player);
            case "flower":
                return new Entities.PlayerInventory.Constellations.FlowerConstellation(Player);
            case "goop":
                return new Entities.PlayerInventory.Constellations.GoopConstellation(Player);
            case "hummingbird":
                return new Entities.PlayerInventory.Constellations.HummingbirdConstellation(Player);
            case "instability":
                return new Entities.PlayerInventory.Constellations.InstabilityConstellation(Player);
            case "serenity":
                return new Entities.PlayerInventory.Constellations.SerenityConstellation(Player);
            case "trickster":
                return new Entities.PlayerInventory.Constellations.TricksterConstellation(Player);
            default:
                return null;
        }
    }

    /// <summary>
    /// Picks three different constellations. Each round draws from what is left, then removes the
    /// drawn name, so no constellation repeats. The full table weighs 5.1317, so "unfunny" wins the
    /// first draw about 0.13% of the time and "butterfly" about 2.4%.
    /// </summary>
    private Constellation[] ChooseConstellation()
    {
        var starWeights = new List<(string name, float weight)>
        {
            ("bunnerfly", 0.5f),
            ("mage", 0.5f),
            ("dagger", 0.5f),
            ("bullet", 0.5f),
            ("flower", 0.5f),
            ("goop", 0.5f),
            ("hummingbird", 0.5f),
            ("instability", 0.5f),
            ("serenity", 0.5f),
            ("trickster", 0.5f),
            
            ("butterfly", 0.125f),
            ("unfunny", 0.0067f)
        };

        var selectedConstellations = new Constellation[3];
        var remainingStarWeights = new List<(string name, float weight)>(starWeights);

        for (var i = 0; i < selectedConstellations.Length; i++)
        {
            // With twelve names and three draws the pool can't empty here; if it did, the
            // remaining slots would stay null.
            if (remainingStarWeights.Count == 0)
            {
                Logger.Log(LogLevel.Info, "DEBUG", "tell marlow she fucked up");
                break;
            }

            var selectedName = ChooseWeightedRandom(remainingStarWeights.ToArray());
            selectedConstellations[i] = ConstellationFromName(selectedName);
            remainingStarWeights.RemoveAll(c => c.name == selectedName);
        }

        return selectedConstellations;
    }

    // Core function to handle weighted random selection
    private static string ChooseWeightedRandom((string name, float weight)[] constellations)
    {
        // Compute the total weight
        var totalWeight = constellations.Sum(constellation => constellation.weight);

        // Pick a random number in the range [0, totalWeight)
        var randomValue = Calc.NextFloat(Calc.Random, totalWeight);

        // Accumulate weights to determine the selected element
        var cumulativeWeight = 0.0f;
        // Walks the running total until it reaches the random value. Example with weights 0.5,
        // 0.5, 0.125: a value of 0.9 passes 0.5, stops at 1.0 and returns the second name.
        foreach (var (name, weight) in constellations)
        {
            cumulativeWeight += weight;
            if (randomValue <= cumulativeWeight)
            {
                return name;
            }
        }

        // Fallback (to handle rounding issues)
        return constellations[constellations.Length - 1].name;
    }

    /// <summary>
    /// Reads raw keyboard and gamepad state directly: F or Enter on the keyboard, or Start on the
    /// active gamepad only while a controller has focus.
    /// </summary>
    public static bool AcceptPressed()
    {
        if (MInput.Keyboard.Pressed(Keys.F) || MInput.Keyboard.Pressed(Keys.Enter))
        {
            return true;
        }

        if (!MInput.ControllerHasFocus)
        {
            return false;
        }

        return MInput.GamePads[Input.Gamepad].Pressed(Buttons.Start);
    }

    public override void Update()
    {
        colorTimer += Engine.DeltaTime * 4f;
        shaderTimer += Engine.DeltaTime;
        
        // All fades use the same rate, so panels, description and divider lines settle at the same
        // speed once their targets change.
        Constellation1Opacity = Calc.Approach(Constellation1Opacity, Constellation1OpacityTarget, 4f * Engine.DeltaTime);
        Constellation2Opacity = Calc.Approach(Constellation2Opacity, Constellation2OpacityTarget, 4f * Engine.DeltaTime);
        Constellation3Opacity = Calc.Approach(Constellation3Opacity, Constellation3OpacityTarget, 4f * Engine.DeltaTime);
        ConstellationDescriptionOpacity = Calc.Approach(ConstellationDescriptionOpacity, ConstellationDescriptionOpacityTarget, 4f * Engine.DeltaTime);
        ConstellationLineWidth = Calc.Approach(ConstellationLineWidth, ConstellationLineWidthTarget, 4f * Engine.DeltaTime);

        if (Input.MenuRight.Pressed || MInput.Keyboard.Pressed(Keys.D))
        {
            if (!Transitioning && !Used)
            {
                // Wraps forward: from 2 the selection returns to 0.
                CurrentSelected = (CurrentSelected + 1) % 3;
                EventInstance sound = Audio.Play("event:/game/general/assist_dash_aim");
                sound.setParameterValue("dash_direction", 5);
                sound.setVolume(2);
            }
        }

        if (Input.MenuLeft.Pressed || MInput.Keyboard.Pressed(Keys.A))
        {
            if (!Transitioning && !Used)
            {
                // Adding 3 before the modulo keeps the result non-negative; from 0 it gives (0 - 1
                // + 3) % 3 = 2.
                CurrentSelected = (CurrentSelected - 1 + 3) % 3;
                EventInstance sound = Audio.Play("event:/game/general/assist_dash_aim");
                sound.setParameterValue("dash_direction", 1);
                sound.setVolume(2);
            }
        }

        if (AcceptPressed() && !Transitioning && !Used)
        {
            // Set before anything else so the same or a later press can't apply stats twice.
            Used = true;
            
            SelectedConst.ApplyStats(Player.PlayerStats);

            Audio.Play("event:/game/06_reflection/hug_levelup_text_in");

            // Clears buffered Pause and ESC presses so the accepting key press isn't also picked
            // up through those inputs on a later frame.
            Input.Pause.ConsumeBuffer();
            Input.ESC.ConsumeBuffer();
            
            ExitMenu();
        }

        base.Update();
    }

    /// <summary>
    /// Deletes every entity entry named "observatory" from the current room's stored data, not only
    /// the one that opened this menu.
    /// </summary>
    private void RemoveObservatoryEntities()
    {
        CurrentRoomData.EntityLayerData["entities"].EntityData.RemoveAll(entity => entity.Name == "observatory");
    }

    /// <summary>
    /// Does nothing once a constellation has been taken; otherwise starts the intro coroutine.
    /// </summary>
    public void EnterMenu()
    {
        if (Used)
        {
            return;
        }

        Add(new Coroutine(StartRoutine()));
    }

    private void ExitMenu()
    {
        Add(new Coroutine(EndRoutine()));
    }

    /// <summary>
    /// Camera pan and staged reveal. Transitioning stays true for the whole routine, so input is
    /// ignored until the description fades in.
    /// </summary>
    private IEnumerator StartRoutine()
    {
        Player.FacingDirection = RpgPlayer.Direction.Right;
        
        Transitioning = true;
        Player.CameraMoving = true;

        Tracker.GetEntity<Cursor>().Visible = false;
        
        // The camera start is read after this half-second wait, so any camera movement during the
        // wait is included in what EndRoutine restores.
        yield return 0.5f;

        OriginalCameraPosition = Scene.Camera.Position;
        
        var startPosition = Scene.Camera.Position;
        var targetPosition = startPosition - new Vector2(0, 720);
        var elapsedTime = 0f;
        
        // Four-second pan with QuadIn easing, slow at first and fastest at the end.
        while (elapsedTime < 4)
        {
            // Update the elapsed time
            elapsedTime += Engine.DeltaTime;

            // Calculate the normalized animation progress (0.0 to 1.0)
            var animationProgress = elapsedTime / 4;
            
            // Apply easing function (lerp)
            var easedProgress = Ease.QuadIn(animationProgress);
            Scene.Camera.Position = Vector2.Lerp(startPosition, targetPosition, easedProgress);

            // After the first second the "swaplayer" music parameter rises from 0 to 1 over the
            // remaining three seconds; at progress 0.625 it is 0.5.
            if (animationProgress > 0.25f)
            {
                var swapProgress = (animationProgress - 0.25f) / 0.75f;
                Audio.SetMusicParam("swaplayer", swapProgress);

                var particles = 12;
                
                if (animationProgress < 0.5f)
                {
                    // Dividing by 0.375 means this ramp only reaches about 0.67 before progress
                    // hits 0.5, so ExpoIn keeps the count small (often 0) for most of this phase.
                    var particleProgress = (animationProgress - 0.25f) / 0.375f;
                    particles = (int)(12f * Ease.ExpoIn(particleProgress));
                }

                // In the second half the particle count falls linearly from 12 to 0 while the
                // nebula fades in; at progress 0.75 that gives 6 particles and opacity 0.5. At
                // exactly 0.5 neither branch runs and 12 are emitted.
                if (animationProgress > 0.5f)
                {
                    var nebulaProgress = (animationProgress - 0.5f) / 0.5f;
                    particles = (int)(12f * Ease.Linear(1f - nebulaProgress));
                    NebulaOpacity = nebulaProgress;
                }

                // Particles spawn in a band centred 160 right of and 40 above the camera position
                // and move at angle π/2, which points down with Y increasing downward.
                ParticlesFG.Emit(TransitionParticles, particles, Scene.Camera.Position + new Vector2(160, -40), new Vector2(160, 40));
            }


            yield return null;
        }

        // Pins the final state, since the last loop frame can end with progress just short of 1.
        Audio.SetMusicParam("swaplayer", 1f);
        Scene.Camera.Position = targetPosition;

        NebulaOpacity = 1f;
        
        yield return 0.5f;

        // Panels appear left, centre, right, half a second apart, each with a chime.
        Constellation1OpacityTarget = 1;
        Audio.Play("event:/new_content/game/10_farewell/pinkdiamond_return");
        
        yield return 0.5f;

        Constellation2OpacityTarget = 1;
        Audio.Play("event:/new_content/game/10_farewell/pinkdiamond_return");
        
        yield return 0.5f;

        Constellation3OpacityTarget = 1;
        Audio.Play("event:/new_content/game/10_farewell/pinkdiamond_return");

        yield return 0.5f;

        ConstellationDescriptionOpacityTarget = 1;
        ConstellationLineWidthTarget = 1;
        Audio.Play("event:/game/general/diamond_return");
        
        // Only now is input allowed. The observatory entity and its stored room data are then
        // removed so it can't be used again.
        Transitioning = false;
        EntryPoint.RemoveSelf();
        RemoveObservatoryEntities();
    }

    /// <summary>
    /// Exit sequence. The camera jumps straight back and all targets go to zero, so panels fade out
    /// over a quarter second while the music layer fades over half a second.
    /// </summary>
    private IEnumerator EndRoutine()
    {
        var startPosition = OriginalCameraPosition;
        Scene.Camera.Position = startPosition;

        NebulaOpacity = 0;
        
        Constellation1OpacityTarget = 0;
        Constellation2OpacityTarget = 0;
        Constellation3OpacityTarget = 0;
        ConstellationDescriptionOpacityTarget = 0;
        ConstellationLineWidthTarget = 0;

        // Transitioning is set and cleared within the same frame, so it doesn't block anything
        // during this routine.
        Transitioning = true;

        Player.CameraMoving = false;
        Player.ToggleIdleState(0.1f);
        
        Transitioning = false;
        Tracker.GetEntity<Cursor>().Visible = true;
        
        var elapsedTime = 0f;
        while (elapsedTime < 0.5)
        {
            // Update the elapsed time
            elapsedTime += Engine.DeltaTime;

            // Calculate the normalized animation progress (0.0 to 1.0)
            var animationProgress = elapsedTime / 0.5f;
            // Example: 0.25 seconds in, the music parameter is 1 - 0.5 = 0.5.
            var fadeProgress = 1f - animationProgress;
            
            Audio.SetMusicParam("swaplayer", fadeProgress);

            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Three passes: the space dust shader over the low-resolution buffer, high-resolution text and
    /// prompt, then pixel-scale panels and divider lines. Each renderer is ended before the next
    /// begins, since each runs its own batch.
    /// </summary>
    public override void Render()
    {
        base.Render();
        
        RpgPixelHudRenderer.End();
        
        var graphicsD = Engine.Graphics.GraphicsDevice;
        var sb =  Draw.SpriteBatch;

        Effect spaceDust = SantasGifts25GFX.SpaceDustEffect;

        // The null-conditional calls let rendering continue without the nebula parameters if the
        // effect or a parameter is missing.
        spaceDust?.Parameters["Dimensions"]?.SetValue(new Vector2(RpgBuffers.LowresShaders.Width, RpgBuffers.LowresShaders.Height));
        spaceDust?.Parameters["Time"]?.SetValue(shaderTimer);
        spaceDust?.Parameters["Opacity"]?.SetValue(NebulaOpacity);

        // Noise and star textures are bound to sampler slots 1 to 3; slot 0 is left for the buffer
        // drawn with sb.Draw.
        graphicsD.Textures[1] = GFX.Game["rpg/pixelhud/space/randomnoise"].Texture.Texture_Safe;
        graphicsD.Textures[2] = GFX.Game["rpg/pixelhud/space/whitenoise"].Texture.Texture_Safe;
        graphicsD.Textures[3] = GFX.Game["rpg/pixelhud/space/stars"].Texture.Texture_Safe;

        RpgPixelHudRenderer.Begin(spaceDust);
        
        sb.Draw(RpgBuffers.LowresShaders, Vector2.Zero, Color.White);
        
        RpgPixelHudRenderer.End();
        
        RpgHiresRenderer.Begin();

        // The name and both descriptions follow the current selection and fade in with
        // ConstellationDescriptionOpacity, so they stay hidden until the intro ends.
        ActiveFont.Draw("~ = " + SelectedConst.Name + " = ~", new Vector2(960, 714f), Vector2.One / 2f, Vector2.One * 1.5f, Color.Gold * ConstellationDescriptionOpacity);
        ActiveFont.Draw(SelectedConst.Description, new Vector2(960, 834f), Vector2.One / 2f, Vector2.One, Color.Lime * ConstellationDescriptionOpacity);
        ActiveFont.Draw(SelectedConst.Description2, new Vector2(960, 906f), Vector2.One / 2f, Vector2.One, Color.IndianRed * ConstellationDescriptionOpacity);

        RenderInteractButton();

        RpgHiresRenderer.End();
        
        RpgPixelHudRenderer.Begin();

        // Panels are 90 wide with 16-unit gaps: 9 to 99, 115 to 205, 221 to 311. The middle one is
        // centred on x = 160 and sits 25 higher than the outer two. Sprites are inset 5 units from
        // each panel's corner.
        Draw.Rect(Constellation1Position, ConstellationSize.X, ConstellationSize.Y, Color.Black * .75f * Constellation1Opacity);
        Draw.HollowRect(Constellation1Position, ConstellationSize.X, ConstellationSize.Y, CurrentSelected == 0 ? GetSelectedColor() * Constellation1Opacity : DeselectedOutlineColor * Constellation1Opacity);
        Constellations[0].Sprite.Draw(Constellation1Position + Vector2.One * 5, Vector2.Zero, Color.White * Constellation1Opacity);
        
        Draw.Rect(Constellation2Position, ConstellationSize.X, ConstellationSize.Y, Color.Black * .75f * Constellation2Opacity);
        Draw.HollowRect(Constellation2Position, ConstellationSize.X, ConstellationSize.Y, CurrentSelected == 1 ? GetSelectedColor() * Constellation2Opacity : DeselectedOutlineColor * Constellation2Opacity);
        Constellations[1].Sprite.Draw(Constellation2Position + Vector2.One * 5, Vector2.Zero, Color.White * Constellation2Opacity);
        
        Draw.Rect(Constellation3Position, ConstellationSize.X, ConstellationSize.Y, Color.Black * .75f * Constellation3Opacity);
        Draw.HollowRect(Constellation3Position, ConstellationSize.X, ConstellationSize.Y, CurrentSelected == 2 ? GetSelectedColor() * Constellation3Opacity : DeselectedOutlineColor * Constellation3Opacity);
        Constellations[2].Sprite.Draw(Constellation3Position + Vector2.One * 5, Vector2.Zero, Color.White * Constellation3Opacity);

        // The divider lines grow outward from x = 160; at full width they span 32 to 288.
        float halfWidth = 128f * ConstellationLineWidth;
        Draw.Line(new Vector2(160f - halfWidth, 106f), new Vector2(160f + halfWidth, 106f), Color.White * ConstellationDescriptionOpacity, 1);
        Draw.Line(new Vector2(160f - halfWidth, 161f), new Vector2(160f + halfWidth, 161f), Color.White * ConstellationDescriptionOpacity, 1);
    }

    /// <summary>
    /// Puts the prompt's bottom-right corner 40 pixels in from the bottom-right of a 1920 by 1080
    /// screen, using the prompt's own size.
    /// </summary>
    private void RenderInteractButton()
    {
        var selectButton = Input.GuiButton(FKey, "Wish");

        var buttonWidth = selectButton.Width;
        var buttonHeight = selectButton.Height;
        var padding = 40f;

        var screenWidth = 1920;
        var screenHeight = 1080;

        var position = new Vector2(screenWidth - buttonWidth - padding, screenHeight - buttonHeight - padding);
        
        selectButton.Draw(position, Vector2.Zero, Color.White * ConstellationDescriptionOpacity);
    }

    /// <summary>
    /// Remaps the sine of colorTimer from -1..1 to 0..1. Because colorTimer grows at 4 per second,
    /// the outline pulses from white to light blue and back about every 1.57 seconds.
    /// </summary>
    private Color GetSelectedColor()
    {
        // value for lerping between the two outline colors
        var t = (float)Math.Sin(colorTimer) * 0.5f + 0.5f;
        // Lerps between the two colors based upon the period
        return Color.Lerp(SelectedOutlineColor, SelectedOutlineColor2, t);
    }
}
