// Stand-in for the game's TalkComponent, its prompt entity TalkComponentUI and HoverDisplay.
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>
/// A talk spot on an entity: while the player overlaps Bounds (relative to the entity) and presses Input.Talk,
/// OnTalk is called with the player. Only one spot (PlayerOver) is talked to at a time.
/// </summary>
[Tracked]
public class TalkComponent : Component {
    public static TalkComponent PlayerOver;

    public Rectangle Bounds;
    public Vector2 DrawAt;
    public Action<Player> OnTalk;
    public bool Enabled = true;
    public TalkComponentUI UI;
    public HoverDisplay HoverUI;
    public float hoverTimer;
    public float cooldown;
    public float disableDelay;

    public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk, HoverDisplay hoverDisplay = null) : base(true, true) {
        Bounds = bounds;
        DrawAt = drawAt;
        OnTalk = onTalk;
        HoverUI = hoverDisplay ?? new HoverDisplay();
    }

    public override void Update() {
        if (UI == null) Entity.Scene.Add(UI = new TalkComponentUI(this));
        Player player = Scene.Tracker.GetEntity<Player>();
        bool over = disableDelay < 0.05f && player != null
            && player.CollideRect(new Rectangle((int)Entity.X + Bounds.X, (int)Entity.Y + Bounds.Y, Bounds.Width, Bounds.Height))
            && (PlayerOver == null || PlayerOver == this);
        if (over) hoverTimer += Engine.DeltaTime;
        else if (UI.Highlighted) hoverTimer = 0f;
        if (PlayerOver == this && !over) PlayerOver = null;
        else if (over) PlayerOver = this;
        if (over && cooldown <= 0f && Input.Talk.Pressed && Enabled && !Scene.Paused) {
            cooldown = 0.1f;
            OnTalk?.Invoke(player);
        }
        if (over) cooldown -= Engine.DeltaTime;
        disableDelay = Enabled ? 0f : disableDelay + Engine.DeltaTime;
        UI.Highlighted = over && hoverTimer > 0.1f;
    }

    /// <summary>A fresh prompt each time the spot is put on an entity.</summary>
    public override void Added(Entity entity) {
        base.Added(entity);
        UI = null;
    }

    /// <summary>Takes the prompt away but keeps UI set, so a talk callback that removes its own spot lets the Update that called it finish.</summary>
    public override void Removed(Entity entity) {
        if (PlayerOver == this) PlayerOver = null;
        UI?.RemoveSelf();
        base.Removed(entity);
    }

    public override void EntityRemoved(Scene scene) {
        Forget();
        base.EntityRemoved(scene);
    }

    public override void SceneEnd(Scene scene) {
        Forget();
        base.SceneEnd(scene);
    }

    private void Forget() {
        if (PlayerOver == this) PlayerOver = null;
        UI?.RemoveSelf();
        UI = null;
    }

    /// <summary>What the prompt shows: its texture, where the button sits, and its sounds.</summary>
    public class HoverDisplay {
        public MTexture Texture;
        public string SfxIn = "event:/ui/game/hotspot_main_in";
        public string SfxOut = "event:/ui/game/hotspot_main_out";
    }

    /// <summary>The prompt over a talk spot: slides in while highlighted, out otherwise.</summary>
    public class TalkComponentUI : Entity {
        public TalkComponent Handler;
        public float slide;
        public float timer;
        private bool highlighted;

        public TalkComponentUI(TalkComponent handler) {
            Handler = handler;
            AddTag(Tags.HUD | Tags.PauseUpdate);
        }

        public bool Highlighted {
            get => highlighted;
            set {
                if (highlighted == value) return;
                highlighted = value;
                Audio.Play(value ? Handler.HoverUI.SfxIn : Handler.HoverUI.SfxOut);
            }
        }

        public override void Update() {
            base.Update();
            timer += Engine.DeltaTime;
            slide = Calc.Approach(slide, highlighted ? 1f : 0f, Engine.DeltaTime * 4f);
            if (Handler.Entity == null) RemoveSelf();
        }

        public override void Render() { }
    }
}
