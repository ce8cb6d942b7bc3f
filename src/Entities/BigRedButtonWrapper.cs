/*
 * Places a BigRedButton, a nested DashSwitch subclass, from map data. The entity name selects the
 * axis: the H variant uses leftSide to pick Left or Right, and the V variant uses ceiling to pick
 * Up or Down. The wrapper adds the button to the scene when the wrapper itself is added, and does
 * nothing else. Dashing the button in its press direction reverses the player's speed and dash
 * direction on that axis, can cancel the dash and refill dashes, sets a session flag and opens
 * temple gates. A StaticMover lets the button ride and shake with the solid it is attached to.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Utils;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using static Celeste.DashSwitch;

namespace Celeste.Mod.SantasGifts25.Entities
{

    [CustomEntity("SantasGifts25/BigRedButtonH", "SantasGifts25/BigRedButtonV")]
    public class BigRedButtonWrapper : Entity {

        private readonly BigRedButton button;

        public BigRedButtonWrapper(EntityData data, Vector2 offset, EntityID id)
            : base(data.Position + offset) {
            Vector2 position = data.Position + offset;
            string spriteName = data.Attr("sprite", "default");
            Sides side;
            if (data.Name.Equals("SantasGifts25/BigRedButtonH")) {
                side = data.Bool("leftSide", false) ? Sides.Left : Sides.Right;
            } else {
                side = data.Bool("ceiling", false) ? Sides.Up : Sides.Down;
            }

            button = new BigRedButton(position, side, id, spriteName, data);
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            scene.Add(button);
        }

        private class BigRedButton : DashSwitch {
            private readonly bool allGates;
            private readonly bool preserveDash;
            private readonly bool refillDashes;
            private DashSwitch.Sides side;
            private readonly StaticMover staticmover;
            private string flag = "";

            public BigRedButton(Vector2 position, Sides side, EntityID id, string spriteName, EntityData data)
                : base(position, side, false, false, id, spriteName) {
                flag = "";

                // The base dash handler is replaced, so the press behavior comes entirely from
                // OnDashed.
                OnDashCollide = OnDashed;

                flag = data.String("flag", "");
                allGates = data.Bool("AllGates", false);
                preserveDash = data.Bool("PreserveDashState", false);
                refillDashes = data.Bool("RefillDashes", true);
                this.side = side;
                // The collider is a 40×8 strip for Up/Down and an 8×40 strip for Left/Right,
                // offset 4 px toward the attached side. For Up it covers x from -12 to 28 and y
                // from -8 to 0.
                if (side == DashSwitch.Sides.Up || side == DashSwitch.Sides.Down) {
                    Collider.Width = 40f;
                    Collider.Height = 8f;
                    Collider.Position = new Vector2(-12f, (side == DashSwitch.Sides.Up) ? -4 : 4);
                } else {
                    Collider.Width = 8f;
                    Collider.Height = 40f;
                    Collider.Position = new Vector2((side == DashSwitch.Sides.Left) ? -4 : 4, -12f);
                }
                staticmover = new StaticMover {
                    OnShake = OnShake,
                    SolidChecker = IsRiding,
                    OnDestroy = RemoveSelf,
                    OnMove = OnMove
                };
                Add(staticmover);
            }

            /// <summary>
            /// startY is shifted by the same vertical amount as Position, so the base class's
            /// stored start height follows a moving solid.
            /// </summary>
            public void OnMove(Vector2 amount) {
                base.Position += amount;
                startY += amount.Y;
            }

            private void OnShake(Vector2 pos) {
                foreach (Component component in base.Components) {
                    if (component is Monocle.Image image) {
                        image.Position += pos;
                    }
                }
            }

            /// <summary>
            /// A solid counts as carrying the button when it is overlapped after a 4 px probe
            /// toward the button's side.
            /// </summary>
            private bool IsRiding(Solid solid) {
                Vector2 position;
                if (side == DashSwitch.Sides.Up || side == DashSwitch.Sides.Down) {
                    position = new Vector2(0f, (side == DashSwitch.Sides.Up) ? -4 : 4);
                } else {
                    position = new Vector2((side == DashSwitch.Sides.Left) ? -4 : 4, 0f);
                }
                return base.CollideCheck(solid, base.Position + position);
            }

            public override void Awake(Scene scene) {
                base.Awake(scene);

                // A persistent button whose flag is already set starts pressed, with the same
                // resting offset that OnDashed leaves and with collision turned off.
                if (!persistent || !SceneAs<Level>().Session.GetFlag(FlagName))
                    return;

                sprite.Play("pushed", false, false);
                Position = pressedTarget - pressDirection * 2f;
                pressed = true;
                Collidable = false;
            }

            public override void Update() {
                base.Update();

                // A player standing on the button notifies the solid it is attached to.
                if (GetPlayerOnTop() != null) {
                    staticmover.TriggerPlatform();
                }
            }

            private DashCollisionResults OnDashed(Player player, Vector2 direction) {
                // A button that is already pressed, or a dash that is not along the press
                // direction, behaves like a plain wall.
                if (pressed || direction != pressDirection)
                    return DashCollisionResults.NormalCollision;

                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
                Audio.Play(SFX.game_05_mirrortemple_button_activate, Position);
                sprite.Play("push");
                pressed = true;

                // The button snaps to its pressed target and then backs off 2 px against the press
                // direction, matching the pose that Awake restores.
                this.MoveTo(pressedTarget);
                Collidable = false;
                Position -= pressDirection * 2f;

                SceneAs<Level>().ParticlesFG.Emit((mirrorMode ? DashSwitch.P_PressAMirror : DashSwitch.P_PressA), 10, Position + sprite.Position, Calc.Perpendicular(direction) * 6f, sprite.Rotation - MathF.PI);
                base.Depth = 5500;

                if (player == null) {
                    player = Scene.Tracker.GetEntity<Player>();
                }
                if (player != null) {
                    // Only the component along the button's axis is negated. A Speed.X of 240
                    // becomes -240, which turns the dash back off a side button.
                    if (side == DashSwitch.Sides.Up || side == DashSwitch.Sides.Down) {
                        player.Speed.Y *= -1f;
                        player.DashDir.Y *= -1f;
                    } else {
                        player.Speed.X *= -1f;
                        player.DashDir.X *= -1f;
                    }
                }

                // The dash is cancelled into the normal state unless PreserveDashState is set.
                // Dashes are refilled unless RefillDashes is false.
                if (!preserveDash && player != null && player.DashAttacking) {
                    player.StateMachine.ForceState(Player.StNormal);
                }
                if (refillDashes && player != null) {
                    player.Dashes = player.MaxDashes;
                }

                SceneAs<Level>().Session.SetFlag(flag);

                // With AllGates, every NearestSwitch gate in the same level opens. The gate chosen
                // by GetGate is still opened afterward.
                if (allGates) {
                    foreach (var gateEntity in Scene.Tracker.GetEntities<TempleGate>()) {
                        TempleGate gate = (TempleGate)gateEntity;
                        if (gate.Type == TempleGate.Types.NearestSwitch && gate.LevelID == id.Level) {
                            gate.SwitchOpen();
                        }
                    }
                }

                TempleGate templeGate = GetGate();
                if (templeGate != null) {
                    templeGate.SwitchOpen();
                }

                // Ignore stops the dash from being treated as a collision with a wall.
                return DashCollisionResults.Ignore;
            }
        }

    }
}
