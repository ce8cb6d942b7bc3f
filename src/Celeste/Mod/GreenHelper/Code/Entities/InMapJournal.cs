namespace Celeste.Mod.GreenHelper.Code.Entities;

/// <summary>
/// The journal InMapJournalController opens: a HUD view of the pages collected this session
/// (Session.JournalPages, GUI texture paths). MenuLeft/MenuRight turn the pages; MenuCancel,
/// MenuJournal or the journal binding close it and give the player back the normal state.
/// </summary>
[Tracked]
public class InMapJournal : Entity
{
	private readonly Player player;

	public int PageIndex;

	public List<string> Pages => SantasGifts25Module.Session.JournalPages;

	public InMapJournal(Player player)
	{
		this.player = player;
		Tag = Tags.HUD;
	}

	public override void Update()
	{
		base.Update();

		if (Input.MenuLeft.Pressed && PageIndex > 0)
			PageIndex--;
		else if (Input.MenuRight.Pressed && PageIndex < Pages.Count - 1)
			PageIndex++;

		if (Input.MenuCancel.Pressed || Input.MenuJournal.Pressed || SantasGifts25Module.Settings.InMapJournalBind.Pressed)
			Close();
	}

	public void Close()
	{
		if (player.StateMachine.State == Player.StDummy)
			player.StateMachine.State = Player.StNormal;
		RemoveSelf();
	}

	public override void Render()
	{
		Draw.Rect(0f, 0f, 1920f, 1080f, Color.Black * 0.8f);
		if (PageIndex < Pages.Count)
			GFX.Gui[Pages[PageIndex]].DrawCentered(new Vector2(960f, 540f));
	}
}
