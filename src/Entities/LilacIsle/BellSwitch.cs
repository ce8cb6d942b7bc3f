/*
 * A touchable bell that acts as one Switch in the room's set. Player, holdable or seeker contact
 * calls Trigger, which activates the Switch; its OnActivate callback rings a pitched bell, wiggles
 * the sprite and starts a RING_TIME countdown. Update runs the countdown down and deactivates the
 * switch at zero, so the bell has to be rung again. Meanwhile ease blends the colours between the
 * inactive, active and finished states. Once the Switch reports finished, OnFinish sets Finished,
 * and from then on the bell only glows and emits fire particles.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle {
    [CustomEntity("SantasGifts25/BellSwitch")]
    public class BellSwitch : Entity {
        /// <summary>
        /// Pitch factor per note step: exp(Note * expMul) equals 2^(Note/12), so twelve steps
        /// double the pitch.
        /// </summary>
        public const float expMul = 0.05776226504666210911376880603464f, // float.Log(2) / 12
            RING_TIME = 3.5f;
        public float ease, timer;
        public Image Bg, Sprite;
        /// <summary>
        /// Seconds left before the switch turns itself off. It is reset to RING_TIME on every ring
        /// and counted down in Update only while the bell is activated and not finished.
        /// </summary>
        public float RemainingTime;
        public int Note;
        public Switch Switch;
        public Color inactiveColor = Calc.HexToColor("5fcde4"), activeColor = Color.White, finishColor = Calc.HexToColor("f141df");
        public Wiggler wiggler;
        private float pitch_shift = 1f;
        public float ringing_angle;
        public bool Finished;
        public BloomPoint bloom;

        public BellSwitch(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Depth = 2000;
            Add(Switch = new Switch(false));

            Add(new PlayerCollider(OnPlayer, null, new Hitbox(30, 30, -15, -15)));
            Add(bloom = new BloomPoint(0f, 16f));
            bloom.Alpha = 0f;
            Add(Bg = new Image(GFX.Game["objects/SSC2025/lilacisle/bell01"]).CenterOrigin());
            Add(Sprite = new Image(GFX.Game["objects/SSC2025/lilacisle/bell00"]));

            Sprite.Color = inactiveColor;
            Bg.Color = inactiveColor;

            Sprite.Position = new Vector2(0, -3f);
            Sprite.Origin = new Vector2(8, 5);
            Collider = new Hitbox(16, 16, -8, -8);

            Add(new HoldableCollider(OnHoldable, new Hitbox(20, 20, -10, -10)));
            Add(new SeekerCollider(OnSeeker, new Hitbox(24, 24, -12, -12)));
            Switch.OnActivate = () => OnActivate();
            Switch.OnDeactivate = OnDeactivate;
            Switch.OnFinish = OnFinish;
            Switch.OnStartFinished = () => ease = 1f;

            // The square root of the wiggle value keeps the swing large as it decays, with the
            // sign kept: v = 0.25 gives 0.5 * 0.6 = 0.3 radians.
            Add(wiggler = Wiggler.Create(RING_TIME, 4f, v => Sprite.Rotation = Math.Sign(v) * float.Sqrt(float.Abs(v)) * .6f));
            Add(new VertexLight(Color.White, 0.8f, 16, 32));
            Note = data.Int("note");

            // Note 0 gives 0.25, Note 12 gives 2 * 0.25 = 0.5, and Note 24 gives 1.0, which is the
            // unshifted pitch.
            pitch_shift = float.Exp(Note * expMul) * 0.25f;
        }

        public void OnSeeker(Seeker a) => Trigger();

        public void OnPlayer(Player a) => Trigger();

        public void OnHoldable(Holdable a) => Trigger();

        public override void Update() {
            base.Update();

            timer += Engine.DeltaTime * 8f;

            ease = Calc.Approach(ease, Switch.Finished || Switch.Activated ? 1f : 0f, Engine.DeltaTime * 2f);

            Sprite.Color = Color.Lerp(inactiveColor, Switch.Finished ? finishColor : activeColor, ease);
            // Brightness multiplier: at ease 0 it pulses between 0.5 and 1.0 with timer, and at
            // ease 1 it stays fixed at 1.0.
            Sprite.Color *= 0.5f + ((float)Math.Sin(timer) + 1f) / 2f * (1f - ease) * 0.5f + 0.5f * ease;
            Bg.Color = Sprite.Color;
            bloom.Alpha = ease;

            // A finished bell never counts down or deactivates. It only emits a fire particle on a
            // 5-pixel ring every 0.03 seconds.
            if (Finished) {
                if (Scene.OnInterval(0.03f)) { 
                    Vector2 pos = this.Position + new Vector2(0f, 1f) + Calc.AngleToVector(Calc.NextAngle(Calc.Random), 5f);
                    SceneAs<Level>().ParticlesBG.Emit(TouchSwitch.P_Fire, pos);
                }
            } else if (Switch.Activated) {
                RemainingTime -= Engine.DeltaTime;
                if (RemainingTime <= 0f) {
                    Switch.Deactivate();
                }
            }
        }

        public void Trigger() {
            if (Switch.Finished) return;
            if (Switch.Activated) {
                // Touching a bell that is already active rings it again and refills the timer, but
                // only once at least half a second has passed since the last ring (RemainingTime
                // below 3 of 3.5). The re-ring uses the smaller particle burst.
                if (RemainingTime < 3f) OnActivate(true);
                return;
            }
            if (Switch.Activate()) {
                SoundEmitter.Play("event:/game/general/touchswitch_last_oneshot");
                Add(new SoundSource("event:/game/general/touchswitch_last_cutoff"));
            }
        }

        public void OnActivate(bool smallParticles = false) {
            wiggler.Start();

            int count = smallParticles ? 8 : 32;
            for (int i = 0; i < count; i++) {
                float angle = Calc.Random.NextAngle();
                (Scene as Level).Particles.Emit(TouchSwitch.P_FireWhite, Position + Calc.AngleToVector(angle, 6f), angle);
            }

            var sound = Audio.Play("event:/game/03_resort/deskbell_again", this.Position);
            sound.setPitch(pitch_shift);
            sound.setVolume(1.5f);

            Sprite.Color = activeColor;
            Bg.Color = activeColor;
            RemainingTime = RING_TIME;
        }

        public void OnDeactivate() {
            Sprite.Color = inactiveColor;
            Bg.Color = inactiveColor;
        }

        public void OnFinish() {
            // Resetting ease to 0 makes Update fade from the inactive colour up to finishColor
            // instead of jumping straight to it.
            ease = 0f;
            Finished = true;
        }
    }
}
