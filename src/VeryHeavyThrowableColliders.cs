using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25
{
    public partial class VeryHeavyThrowable
    {
        /// <summary>
        /// One of the two feet of the sack: an 8 by 4 box at ground level, half above and half below
        /// the sack's bottom, beside its body. Offset 0 is the left foot (x -12..-4 from the centre),
        /// offset 16 the right one (x +4..+12). It finds the ground under that side (slipping) and a
        /// player standing beside the sack (dragging).
        /// Its climb blocker keeps the player from climbing the sack's side.
        /// </summary>
        internal partial class SlipCollider
        {
            public SlipCollider(VeryHeavyThrowable parent, int offset) : base(new Vector2(parent.CenterX, parent.Bottom))
            {
                this.parent = parent;
                this.offset = offset;
                Collider = new Hitbox(8f, 4f, offset - 12f, -2f);
                Tag = Tags.TransitionUpdate;
                Add(blocker = new ClimbBlocker(false));
            }

            public override void Update()
            {
                base.Update();
                // The foot follows the sack and goes with it.
                if (parent.Scene == null)
                {
                    RemoveSelf();
                    return;
                }
                Position = new Vector2(parent.CenterX, parent.Bottom);
            }
        }

        /// <summary>
        /// A 1 px strip just under the sack's body, as wide as it: finds whether anything is under it.
        /// </summary>
        internal partial class BottomCollider
        {
            public BottomCollider(VeryHeavyThrowable parent) : base(new Vector2(parent.CenterX, parent.Bottom))
            {
                this.parent = parent;
                Collider = new Hitbox(parent.Width, 1f, -parent.Width / 2f, 0f);
                Tag = Tags.TransitionUpdate;
            }

            public override void Update()
            {
                base.Update();
                if (parent.Scene == null)
                {
                    RemoveSelf();
                    return;
                }
                Position = new Vector2(parent.CenterX, parent.Bottom);
            }
        }
    }
}
