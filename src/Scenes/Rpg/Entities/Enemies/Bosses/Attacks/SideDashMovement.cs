/*
 * Moves the boss in a two-leg dash: first to the side wall farther from the player, then straight
 * across to the opposite wall, both at the room's mid height. Execute works out both targets once
 * and starts the first path. Update, overridden from BasicMovement, counts down the move timer and
 * pauses unless the enemy is Attacking. On arrival it moves CurrentPhase from FirstSide to
 * SecondSide to Done, finding a new path for the second leg and stopping after it.
 * ChooseTargetPosition reads CurrentPhase to choose which stored target to hand back.
 */
using System.Linq;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;


namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks {
    // MOVEMENT
    public class SideDashMovement : BasicMovement
    {
        /// <summary>
        /// The legs run in declaration order, and once the phase reaches Done it is not changed
        /// again until Execute resets it.
        /// </summary>
        public enum AttackPhase {
            FirstSide,
            SecondSide,
            Done
        }
        
        private const float Padding = 18f;  // how far from the wall we want to go
        private const float Width = 24f;    // sprite width
        /// <summary>
        /// Public so other code can read how far the dash has got. Execute resets it to FirstSide.
        /// </summary>
        public AttackPhase CurrentPhase;
        private Vector2 FirstTarget; // target pos of the first phase
        private Vector2 SecondTarget; // target pos of the second phase, on the opposite side
        /// <summary>
        /// True when the player was on the right half of the room at the moment Execute ran.
        /// </summary>
        private bool LeftSideFirst; 

        /// <summary>
        /// Waypoint and stop distances are tighter here (2 pixels) than in GotoCorner's 4, so each
        /// leg ends closer to its wall point.
        /// </summary>
        public SideDashMovement() : base(8f, 2f)
        {
            CooldownLength = 0f;
            MaxPathfindDistance = 500f;
            PathfindStepSize = 500f;
            NextWaypointDist = 2f;
            StopDistance = 2f;
        }

        public override void Execute(){
            // Without a player, IsExecuting is left false, so Update does nothing and no dash
            // starts.
            if (Enemy.Player == null)
            {
                return;
            }
            IsExecuting = true;
            CurrentPhase = AttackPhase.FirstSide;

            RoomData currentRoom = Enemy.Player.CurrentRoomData;
            var roomOrigin = new Vector2((float)currentRoom.X, (float)currentRoom.Y);
            float roomWidth = currentRoom.Width;
            float roomHeight = currentRoom.Height;

            float roomMidpointX = roomOrigin.X + roomWidth / 2f;
            // Picks the side away from the player. A player exactly on the midpoint counts as
            // left, so the right wall comes first.
            LeftSideFirst = Enemy.Player.Position.X > roomMidpointX;

            // Subtracting 12, half of the 24-pixel sprite height, lines the sprite's vertical
            // center up with the middle of the room.
            float y = roomOrigin.Y + roomHeight / 2f - 12; 
            float leftX = roomOrigin.X + Padding;
            // For example, in a room at x = 0 that is 320 wide, leftX is 18 and rightX is 320 − 18
            // − 24 = 278.
            float rightX = roomOrigin.X + roomWidth - Padding - Width;

            if (LeftSideFirst)
            {
                FirstTarget = new Vector2(leftX, y);
                SecondTarget = new Vector2(rightX, y);
            }
            else
            {
                FirstTarget = new Vector2(rightX, y);
                SecondTarget = new Vector2(leftX, y);
            }
            
            Pathfind(true);
            MoveTimer = MoveDuration;
            
        }

        protected override Vector2 ChooseTargetPosition()
        {
            if (Enemy.Player == null)
            {
                return Enemy.Position;
            }

            // SecondSide and Done both resolve to SecondTarget, so after the dash ends the target
            // stays on the far wall.
            if (CurrentPhase != AttackPhase.FirstSide)
            {
                return SecondTarget;
            }
            else
            {
                return FirstTarget;
            }
        }

        public override void Update()
        {
            if (Enemy.Player == null)
            {
                return;
            }

            // While on cooldown, only the timer counts down, and nothing moves or changes phase.
            if (OnCooldown)
            {
                CooldownTimer -= Engine.DeltaTime;
                return;
            }

            if (!IsExecuting)
            {
                return;
            }

            // When the move timer runs out we want to stop moving
            if (Moving)
            {
                // The move timer caps how long a leg can take. When it runs out, the movement
                // stops even if the wall point was never reached.
                MoveTimer -= Engine.DeltaTime;
                if (MoveTimer <= 0f)
                {
                    Stop();
                    return;
                }
            }

            // Movement pauses while the enemy is in any state other than Attacking, such as
            // spawning.
            if (!Moving || Enemy.State != Enemies.Enemy.EnemyState.Attacking)
            {
                return;
            }

            // Check if there is no target player
            if (Enemy.Player == null)
            {
                return;
            }

            Vector2 targetPos = ChooseTargetPosition();
            float distanceToTarget = Vector2.Distance(Enemy.Position, targetPos);
            // Counts as arrived once the enemy is within StopDistance (2 pixels) of the target.
            if (distanceToTarget < StopDistance)
            {
                // if we've arrived, switch phases
                // if in the second phase, we are done
                switch (CurrentPhase)
                {
                    case AttackPhase.FirstSide:
                        CurrentPhase = AttackPhase.SecondSide;
                        path.Clear();
                        // The old path is cleared first, so the new path from Pathfind leads to
                        // SecondTarget, which ChooseTargetPosition now returns.
                        Pathfind(true);
                        break;
                    case AttackPhase.SecondSide:
                        CurrentPhase = AttackPhase.Done;
                        path.Clear();
                        Stop();
                        break;
                }

            }
            
            // Once Done, the path is cleared and Stop is called on every frame that reaches this
            // point, so FollowPath has nothing left to follow.
            if (CurrentPhase == AttackPhase.Done)
            {
                path.Clear();
                Stop();
            }

            // Moves along the current path toward the active leg's target.
            FollowPath();
        }
    }
}
