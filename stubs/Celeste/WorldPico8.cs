// Stand-in for the game's built-in PICO-8 emulator namespace (imported by the project, nothing in it is called).
using Monocle;

namespace Celeste.Pico8;

/// <summary>The PICO-8 emulator scene.</summary>
public class Emulator : Scene { }
