// Stand-in for the MaxHelpingHand mod's session type (named by a `using static`; nothing of it is read).
namespace Celeste.Mod.MaxHelpingHand.Module;

public class MaxHelpingHandModuleSession { }
