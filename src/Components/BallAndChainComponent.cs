using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.SantasGifts25.Entities;

namespace Celeste.Mod.SantasGifts25.Components;

/// <summary>
/// Sits on the player and keeps it within the ball's chain length, pulling the player back and
/// carrying some of its speed around the ball.
/// </summary>
internal class BallAndChainComponent : Component {

	public BallAndChain ball;

	private int framesAtMaxChainLength;

	// Whether to affect the character even if in Dummy state.
	public bool AffectPlayerDummy;

	private Player player => Entity as Player;

	public bool Attached => ball != null && player != null;

	public bool IsAtMaxChainLength
        {
            get
            {
                if (Attached)
		    return (ConnPtPlayer - ConnPtBall).LengthSquared() >= (ball.chainLength * ball.chainLength);
		return false;
            }
        }

	// Coords of connection point on player's body (approximately at midsection)
	public Vector2 ConnPtPlayer
	{
            get
            {
                return player.ExactPosition + new Vector2(0f, player.Height * -0.5f);
            }
        }

	// Coords of where the ball's chain connects to the body
	// Taking into account screen wraparound.
	public Vector2 ConnPtBall
        {
            get
            {
		return ball.ChainConnectionPhysicsPosition;
            }
        }

	public float DistBetweenPlayerAndBall => (ConnPtPlayer - ConnPtBall).Length();

	internal Vector2 debugVec = Vector2.Zero;

	public BallAndChainComponent() : base(true, false) {}

	public override void Update() {
		base.Update();
		if (!IsAtMaxChainLength) {
			return;
		}

		if (!AffectPlayerDummy && player.StateMachine.State == 11) {
			return;
		}

		Vector2 cpdir = (ConnPtPlayer - ConnPtBall).SafeNormalize();
		// The extra 0.01 keeps the squared distance at or above the limit after the move, so the
		// next frame still counts as at max length.
		Vector2 idealConnPtPlayer = ConnPtBall + cpdir * (ball.chainLength + 0.01f);
		Vector2 playerMove = idealConnPtPlayer - ConnPtPlayer;
		Vector2 speed = player.Speed - ball.Speed;

		// Whether player and ball are roughly at the same height
		float BAND_FACTOR = ball.chainLength  / 1.414f;
		bool horizBallAndPlayer = Math.Abs(ConnPtPlayer.Y - ConnPtBall.Y) < BAND_FACTOR;
		// When roughly level, only horizontal correction is applied, so the player keeps its own
		// vertical motion.
		if (horizBallAndPlayer) playerMove.Y = 0;

		// Make the player swing forward if they're pulling the ball forward.
		if (Vector2.Dot(idealConnPtPlayer - ConnPtBall, speed) > 0) {
			// Part of the relative speed along the chain; what remains is the sideways part.
			Vector2 contributiveSpeed = Vector2.Dot(speed, cpdir) * cpdir;
			Vector2 tsuribariSpeed = speed - contributiveSpeed;
			// Since dot products lose resolution at speed (removing the part of the dot in the tsuribari axis),
			// and theoretically any vector that isn't 0 should have a nonzero tsuribari axis,
			// it is often indicative that you are moving very little along tsuribari.
			// Removing the lowest axis in this case avoids the flicky rubber-band effect
			// that may result from removing the highest axis when the speeds are roughly the same.
			if (framesAtMaxChainLength <= 1)
				speed -= contributiveSpeed;
			else if (tsuribariSpeed.LengthSquared() > 100f)
				if (tsuribariSpeed.LengthSquared() > 1f) {
					debugVec = tsuribariSpeed.SafeNormalize() * speed.Length();
					speed = debugVec;
				}
			// Speeds above are relative to the ball, so the ball's speed is added back.
			var targetSpeed = ball.Speed + speed;
			if (horizBallAndPlayer) targetSpeed.Y = player.Speed.Y;
			player.Speed = targetSpeed;
			// A jump then takes on the ball's motion.
			player.LiftSpeed = ball.Speed;
		}

		player.MoveH(playerMove.X);
		if (!horizBallAndPlayer) player.MoveV(playerMove.Y);
	}

        /// <summary>
        /// Keeps one ball: a held one if any, else the one nearest the player. All others are
        /// removed. Does nothing while any ball is scripted (in transition under a cutscene).
        /// </summary>
        internal void DeduplicateBalls(Level level) {
		BallAndChain target = null;
		float targetDist = float.MaxValue;
		BallAndChain[] bals = (from b in level.Tracker.GetEntities<BallAndChain>() select (BallAndChain)b).ToArray();
                foreach(var bal in bals) {
                	if (bal != null)
                	if (bal.State == BallAndChain.States.Scripted) {
				return;
                    }
                    // Null balls and balls transitioning out are never chosen, so they get
                    // removed.
                    if (!(bal?.IsTransitioningOut ?? true)) {
			if (bal.Hold.Holder != null) {
				targetDist = 0;
				target = bal;
				break;
			}
			float thisDist = (player.Center - bal.Center).LengthSquared();
			if (thisDist < targetDist) {
				targetDist = thisDist;
				target = bal;
			}
                    }
                }
                foreach(var b in bals)
                    if (b != target)
                        b.RemoveSelf();
		ball = target;
		if (ball != null)
		    ball.BaCComponent = this;
	}
}
