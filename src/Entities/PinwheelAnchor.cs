/*
 * Pivot shared by a group of PinwheelBlocks. Blocks register through AddBlock, SpinAll passes a
 * non-None direction to each of them, and Join merges overlapping anchors of the same group into
 * one.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.SantasGifts25.Entities
{
    [Tracked(false)]
    public class PinwheelAnchor : Entity
    {
        internal int Group;

        internal bool Joined { get; private set; }

        internal List<PinwheelBlock> Blocks = [];

        private bool joinable = true;
        public int ID = -1;

        public PinwheelAnchor(Vector2 position, int group, int id) : base(position)
        {
            Depth = -9001;
            Collider = new Hitbox(1f, 1f, 0f, 0f);
            Group = group;
            ID = id;
        }

        public override void Render()
        {
            base.Render();
            // Uses the first block's anchor texture, so at least one block has to be added before
            // this renders.
            Blocks[0].pinwheelAnchorTexture.DrawCentered(Position);
        }

        public void AddBlock(PinwheelBlock block)
        {
            Blocks.Add(block);
        }

        public void SpinAll(PinwheelSpinDirection dir)
        {
            if (dir == PinwheelSpinDirection.None) return;

            foreach (var block in Blocks)
            {
                block.Spin(dir);
            }
        }

        public PinwheelAnchor Join()
        {
            Joined = true;
            // Looks for another anchor of the same group that can still join and overlaps this 1
            // px hitbox. If one is found, this anchor becomes unjoinable, removes itself, moves
            // all its blocks to the match and returns the match; otherwise it returns itself.
            var match = CollideAll<PinwheelAnchor>().Cast<PinwheelAnchor>().FirstOrDefault(a => a != null && a != this && a.joinable && a.Group == Group);

            if (match != null && match != this)
            {
                joinable = false;
                RemoveSelf();
                foreach (var block in Blocks)
                {
                    match.AddBlock(block);
                    block.Anchor = match;
                }
                return match;
            }
            return this;
        }
    }
}
