/*
 * Three triggers edit the session's list of collected journal page image names as the player
 * enters them. One appends a page, one clears the list, and one replaces a listed page in place.
 * The list is shared session state, so the order in which the triggers are entered decides what it
 * holds.
 */
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts24.Code.Triggers;

[CustomEntity("SantasGifts25/CollectJournalPageTrigger")]
public class CollectJournalPageTrigger : Trigger
{
	private readonly string image;

	public CollectJournalPageTrigger(EntityData data, Vector2 offset)
		: base(data, offset)
	{
		image = data.Attr("image", "");
	}

	public override void OnEnter(Player player)
	{
		base.OnEnter(player);

		List<string> collection = SantasGifts25Module.Session.JournalPages;

		// The Contains check keeps names unique, so entering the trigger again adds nothing.
		if (!collection.Contains(image)) collection.Add(image);
	}
}

[CustomEntity("SantasGifts25/ResetJournalPageTrigger")]
public class ResetJournalPageTrigger : Trigger
{
	public ResetJournalPageTrigger(EntityData data, Vector2 offset)
		: base(data, offset)
	{
	}

	public override void OnEnter(Player player)
	{
		// The always-true predicate removes every entry.
		SantasGifts25Module.Session.JournalPages.RemoveAll(x => true);
	}
}

[CustomEntity("SantasGifts25/SwapJournalPageTrigger")]
public class SwapJournalPageTrigger : Trigger
{
	private readonly string image;
	private readonly string toSwap;

	public SwapJournalPageTrigger(EntityData data, Vector2 offset)
		: base(data, offset)
	{
		toSwap = data.Attr("toSwap", "");
		image = data.Attr("image", "");
	}

	public override void OnEnter(Player player)
	{
		base.OnEnter(player);

		List<string> collection = SantasGifts25Module.Session.JournalPages;

		int currentPage = collection.IndexOf(toSwap);

		// Swapping only when toSwap is listed and image isn't keeps the page's position and avoids
		// duplicates; for example, [a, b] with toSwap b and image c becomes [a, c].
		if (currentPage > -1 && !collection.Contains(image))
			collection[currentPage] = image;
	}
}
