/*
 * While the player is inside, copies this trigger's top speed, acceleration time, deceleration
 * time and sprite into the shared static Airship settings and switches the player into the airship
 * state. A disabled instance instead returns a player who is in that state to the normal state.
 * The coversScreen option stretches the box over the whole level once the trigger joins the scene.
 * The values are pushed again on enter and on every stay frame, so whichever trigger the player is
 * touching decides them.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.States;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Triggers;

[Tracked]
[CustomEntity("SantasGifts25/AirshipTrigger")]
public class AirshipTrigger : Trigger
{
    readonly bool enable;
    readonly bool coverScreen;
    readonly float topSpeed;
    readonly float accelTime;
    readonly float decelTime;
    readonly string sprite;

    public AirshipTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        // enable defaults to true, so a trigger placed without the field turns the airship on.
        enable = data.Bool("enable", true);
        coverScreen = data.Bool("coversScreen");

        topSpeed = data.Float("topSpeed", 250);
        accelTime = data.Float("accelTime", 0.2f);
        decelTime = data.Float("decelTime", 0.2f);

        sprite = data.Attr("sprite", "welvitia_airship");
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Rectangle bounds = (scene as Level).Bounds;
        if (coverScreen)
        {
            // Starting 24 pixels above the room and adding 32 to its height makes the box reach 24
            // pixels above and 8 below the level, so a player just past either edge still counts
            // as inside.
            Position = new Vector2(bounds.X, bounds.Y - 24);
            Collider.Width = bounds.Width;
            Collider.Height = bounds.Height + 32;
        }
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        if (enable)
        {
            Airship.topSpeed = topSpeed;
            Airship.accelTime = accelTime;
            Airship.decelTime = decelTime;
            Airship.sprite = sprite;
            // Only a non-negative state index is assigned; with a negative AirshipState the
            // settings are still copied but the player's state is left alone.
            if (Airship.AirshipState >= 0)
                player.StateMachine.State = Airship.AirshipState;
        }
        else if (player.StateMachine.state == Airship.AirshipState)
            player.StateMachine.State = Player.StNormal;
    }

    public override void OnStay(Player player)
    {
        base.OnStay(player);
        if (enable)
        {
            Airship.topSpeed = topSpeed;
            Airship.accelTime = accelTime;
            Airship.decelTime = decelTime;
            Airship.sprite = sprite;
            if (Airship.AirshipState >= 0)
                player.StateMachine.State = Airship.AirshipState;
        }
        else if (player.StateMachine.state == Airship.AirshipState)
            player.StateMachine.State = Player.StNormal;
    }
}
