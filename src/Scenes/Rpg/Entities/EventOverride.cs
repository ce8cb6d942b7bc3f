/*
 * When the entity wakes, the current music stops, and after a two-second silence the given audio
 * event starts as music. The coroutine is removed when it finishes.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class EventOverride : RoguelikeEntity
{
    private string EventId;

    public EventOverride(Vector2 position, string eventId) : base(position)
    {
        EventId = eventId;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Add(new Coroutine(PlayMusicRoutine(EventId), true));
    }

    private IEnumerator PlayMusicRoutine(string eventId)
    {
        Audio.SetMusic(null);
        yield return 2f;
        Audio.SetMusic(eventId);
    }
}
