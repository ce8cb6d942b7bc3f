/*
 * Holds two scripted cutscenes. IntroCutscene first shows a HUD letter. The letter is drawn into
 * its own render target before each frame, eased in, scrolled through three positions by menu
 * input, and then eased out. After that it plays a window-break sequence, falling, a roll and
 * dialogue. OnEnd sets a session flag, blocks one entity from loading again and places the player
 * at a fixed point. AlexCutscene walks the player next to the first NavAgent in the level and
 * moves the camera to named frames at dialogue triggers. When it ends, it gives back control and
 * turns the failure message back on.
 */
using Celeste.Mod.SantasGifts25.ModImports;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle
{
    public class IntroCutscene : CutsceneEntity
    {
        public class Letter : Entity
        {
            /// <summary>
            /// The render target size and the text wrap width both come from the paper texture's
            /// size times this factor.
            /// </summary>
            public const float PaperScale = 1.5f;

            public MTexture paper;
            /// <summary>
            /// This is created lazily in BeforeRender and disposed in Removed or SceneEnd. EaseOut
            /// reads its Height, so BeforeRender must have run at least once before it.
            /// </summary>
            public VirtualRenderTarget target;

            public float rotation;
            public float timer;

            public bool easingOut;

            public float textDownscale = 1f;
            public float alpha = 1f;
            public float scale = 1f;
            /// <summary>
            /// This goes from 0 to 1 at 3 per second, so the transcription fades fully in or out in
            /// about a third of a second.
            /// </summary>
            public float transcription_alpha = 0f;

            public FancyText.Text transcription_text;
            public FancyText.Text transcription_view_text;

            public Letter()
            {
                Tag = Tags.HUD;
                paper = GFX.Gui["SSC2025/lilacisle/letter"];
                // The paper's scaled width minus a 120 px margin. The text is drawn at 0.75 scale,
                // so the wrap width is divided by 0.75. For a 400 px paper that gives 480 px on
                // screen and wrapping at 640 unscaled px.
                float textWidth = paper.Width * PaperScale - 120f;
                transcription_text = FancyText.Parse(Dialog.Get("SSC2025_lilacisle__intro_letter"), (int)(textWidth / 0.75f));
                transcription_view_text = FancyText.Parse(Dialog.Get("SSC2025_lilacisle__intro_letter_see_trans"), Engine.Width);
                // The hook lets the paper and transcription be drawn into the target before the
                // HUD pass, where Render draws the target.
                Add(new BeforeRenderHook(BeforeRender));
            }

            public IEnumerator EaseIn()
            {
                Audio.Play("event:/game/03_resort/memo_in");
                // The letter rises from below the screen at three quarters of its width to 150 px
                // above the vertical centre.
                Vector2 from = new Vector2((float)Engine.Width * 0.75f, Engine.Height + 100);
                Vector2 to = new Vector2(Engine.Width * 0.75f, Engine.Height / 2 - 150);
                float rFrom = -0.1f;
                float rTo = 0.05f;
                float p = 0;
                while (p < 1f)
                {
                    Position = from + (to - from) * Ease.CubeOut(p);
                    alpha = Ease.CubeOut(p);
                    rotation = rFrom + (rTo - rFrom) * Ease.CubeOut(p);
                    yield return null;
                    // p grows only after each yield, so the first frame is drawn at p = 0 and the
                    // ease lasts about one second.
                    p += Engine.DeltaTime;
                }
            }

            public IEnumerator Wait()
            {
                float start = Position.Y;
                int index = 0;
                while (true)
                {
                    // index picks one of three scroll stops, each 400 px higher than the last.
                    float to = start - index * 400f;
                    // Each frame covers a part of the gap that leaves 1% of it after one second,
                    // whatever the frame rate. At 60 fps that is about 7.4% per frame.
                    Position.Y += (to - Position.Y) * (1f - (float)Math.Pow(0.01f, Engine.DeltaTime));
                    // Only one branch runs per frame. Confirm on index 1 moves to index 2 without
                    // closing, so closing from the top takes three confirms. Held-down repeats are
                    // ignored, so holding down does not skip pages.
                    if (Input.MenuUp.Pressed && index > 0)
                    {
                        index--;
                    }
                    else if (index < 2 && ((Input.MenuDown.Pressed && !Input.MenuDown.Repeating) || Input.MenuConfirm.Pressed))
                    {
                        index++;
                    }
                    else if (index >= 2 && Input.MenuConfirm.Pressed)
                    {
                        break;
                    }
                    yield return null;
                }
                Audio.Play("event:/ui/main/button_lowkey");
            }

            public IEnumerator EaseOut()
            {
                Audio.Play("event:/game/03_resort/memo_out");
                easingOut = true;
                Vector2 from = Position;
                // The end point is a full target height above the top edge, so the rotated letter
                // leaves the screen completely.
                Vector2 to = new Vector2(Engine.Width * 0.75f, -target.Height);
                float rFrom = rotation;
                float rTo = rotation + 0.1f;
                // The step is DeltaTime times 1.5, so the ease-out takes about two thirds of a
                // second.
                for (float p = 0; p < 1f; p += Engine.DeltaTime * 1.5f)
                {
                    Position = from + (to - from) * Ease.CubeIn(p);
                    alpha = 1 - Ease.CubeIn(p);
                    rotation = rFrom + (rTo - rFrom) * Ease.CubeIn(p);
                    yield return null;
                }
                // Removing the letter calls Removed, which frees the render target.
                RemoveSelf();
            }

            public void BeforeRender()
            {
                if (target == null)
                {
                    target = VirtualContent.CreateRenderTarget("ghost-memo", (int)(paper.Width * PaperScale), (int)(paper.Height * PaperScale));
                }
                Engine.Graphics.GraphicsDevice.SetRenderTarget(target);
                // The target is cleared each frame so old transcription pixels do not stay when
                // the alpha falls.
                Engine.Graphics.GraphicsDevice.Clear(Color.Transparent);
                Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                paper.Draw(Vector2.Zero);
                if (transcription_alpha > 0f)
                {
                    // The dark overlay reaches 4 px past every edge of the target and is at most
                    // 60% opaque.
                    Draw.Rect(-4f, -4f, (float)target.Width + 8f, (float)target.Height + 8f, Color.Black * transcription_alpha * 0.6f);
                    // The text is centred on the paper and 80 px from its top. Its 0.75 scale
                    // matches the wrap width worked out in the constructor.
                    transcription_text.Draw(new Vector2(paper.Width * 0.5f, 80), new Vector2(0.5f, 0f), Vector2.One * 0.75f * textDownscale, transcription_alpha);
                }
                Draw.SpriteBatch.End();
            }

            public override void Removed(Scene scene)
            {
                if (target != null)
                {
                    target.Dispose();
                }
                // The field is set to null after disposing, so a later Removed or SceneEnd does
                // not dispose the same target twice.
                target = null;
                base.Removed(scene);
            }

            public override void SceneEnd(Scene scene)
            {
                if (target != null)
                {
                    target.Dispose();
                }
                target = null;
                base.SceneEnd(scene);
            }

            public override void Update()
            {
                timer += Engine.DeltaTime;

                // Transcription shown while cancel is held
                if (Input.MenuCancel.Check && !easingOut)
                {
                    transcription_alpha = Calc.Approach(transcription_alpha, 1f, Engine.DeltaTime * 3f);
                }
                else
                {
                    transcription_alpha = Calc.Approach(transcription_alpha, 0f, Engine.DeltaTime * 3f);
                }
                
                base.Update();
            }

            public override void Render()
            {
                Level level = Scene as Level;
                // The letter is hidden while the game is frozen or paused, while the player is
                // dead, or while the cutscene is being skipped.
                if (level != null && (level.FrozenOrPaused || level.RetryPlayerCorpse != null || level.SkippingCutscene))
                {
                    return;
                }
                if (target != null)
                {
                    // Using the top centre as the origin makes the letter rotate around the middle
                    // of its top edge.
                    Draw.SpriteBatch.Draw(target, Position, target.Bounds, Color.White * alpha, rotation, new Vector2(target.Width, 0) / 2f, scale, 0, 0f);

                    if (!easingOut)
                    {
                        // The confirm prompt drops 6 px for the first quarter of every second of
                        // timer, which makes it bob.
                        GFX.Gui["textboxbutton"].DrawCentered(new Vector2(Engine.Width - 40, Engine.Height - 40 + (timer % 1f < 0.25f ? 6 : 0)));
                        Input.GuiButton(Input.MenuConfirm, Input.PrefixMode.Latest, "controls/keyboard/oemquestion").DrawJustified(new Vector2(Engine.Width - 40, Engine.Height - 80), new Vector2(0.5f, 0.5f), Color.White, 0.75f);
                        transcription_view_text.Draw(new Vector2(80, Engine.Height - 40), new Vector2(0, 0.5f), Vector2.One * 0.75f);
                        Input.GuiButton(Input.MenuCancel, Input.PrefixMode.Latest, "controls/keyboard/oemquestion").DrawJustified(new Vector2(40, Engine.Height - 40), new Vector2(0.5f, 0.5f), Color.White, 0.75f);
                    }
                }
            }
        }


        public Player Maddy;
        public ScreenCover screen_cover;
        public Letter LetterInstance;

        public IntroCutscene(Player maddy) : base(true, false)
        {
            Maddy = maddy;
        }

        public override void OnBegin(Level level)
        {
            // The screen cover hides the level while the letter is read. It is removed just before
            // the window breaks.
            level.Wipe.Percent = 1;
            Scene.Add(screen_cover = new ScreenCover());

            // The dummy state lets the cutscene move the player by hand.
            Maddy.StateMachine.State = Player.StDummy;
            
            Add(new Coroutine(Do()));
        }

        public override void OnEnd(Level level)
        {
            // The end state is set here, not in Do, so it is the same however the cutscene ends.
            LetterInstance.RemoveSelf();
            screen_cover.RemoveSelf();

            Maddy.StateMachine.State = Player.StNormal;
            Maddy.Speed = Vector2.Zero;
            // Every trigger the player is standing in is removed, so none of them fire once
            // control comes back.
            foreach (var trigger in Maddy.triggersInside)
            {
                trigger.RemoveSelf();
            }
            
            level.Session.SetFlag("complete_intro_cutscene", true);
            // Adding this EntityID keeps that entity from loading again for the rest of the
            // session.
            level.Session.DoNotLoad.Add(new EntityID("a-greenhouse-belltut", 934));
            level.ResetZoom();

            Maddy.Position = new Vector2(9323, -109);
            // Time rate is reset here in case the cutscene ended during the 0.2 slow motion.
            Engine.TimeRate = 1f;
        }

        public IEnumerator Do()
        {
            LetterInstance = new Letter();
            Level.Add(LetterInstance);
            // Waiting one frame lets the letter be added to the scene before its easing starts.
            yield return null;
            yield return LetterInstance.EaseIn();
            yield return LetterInstance.Wait();
            yield return LetterInstance.EaseOut();
            yield return 0.1f;

            Maddy.ForceCameraUpdate = true;
            Maddy.Position = CutsceneNode.Find("windowPos").Position;
            Maddy.DummyGravity = false;
            Vector2 breakpoint = CutsceneNode.Find("windowPos").Position;
            // Four cycles of 0.375 s each give 1.5 s of impact sounds behind the cover, followed
            // by a 0.8 s pause.
            for (int i = 0; i < 4; i++)
            {
                Maddy.Play("event:/char/madeline/dash_red_left");
                yield return 0.25f;
                Maddy.Play("event:/char/madeline/landing", "surface_index", 25f);
                yield return 0.05f;
                Maddy.Play("event:/char/madeline/jump");
                yield return 0.075f;
            }
            yield return 0.8f;
            screen_cover.RemoveSelf();
            yield return null;

            EventInstance e = Audio.CreateInstance("event:/game/03_resort/suite_bad_mirrorbreak");
            // The sound event starts 1000 ms into its timeline.
            e.setTimelinePosition(1000);
            e.start();
            Level.Flash(Color.White, true);
            Input.Rumble(RumbleStrength.Light, RumbleLength.FullSecond);
            Maddy.DummyGravity = true;
            Maddy.Facing = Facings.Left;
            Maddy.Position = CutsceneNode.Find("windowPos").Position;
            Maddy.Sprite.Play("fallFast");
            // The player is thrown left and down. With friction off, that speed holds until she
            // lands.
            Maddy.Speed = new Vector2(-720f, 160f);
            Maddy.DummyFriction = false;
            // Offsets go from -40 to 20 in steps of 4, which is 16 steps with 2 shards each. Each
            // shard flies along the angle of (-64, offsetY), so the spray fans out to the left.
            for (float offsetY = -40f; offsetY < 24f; offsetY += 4f)
            {
                (Scene as Level).Particles.Emit(DreamMirror.P_Shatter, 2, breakpoint + new Vector2(0f, offsetY + 4f), new Vector2(8f, 8f), Calc.Angle(new Vector2(-64f, offsetY)));
            }
            Celeste.Freeze(1f);
            yield return null;

            // Coroutine waits use scaled time, so this 0.2 s wait at rate 0.2 lasts about one real
            // second.
            Engine.TimeRate = 0.2f;
            yield return 0.2f;

            Engine.TimeRate = 1f;
            // The sequence waits for as long as it takes the player to land.
            while (!Maddy.OnGround())
            {
                yield return null;
            }

            // Auto-animation is off so the dummy state does not replace the roll and get-up
            // animations.
            Maddy.DummyAutoAnimate = false;
            Maddy.Sprite.Play("roll");
            yield return 0.1f;
            // Friction comes back on so the player slides to a stop during the 2 s wait.
            Maddy.DummyFriction = true;
            yield return 2f;
            Maddy.Sprite.Play("rollGetUp");
            yield return 1f;

            // THE DIALOGUE
            yield return Textbox.Say("SSC2025_lilacisle__intro_1", LookAtWatch, LookBack);

            // The dialogue runs LookAtWatch and LookBack at its triggers, in that order. The jump
            // only happens after it ends.
            Maddy.Jump();
            Maddy.DummyAutoAnimate = true;

            yield return 0.1f;
            // EndCutscene leads to OnEnd, which gives back control.
            EndCutscene(Level);
        }

        public IEnumerator LookAtWatch()
        {
            yield return Maddy.Sprite.PlayRoutine("watch_check");
        }

        public IEnumerator LookBack()
        {
            yield return Maddy.Sprite.PlayRoutine("watch_away");
        }
    }

    public class AlexCutscene : CutsceneEntity
    {
        public Player Maddy;
        public NavAgent.NavAgent Alex;

        public AlexCutscene(Player player) : base(true, false)
        {
            Maddy = player;
        }

        public override void OnBegin(Level level)
        {
            Maddy.StateMachine.State = Player.StDummy;

            // The first NavAgent in the level is used. The rest of the cutscene relies on the
            // level having one.
            Alex = level.Entities.FindFirst<NavAgent.NavAgent>();

            Add(new Coroutine(Do()));
        }

        public override void OnEnd(Level level)
        {
            Maddy.StateMachine.State = Player.StNormal;
            // Putting the player at the same 48 px offset that Do walks to gives the same layout
            // even if the walk was cut short.
            Maddy.X = Alex.X + 48f;

            Alex.Facing = Facings.Right;
            Alex.Collidable = true;
            // The agent becomes collidable again and its Hold component is turned back on once the
            // cutscene is over.
            Alex.Hold.Active = true;

            // Adding the zoom-back to the player lets it keep running apart from this cutscene
            // entity.
            Maddy.Add(new Coroutine(ExcamImports.Level_ZoomBack(Level, 1f)));

            // Re-enable failure message
            SantasGifts25Module.Session.BlockFailureMessage = false;
        }

        public IEnumerator Do()
        {
            float pos = Alex.X + 48f;
            // The walk and the first zoom run as separate coroutines, so they happen alongside the
            // dialogue instead of before it.
            Add(new Coroutine(Maddy.DummyWalkTo(pos)));
            Add(new Coroutine(CustomCutsceneTrigger.ZoomToFrame(Level, "zoomin")));
            // The dialogue triggers run AlexLookBack, ZoomToTorch and ZoomBack in order.
            yield return Textbox.Say("SSC2025_lilacisle__alex_meet", AlexLookBack, ZoomToTorch, ZoomBack);
            EndCutscene(Level);
        }

        public IEnumerator AlexLookBack()
        {
            yield return 0.1f;
            Alex.Facing = Facings.Right;
            yield return 0.5f;
        }

        public IEnumerator ZoomToTorch()
        {
            // The agent turns left to face the torch before the camera pans there. ZoomBack turns
            // it right again.
            Alex.Facing = Facings.Left;
            yield return 0.1f;
            yield return CustomCutsceneTrigger.ZoomToFrame(Level, "torch");
            yield return 0.1f;
        }

        public IEnumerator ZoomBack()
        {
            yield return CustomCutsceneTrigger.ZoomToFrame(Level, "zoomin");
            yield return 0.1f;
            Alex.Facing = Facings.Right;
            yield return 0.1f;
        }
    }

    
}
