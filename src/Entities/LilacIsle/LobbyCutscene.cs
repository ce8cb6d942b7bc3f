/*
 * A scripted lobby scene. The screen starts black, knocks sound in three bursts, the lights come
 * on and a letter slips in, and then the room's talk prompts and three overlay images are
 * revealed. OnBegin puts the player in state 11, adds a black HUD cover, and places the sprite and
 * images on their own entities. LoadSequence gathers and disables every active TalkComponent.
 * OnEnd either reveals them all at once when skipped, or enables only the leftmost one and reveals
 * the rest after it is used. A level flag makes later loads skip straight to the end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle {
    public class LobbyCutscene : CutsceneEntity {
        public Player maddy;
        public ScreenCover cover;
        public bool lights_on;
        public Sprite LobbySprite;
        public Image Journal, Prompt, Return;
        /// <summary>
        /// These are filled by LoadSequence and re-enabled by MakeVisible. The list stays empty if
        /// the sequence skipped before collecting them.
        /// </summary>
        public List<TalkComponent> interactibles;
        public Coroutine Cutscene;
        public TalkComponent leftmost;

        public LobbyCutscene(Player maddy) : base(true) {
            this.maddy = maddy;
            var frames = GFX.Game.GetAtlasSubtextures("objects/SSC2025/lilacisle/lobby_obj");
            LobbySprite = new Sprite(null, "objects/SSC2025/lilacisle/") {
                animations = {
                    { "knock", new Sprite.Animation() {
                        Delay = 0.05f,
                        Frames = frames.Slice(0, 6).ToArray()
                    } },
                     { "slip_letter", new Sprite.Animation() {
                        Delay = 0.1f,
                        Frames = frames.Slice(6, 15).ToArray()
                    } },
                    { "letter_flat", new Sprite.Animation() {
                        Frames = [frames[20]]
                    } }
                }
            };
            LobbySprite.Origin = new Vector2(0f, 31);
            LobbySprite.Visible = false;
            Journal = new Image(GFX.Game["objects/SSC2025/lilacisle/lobby_journal"]);
            Prompt = new Image(GFX.Game["objects/SSC2025/lilacisle/lobby_prompt"]);
            Return = new Image(GFX.Game["objects/SSC2025/lilacisle/lobby_return"]);
            
        }

        public override void OnBegin(Level level) {
            Position = Vector2.Zero;
            level.onCutsceneSkipResetZoom = false;
            level.Add(cover = new ScreenCover());
            maddy.StateMachine.State = 11;


            // The coroutine's first step waits one frame, so interactibles, created below, exists
            // before it is used.
            Add(Cutscene = new Coroutine(LoadSequence()));

            
            interactibles = new List<TalkComponent>();

            // Each visual goes on its own level entity rather than this cutscene, so it remains
            // after OnEnd calls RemoveSelf. Depth sets the layering: the prompt at -15000 is in
            // front, the journal at 40 and the return image at 50 are further back.
            Entity sprite_ = new Entity() { Position = Vector2.Zero };
            level.Add(sprite_);
            sprite_.Add(LobbySprite);
            LobbySprite.Position = CutsceneNode.Find("sprite_pos").Position;

            Entity journal_ = new Entity() { Depth = 40 };
            level.Add(journal_);
            journal_.Add(Journal);
            Journal.Position = CutsceneNode.Find("journal_pos").Position;

            Entity prompt_ = new Entity() { Depth = -15000 };
            prompt_.Add(Prompt);
            level.Add(prompt_);
            Prompt.Position = CutsceneNode.Find("prompt_pos").Position;

            Entity Return_ = new Entity() { Depth = 50 };
            Return_.Add(Return);
            level.Add(Return_);
            Return.Position = CutsceneNode.Find("return").Position;

            Return.Visible = Prompt.Visible = Journal.Visible = false;
        }

        public override void Update() {
            base.Update();
            // Tints the player orange every frame for as long as the cutscene entity exists.
            maddy.Sprite.Color = Color.Orange;
        }

        public void MakeVisible() {
            Audio.SetMusicParam("fade", 1f);
            foreach (TalkComponent interactible in interactibles) {
                interactible.Enabled = true;
                interactible.Visible = interactible.Active = true;
            }
            Return.Visible = Prompt.Visible = Journal.Visible = true;
            // The images start fully transparent and VisibleRoutine fades them in over one second.
            // It runs on the return image's entity because this cutscene removes itself at the end
            // of OnEnd.
            Return.Color = Prompt.Color = Journal.Color = Color.White * 0f;
            Return.Entity.Add(new Coroutine(VisibleRoutine()));
        }

        public IEnumerator VisibleRoutine() {
            for (float t = 0f; t < 1f; t += Engine.DeltaTime) {
                Return.Color = Prompt.Color = Journal.Color = Color.White * t;
                yield return null;
            }
            Return.Color = Prompt.Color = Journal.Color = Color.White;
        }

        public override void OnEnd(Level level) {
            maddy.Facing = Facings.Left;
            TurnOnLights();
            // The player is released only if still in state 11; any other state is left alone.
            if (maddy.StateMachine.State == 11) {
                maddy.StateMachine.State = 0;
            }
            if (WasSkipped) {
                MakeVisible();
            } else {

                // MaxBy on negated X picks the smallest X. On an empty list it returns null, hence
                // the check.
                leftmost = interactibles.MaxBy(t => -t.Entity.X);
                if (leftmost != null) {
                    leftmost.Enabled = true;
                    leftmost.Visible = true;
                    leftmost.Active = true;

                    // Talking to the leftmost prompt reveals the rest. AddVisRoutine unsubscribes
                    // itself, so the reveal happens only once.
                    leftmost.OnTalk += AddVisRoutine;
                }
            }

            // The letter ends up lying flat at its node whether or not the scene was skipped.
            LobbySprite.Visible = true;
            LobbySprite.Play("letter_flat");
            LobbySprite.Position = CutsceneNode.Find("sprite_pos").Position;

            RemoveSelf();
            level.Camera.Position = maddy.CameraTarget;
            level.Session.LevelFlags.Add("played_lilacisle_lobby_ssc4_cutscene"); // make the intro cutscene not play/flag it as played
        }

        public void AddVisRoutine(Player a) {
            // Runs on the player, because by now this cutscene entity has been removed.
            maddy.Add(new Coroutine(VisibilityCoroutine()));
            leftmost.OnTalk -= AddVisRoutine;
        }

        public IEnumerator VisibilityCoroutine() {
            yield return 1f; // wait for the cutscene to exit out (because of a 1f wait in acknowledge)
            while (maddy.StateMachine.State == 11)
                yield return null; // wait until the player is out of the cutscene

            MakeVisible();
        }

        public void TurnOnLights() {
            // Both LoadSequence and OnEnd call this, so the flag makes the sound and the cover
            // removal happen only once.
            if (!lights_on) {
                Audio.Play("event:/game/general/cassette_block_switch_1");
                cover.RemoveSelf();
                lights_on = true;
            }
        }
        
        public IEnumerator LoadSequence() {
            yield return null;
            // OnEnd sets this flag, so on a repeat visit the scene skips at once, before any talk
            // components are collected.
            if (Level.Session.GetLevelFlag("played_lilacisle_lobby_ssc4_cutscene")) {
                // nah immediately stop lol
                SkipCutscene(Level);
                yield break;
            }

            foreach (Entity Entity in Scene.Entities) {
                foreach (Component component in Entity.Components) {
                    // Only components active at this moment are collected, and each is switched
                    // off until the reveal.
                    if (component is TalkComponent t && t.Active) {
                        interactibles.Add(t);
                        t.Enabled = false;
                        t.Active = t.Visible = false;
                    }
                }
            }

            yield return 1f;

            // Timing: three knocks 0.25 s apart, two seconds, four knocks, two seconds, then the
            // lights.
            Vector2 pos = CutsceneNode.Find("knock_pos").Position;
            int i = 0; // we can't use for loops because of camera shakes
            while (i < 3) {
                Audio.Play("event:/game/03_resort/platform_vert_end", pos);
                yield return 0.25f;
                i++;
            }

            // second part
            yield return 2f;

            i = 0;
            while (i < 4) {
                Audio.Play("event:/game/03_resort/platform_vert_end", pos);
                yield return 0.25f;
                i++;
            }

            yield return 2f;

            maddy.Facing = Facings.Right;
            TurnOnLights();
            yield return 0.7f;

            maddy.Facing = Facings.Left;
            yield return 0.3f;

            LobbySprite.Visible = true;
            
            i = 0;
            while (i < 6) {
                Audio.Play("event:/game/03_resort/platform_vert_end", pos);
                LobbySprite.Play("knock", true);
                Level.Shake(0.1f);
                yield return null; // wait a frame to make sure it renders
                // One frame plus 0.25 seconds minus one frame keeps each loud knock 0.25 seconds
                // after the previous one, with its animation restart and shake.
                yield return 0.25f - Engine.DeltaTime;
                i++;
            }

            yield return 1.6f;

            Audio.Play("event:/game/03_resort/memo_out");
            Audio.Play("event:/game/general/strawberry_wingflap");
            // Waits for the slip animation to play through before the final pause.
            yield return LobbySprite.PlayRoutine("slip_letter");

            yield return 0.5f;

            EndCutscene(Level);
        }

        //useful for debug
        public IEnumerator KnockSequence() {
            Vector2 pos = CutsceneNode.Find("knock_pos").Position;
            while (true) {
                for (int i = 0; i < 3; i++) {
                    Audio.Play("event:/game/03_resort/platform_vert_end", pos);
                    yield return 0.25f;
                }

                yield return 2f;
            }
        }
    }

    public class ScreenCover : Entity {
        public ScreenCover() : base(new Vector2(-4, -4)) {
            // 4 larger than 1920x1080 to cover all bullshit overscan
            Tag |= Tags.HUD;
        }

        /// <summary>
        /// Draws at fixed screen coordinates regardless of Position. TurnOnLights removes this
        /// entity.
        /// </summary>
        public override void Render() {
            base.Render();
            Draw.Rect(-4, -4, 1920f + 8, 1080 + 8, Color.Black);
        }
    }
}
