/*
 * Three spin choices, Clockwise, CounterClockwise and None, with values 0, 1 and 2.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities
{
    public enum PinwheelSpinDirection
    {
        Clockwise,
        CounterClockwise,
        None
    }
}
