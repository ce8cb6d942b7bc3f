/*
 * Makes the boss travel to a random corner of the player's room and then fire fanned bursts of
 * orbs at the player. GotoCorner picks the corner on each Execute and never picks the one it used
 * last time. Its ChooseTargetPosition turns that corner into a point inside the room, set in by a
 * margin. TripleBurstAttack is a coroutine that fires four aimed fans, with a pause between each
 * one. GotoCornerAttack joins the two as a MoveAttack pattern, with health thresholds of 1 and
 * 0.5.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;


namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks{
    // MOVEMENT
    public class GotoCorner : BasicMovement
    {
        private const float Padding = 32f;  // how far from the wall we want to go
        private const float Width = 24f;    // sprite width
        private const float Height = 24f;   // sprite height
      
        /// <summary>
        /// TargetCorner keeps its value between executions, and Execute copies it into
        /// PreviousCorner before rolling a new one, so each move can be compared with the one
        /// before it.
        /// </summary>
        private Corner TargetCorner; // gets the corner to go to
        private Corner PreviousCorner;

        public GotoCorner() : base(4f, 4f)
        {
            CooldownLength = 0f;
            MaxPathfindDistance = 500f;
            PathfindStepSize = 500f;
            NextWaypointDist = 4f;
            StopDistance = 4f;
        }

        public override void Execute(){
            PreviousCorner = TargetCorner;

            // Next(0, 4) returns 0 to 3, and IntToCorner maps each value to one corner.
            TargetCorner = IntToCorner(Calc.Random.Next(0, 4));

            // If the roll matches the previous corner, it is swapped for the diagonally opposite
            // corner, so the same corner is never chosen twice in a row. For example, after
            // TopRight a roll of 1 gives TopRight, which becomes BottomLeft. Any other roll is
            // kept.
            switch (TargetCorner)
            {
                case (Corner.TopLeft):
                    if (PreviousCorner == Corner.TopLeft)
                    {
                        TargetCorner = Corner.BottomRight;
                    }
                    break;
                case (Corner.TopRight):
                    if (PreviousCorner == Corner.TopRight)
                    {
                        TargetCorner = Corner.BottomLeft;
                    }
                    break;
                case (Corner.BottomLeft):
                    if (PreviousCorner == Corner.BottomLeft)
                    {
                        TargetCorner = Corner.TopRight;
                    }
                    break;
                case (Corner.BottomRight):
                    if (PreviousCorner == Corner.BottomRight)
                    {
                        TargetCorner = Corner.TopLeft;
                    }
                    break;
                default:
                    TargetCorner = Corner.TopLeft;
                    break;
            }

            // The corner is fixed before the path is requested, and the move timer is reset to the
            // full MoveDuration for this trip.
            IsExecuting = true;
            Pathfind(true);
            MoveTimer = MoveDuration;
        }

        /// <summary>
        /// Maps 0, 1, 2 and 3 to TopLeft, TopRight, BottomLeft and BottomRight. Any other value
        /// falls back to TopLeft.
        /// </summary>
        private Corner IntToCorner(int corner)
        {
            switch (corner)
            {
                case (0):
                    return Corner.TopLeft;
                case (1):
                    return Corner.TopRight;
                case (2):
                    return Corner.BottomLeft;
                case (3):
                    return Corner.BottomRight;
                default:
                    return Corner.TopLeft;
            }
        }

        protected override Vector2 ChooseTargetPosition()
        {
            // Without a player there is no room to measure, so the enemy's own position is
            // returned and the target stays where it is.
            if (Enemy.Player == null)
            {
                return Enemy.Position;
            }
            // Corners are measured in the player's current room, in world coordinates from the
            // room's X and Y origin.
            RoomData currentRoom = Enemy.Player.CurrentRoomData;
            var roomOrigin = new Vector2((float)currentRoom.X, (float)currentRoom.Y);
            float roomWidth = currentRoom.Width;
            float roomHeight = currentRoom.Height;
            Vector2 targetCorner;
            switch (TargetCorner)
            {
                case Corner.TopLeft:
                    targetCorner = roomOrigin + new Vector2(Padding, Padding);
                    break;
                case Corner.TopRight:
                    // Width and Height are subtracted on the right and bottom edges, so the far
                    // side of the 24-pixel sprite also stays Padding from the wall. For example,
                    // in a 320 by 180 room at origin (0, 0), TopRight is (264, 32) and BottomRight
                    // is (264, 124).
                    targetCorner = roomOrigin + new Vector2(roomWidth - Width - Padding, Padding);
                    break;
                case Corner.BottomLeft:
                    targetCorner = roomOrigin + new Vector2(Padding, roomHeight - Height - Padding);
                    break;
                case Corner.BottomRight:
                    targetCorner = roomOrigin + new Vector2(roomWidth - Width - Padding, roomHeight - Height - Padding);
                    break;
                default:
                    targetCorner = roomOrigin + new Vector2(Padding, Padding);
                    break;
            }
            return targetCorner;
        }
    }
    
    
    // ATTACK
    public class TripleBurstAttack : BasicAttack
    {
        private const float Padding = 32f;  // how far from the wall we want to go
        private const float Width = 24f;    // sprite width
        private const float Height = 24f;   // sprite height

        /// <summary>
        /// The number of projectiles in each burst. GotoCornerAttack passes 5.
        /// </summary>
        private readonly int projectileCount;

        public TripleBurstAttack(int projectileCount) : base(0f, 0f)
        {
            this.projectileCount = projectileCount;
        }

        /// <summary>
        /// Builds a new looping orb sprite on every call. It is handed to each LinearProjectile as
        /// a delegate, not as a ready-made sprite.
        /// </summary>
        Sprite GetSprite(){
            Sprite Sprite = new Sprite(GFX.Game, "rpg/projectiles/orb/unsafe/");
			Sprite.AddLoop("idle", "orb", 0.32f);
			Sprite.Play("idle");
            return Sprite;
        }

        /// <summary>
        /// Returns a default-constructed ParticleType. Like GetSprite, it is passed as a delegate.
        /// </summary>
        ParticleType GetParticles(){
            return new ParticleType();
        }

        public override void Update()
        {
            base.Update();
        }

        public override IEnumerator Execute()
        {
            // With no player the coroutine ends at once, and base.Execute is not run either.
            if (Enemy.Player == null)
            {
                yield break;
            }

            // The total fan width is π/6 radians (30°), split evenly across projectileCount shots.
            float spreadAngle = (float)Math.PI / 6f;
            // The cast gives null for any enemy that is not a Butterfly, so the shadow animation
            // only plays on the boss.
            Butterfly Butterfly = Enemy as Butterfly;

            // Runs four bursts. The aim is taken again from the player's current position at the
            // start of each burst, so a moving player is tracked between bursts.
            for (int burstIndex = 0; burstIndex < 4; burstIndex++)
            {
                Enemy.Sprite.Play("onefire");
                Butterfly?.Shadow.Play("onefire");
                RpgPlayer Player = Enemy.Player;
                
                // Points from the enemy's center to the player's center. After Normalize it is a
                // unit direction that Calc.Angle turns into the base angle.
                Vector2 pointingPosition = Player.Center - Enemy.Center;
                pointingPosition.Normalize();

                // initiate charging
                Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.5f);
                Audio.Play("event:/char/badeline/handhold");

                // fire a burst
                for (int i = 0; i < projectileCount; i++)
                {
                    // calculate angle offset per projectile, -x to +x
                    Vector2 bulletDirection = Calc.AngleToVector(Calc.Angle(pointingPosition) + (i - projectileCount / 2f) * spreadAngle / projectileCount, 1f);
                    // With 5 projectiles, each offset is (i − 2.5) × 6°, which gives −15°, −9°,
                    // −3°, +3° and +9° from the aim. Each shot spawns 6 pixels along its own
                    // direction, starting from Position plus (4, 4).
                    Vector2 bulletPos = Enemy.Position + 4f * Vector2.One + bulletDirection * 6f;

                    // Projectiles are added to the enemy's scene as independent entities, so they
                    // keep existing after this coroutine ends.
                    Enemy.Scene.Add(new LinearProjectile(bulletPos, bulletDirection, 2.25f, 1, false, GetSprite, GetParticles, Calc.HexToColor("d83843")));
                }

                // pause before the next burst
                if (burstIndex < 3) // dont pause after last burst
                {
                    // Waits 0.5 seconds after each of the first three bursts, so there are three
                    // pauses in total and the fourth burst flows straight into base.Execute.
                    yield return 0.5f;
                }
            }

            // The base attack's coroutine runs as a nested step once all bursts have been fired.
            yield return base.Execute();
        }
    }

    /// <summary>
    /// Pairs GotoCorner with a five-projectile TripleBurstAttack as a MoveAttack pattern, passing
    /// 0.5 as the pattern's last argument.
    /// </summary>
    public class GotoCornerAttack : AttackPattern
    {
        public GotoCornerAttack()
            : base(AttackPattern.PatternType.MoveAttack, new GotoCorner(), new TripleBurstAttack(5), 0.5f)
        {
            MaxHealthThreshold = 1f;
            MinHealthThreshold = 0.5f;
        }
    }
}
