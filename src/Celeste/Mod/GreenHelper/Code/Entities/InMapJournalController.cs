/*
 * When the journal bind is pressed, no journal is open and the player is in the normal state on
 * safe ground, this freezes the player and opens an in-map journal for them.
 */
namespace Celeste.Mod.GreenHelper.Code.Entities;

[CustomEntity("SantasGifts25/InMapJournal")]
public class InMapJournalController : Entity
{

	public override void Update()
	{
		base.Update();
		if (SantasGifts25Module.Settings.InMapJournalBind.Pressed)
		{
			InMapJournal? journal = Scene.Tracker.GetEntity<InMapJournal>();
			Player? player = Scene.Tracker.GetEntity<Player>();

			if (journal == null && player != null && player.StateMachine == Player.StNormal && player.OnSafeGround)
			{
				// Drop lets go of any held item before the player is switched to the dummy state.
				player.Drop();
				player.StateMachine.State = Player.StDummy;
				Scene.Add(new InMapJournal(player));
			}
		}
	}
}
