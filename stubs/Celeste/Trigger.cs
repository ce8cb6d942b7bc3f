// Stand-in for the game's Trigger: an area whose OnEnter/OnStay/OnLeave the player raises when it overlaps.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

[Tracked(true)]
public abstract class Trigger : Entity {
    public bool Triggered;
    public bool PlayerIsInside { get; private set; }

    protected Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(data.Width, data.Height);
        Visible = false;
    }

    public virtual void OnEnter(Player player) => PlayerIsInside = true;
    public virtual void OnStay(Player player) { }
    public virtual void OnLeave(Player player) => PlayerIsInside = false;
}
