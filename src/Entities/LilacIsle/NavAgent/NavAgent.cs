/*
 * Runs a computer-controlled companion actor that walks, climbs, jumps, grapples to torch points,
 * collects keys to open lock blocks, can be carried and thrown by the player, and dies and
 * respawns. Each frame, Update scans keys and lock blocks and runs the state machine. It then
 * steps a goal coroutine that steers the agent only by writing to vInput, which NormalUpdate and
 * ClimbUpdate read as if it were a controller. Navigation shares the static NavData.Data nodes and
 * edge matrix: FollowPlayer picks a target node, and NavigateTo pops edges from the stack Astar
 * builds and traverses them under time limits. Static span helpers turn solid tiles and placed
 * entities into floor, wall, torch and hazard geometry describing where the agent can stand, climb
 * and grapple.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Celeste;
using Celeste.Mod;
using Monocle;
using FMOD.Studio;
using Celeste.Mod.Entities;
using Color = Microsoft.Xna.Framework.Color;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent {
	/// <summary>
	/// Added uses this entity id to find the placements that serve as candidate spawn points.
	/// </summary>
	[CustomEntity("SantasGifts25/ActiveAlexPartner")]
	public class NavAgent : Actor {

		/// <summary>
		/// True only while the agent is carried; TalkUI.Display reads this as its last condition.
		/// </summary>
		public bool DisplayTalkUI => StateMachine.State == StCarried;

		/// <summary>
		/// HUD overlay that draws a hover marker and the talk-button prompt above the agent,
		/// sliding in and out as Display changes.
		/// </summary>
		public class TalkUI : Entity {
		public NavAgent Alex;
		public bool highlighted;
		public float slide;
		public float timer;
		public Wiggler wiggler;

		/// <summary>
		/// The setter ignores changes while Display is false, so the highlight cannot flip while
		/// the prompt is hidden; a real change plays the in or out sound and restarts the wiggle.
		/// </summary>
		public bool Highlighted {
			get { return highlighted; }
			set {
				if (highlighted != value) {
					if (Display) {
						highlighted = value;
						if (highlighted)
						{
							Audio.Play("event:/ui/game/hotspot_main_in");
						}
						else
						{
							Audio.Play("event:/ui/game/hotspot_main_out");
						}
						wiggler.Start();
					}
				}
			}
		}

		/// <summary>
		/// Hides the prompt when the agent is not in a scene, a textbox is open, there is no player
		/// or the player is in the respawn intro, or the level is frozen, paused or showing a retry
		/// corpse.
		/// </summary>
		public bool Display {
			get {
				if (Alex?.Scene == null) {
					return false;
				}
				if (Alex?.Scene.Tracker.GetEntity<Textbox>() != null) {
					return false;
				}
				Player player = Alex?.Scene.Tracker.GetEntity<Player>();
				if (player == null || player.StateMachine.State == Player.StIntroRespawn) {
					return false;
				}
				Level level = Alex?.Scene as Level;
				return !level.FrozenOrPaused && level.RetryPlayerCorpse == null && Alex.DisplayTalkUI;
			}
		}

		public float alpha = 1f;

		public Color lineColor = new Color(1f, 1f, 1f);

		public TalkUI(NavAgent alex) {
			Alex = alex;
			// HUD entities draw in screen space, which is why Render converts the agent's world
			// position into HUD coordinates itself.
			AddTag((int)Tags.HUD | (int)Tags.Persistent);
			// The wiggler lasts 0.25 s at frequency 4 and drives the scale pulse in Render.
			Add(wiggler = Wiggler.Create(0.25f, 4f));
		}

			public override void Awake(Scene scene) {
				base.Awake(scene);
				if (Highlighted) {
					alpha = 1f;
				}
			}

			public override void Update() {
				timer += Engine.DeltaTime;
				// Slide moves toward 1 while displayed and toward 0 otherwise at 4 per second, so
				// a full slide takes 0.25 s.
				slide = Calc.Approach(slide, Display ? 1f : 0f, Engine.DeltaTime * 4f);
				
				if (Highlighted) {
					alpha = 1f;
				}
				
				base.Update();
			}

			public override void Render() {
				Level level = Scene as Level;
				// Nothing is drawn while paused or once the slide has fully retracted.
				if (level.FrozenOrPaused || slide <= 0f) {
					return;
				}

				// The marker sits 16 px above the agent, relative to the floored camera; mirror
				// mode reflects X across the 320/zoom view width.
				Vector2 cameraPos = Calc.Floor(level.Camera.Position);
				Vector2 pos = Alex.ExactPosition + new Vector2(0f, -16f) - cameraPos;
				if (SaveData.Instance != null && SaveData.Instance.Assists.MirrorMode) {
					pos.X = 320f / level.Zoom - pos.X;
				}
				// The HUD is six times the game's pixel resolution, so at zoom 1 an agent 100 px
				// right of the camera lands at HUD x 600.
				pos *= 6f * level.Zoom;
				// Adds a 12 px sine bob at 4 rad/s, plus a downward offset of up to 64 px that
				// eases away as slide rises (64 at slide 0, 0 at slide 1).
				pos.Y += (float)Math.Sin(timer * 4f) * 12f + 64f * (1f - Ease.CubeOut(slide));
				// The wiggler value runs between -1 and 1, giving scales from 0.5 to 1.5;
				// highlighting inverts the pulse direction.
				float scale = Highlighted ? 1f - wiggler.Value * 0.5f : 1f + wiggler.Value * 0.5f;
				float ease = Ease.CubeInOut(slide) * alpha;
				Color outlineColor = lineColor * ease;

				if (Highlighted) {
					GFX.Gui["hover/highlight"].DrawJustified(pos, new Vector2(0.5f, 1f), outlineColor * alpha, scale);
				}
				else {
					GFX.Gui["hover/idle"].DrawJustified(pos, new Vector2(0.5f, 1f), outlineColor * alpha, scale);
				}

				if (Highlighted) {
					// The prompt sits 75 HUD px above the marker, scaled with it.
					Vector2 talkPos = pos + new Vector2(0f, -75f) * scale;
					// Controllers get the bound button's glyph; keyboards get the first bound
					// key's name, upper-cased and outlined.
					if (Input.GuiInputController()) {
						Input.GuiButton(Input.Talk).DrawJustified(talkPos, new Vector2(0.5f), Color.White * ease, scale);
					} else {
						ActiveFont.DrawOutline(string.Concat(Input.FirstKey(Input.Talk)).ToUpper(), talkPos, new Vector2(0.5f), new Vector2(scale), Color.White * ease, 2f, Color.Black);
					}
				}
			}
		}

		public Vector2 Speed;
		public StateMachine StateMachine;
		public Holdable Hold;
		public Leader Leader;

		/// <summary>
		/// Virtual controller: goal and navigation routines write it, the movement states read it
		/// in place of player input.
		/// </summary>
		public AlexVirtualInput vInput;

		public struct AlexVirtualInput {
			public int JoyX, JoyY;
			public bool GrabCheck;
			public bool JumpPressed, JumpCheck;

			/// <summary>
			/// Sets both the one-frame press and the held flag; Update clears only the press after
			/// the state machine runs, so JumpCheck stays set until Reset and keeps the
			/// variable-jump window open.
			/// </summary>
			public void PressJump() {
				JumpPressed = true;
				JumpCheck = true;
			}

			public void ClearJump() {
				JumpPressed = false;
			}

			public void Reset() {
				JoyX = JoyY = 0;
				GrabCheck = JumpPressed = JumpCheck = false;
			}
		}

		/// <summary>
		/// Not added as a component; Update steps it by hand after the state machine so goals react
		/// to this frame's movement, and setting it to null lets Update start a fresh routine.
		/// </summary>
		public Coroutine GoalRoutine;
		public AgentGoal CurrentGoal;

		/// <summary>
		/// Nine states match StateMachine(9); StSentry, StSitting and StDummy have no callbacks
		/// registered, so in those states the machine moves nothing and other code drives the
		/// agent.
		/// </summary>
		public const int StNormal = 0, StClimb = 1, StSentry = 2, StGrappling = 3, StOnGrapple = 4, StSitting = 5, StCarried = 6, StDummy = 7, StDead = 8;
		public Facings Facing;

		private int intoWallDir;
		/// <summary>
		/// While positive and the jump is still held, NormalUpdate skips gravity, extending the
		/// jump.
		/// </summary>
		public float varJumpTimer;
		/// <summary>
		/// Speeds are in pixels per second and accelerations in pixels per second squared;
		/// JUMP_SPEED is negative because up is negative Y.
		/// </summary>
		public const float GROUND_SPEED = 110f;
		public const float AIR_SPEED = 90f;
		public const float GROUND_ACCEL = 1200f;
		public const float AIR_ACCEL = 780f;
		public const float RISING_GRAVITY = 500f;
		public const float FALLING_GRAVITY = 900f;
		public const float FALL_SPEED = 160f;
		/// <summary>
		/// CarriedUpdate only offers torches strictly closer than this.
		/// </summary>
		public const float GRAPPLE_RADIUS = 150f;
		public const float JUMP_SPEED = -105f;
		/// <summary>
		/// Coyote time: refreshed to 0.1 s while grounded or climbing, counted down in
		/// NormalUpdate, and a jump is allowed while it is positive.
		/// </summary>
		private float jumpGrace;
		public Vector2 GrapplePoint;
		public bool GrapplePossible;

		public TalkUI InputDisplay;
		public Monocle.Sprite Hook, Sprite;
		public bool Dead;

		/// <summary>
		/// True until the first Added, which is the only one that relocates the agent and recreates
		/// its keys.
		/// </summary>
		public bool Fresh;
		/// <summary>
		/// Set whenever a scene begins or the agent is added, and cleared in Update when a scan
		/// finds no lock blocks or keys.
		/// </summary>
		public bool _checkLockBlocks;
		public bool _checkKeys;

		public readonly Color respawnColor;
		public float waitTimer;
		public Tween respawnTween;
		/// <summary>
		/// deadOffset and respawnEase are animated by the respawn tween and read by Render to draw
		/// the death effect.
		/// </summary>
		public Vector2 deadOffset;
		public float respawnEase;

		public event Action OnHitGround;
		public event Action OnHitWall;
		public event Action OnGrabbed;
		public event Action OnReleased;

		[Command("agent_spawn", "")]
		public static void Spawn(bool follows = true, bool global = false, bool seperate_respawn = true, bool invincible = false) {
			if (Engine.Scene is Level l) {
				l.Session.SetFlag("santasgifts25_lilacisle_agent_follows", follows);
				l.Session.SetFlag("santasgifts25_lilacisle_agent_global", global);
				l.Session.SetFlag("santasgifts25_lilacisle_agent_seperate_respawn", seperate_respawn);
				l.Session.SetFlag("santasgifts25_lilacisle_agent_invincible", invincible);
				NavData.Create(l);
				l.Add(new NavAgent(Engine.Scene.Tracker.GetEntity<Player>().Position));
			}
		}

		[Command("agent_nav_visibility", "make alex's nav 'mesh' visible")]
		public static void NavVisibility(bool visible) {
			NavMeshVisible = visible;
		}
		
		[Command("agent_clear", "removes alex if she exists")]
		public static void ClearAgent() {
			if (Engine.Scene is Level l) {
				l.Entities.FindFirst<NavAgent>()?.RemoveSelf();
				l.Session.SetFlag("santasgifts25_lilacisle_agent_global", false);
			}
		}

		public NavAgent(Vector2 pos) : base(pos) {
			Fresh = true;
			_checkLockBlocks = _checkKeys = true;
			respawnColor = Calc.HexToColor("41f7ad");
			Tag |= Tags.Persistent;
			// 8x11 hitbox whose bottom edge sits at the entity origin, so Position is the agent's
			// feet.
			Collider = new Hitbox(8f, 11f, -4f, -11f);
			Depth = 10;
			StateMachine = new StateMachine(9);
			StateMachine.SetCallbacks(StNormal, NormalUpdate);
			// Entering the climb state zeroes vertical speed so the climb starts from rest.
			StateMachine.SetCallbacks(StClimb, ClimbUpdate, null, () => {
				Speed.Y = 0f;
			});
			// The routine does all the motion; the end callback restores sprite offset and
			// rotation even when the grapple is cut short by a state change.
			StateMachine.SetCallbacks(StGrappling, null, GrappleToPointRoutine, () => {
				Speed = Vector2.Zero;
			}, () => {
				Sprite.Position.Y = 0f;
				Sprite.Rotation = 0f;
			});
			// Leaving the hanging state plays the fall animation and a quiet tap sound.
			StateMachine.SetCallbacks(StOnGrapple, null, null, null, () => {
				Sprite.Play("fall");
				Audio.Play("event:/char/granny/cane_tap", Position).setVolume(0.2f);
			});
			StateMachine.SetCallbacks(StCarried, CarriedUpdate, null);
			StateMachine.SetCallbacks(StDead, null, DeadRoutine, null, null);
			Add(StateMachine);
			// Keys follow a point 8 px above the agent's feet.
			Add(this.Leader = new Leader(new Vector2(0f, -8f)));
			Hold = new Holdable();
			// The pickup box is larger than the body; Update also borrows it for key collection.
			Hold.PickupCollider = new Hitbox(16f, 22f, -8f, -16f);
			Hold.SlowFall = false;
			Hold.SlowRun = true;
			// Routing the holdable's speed through Speed lets throws and bounces act on the
			// agent's own motion.
			Hold.SpeedGetter = () => Speed;
			Hold.SpeedSetter = (Vector2 v) => {
				Speed = v;
			};
			// Being picked up switches to the carried state and gives a squash that UpdateSprite
			// eases back.
			Hold.OnPickup = () => {
				StateMachine.State = StCarried;
				Sprite.Scale = new Vector2(1.3f, 0.7f);
			};
			Hold.OnRelease = OnRelease;
			Add(Hold);
			Add(Hook = GFX.SpriteBank.Create("SSC2025_LilacIsle_AlexHook"));
			Hook.Visible = false;
			Add(Sprite = GFX.SpriteBank.Create("SSC2025_LilacIsle_Alex"));
			// Footsteps play on run frames 2 and 6 from the platform underfoot; the climb handhold
			// sound plays on frame 5 from the solid in the facing direction.
			Sprite.OnFrameChange = (string anim) => {
				int frameIndex = Sprite.CurrentAnimationFrame;
				if (anim == "run" && (frameIndex == 2 || frameIndex == 6) && Scene != null) {
					Platform platformByPriority = SurfaceIndex.GetPlatformByPriority(CollideAll<Platform>(Position + Vector2.UnitY));
					if (platformByPriority != null) {
						Audio.Play(SurfaceIndex.GetPathFromIndex(platformByPriority.GetStepSoundIndex(this)) + "/footstep", Position, "surface_index", SurfaceIndex.GetSoundParamFromIndex(platformByPriority.GetStepSoundIndex(this)));
					}
				}
				if (anim.Equals("climb") && frameIndex == 5) {
					Platform platformByPriority = SurfaceIndex.GetPlatformByPriority(CollideAll<Solid>(Center + Vector2.UnitX * (int)Facing));
					if (platformByPriority != null) {
						Audio.Play(SurfaceIndex.GetPathFromIndex(platformByPriority.SurfaceSoundIndex) + "/handhold", Position, "surface_index", SurfaceIndex.GetSoundParamFromIndex(platformByPriority.SurfaceSoundIndex));
					}
				}
			};
			Add(new VertexLight(new Vector2(0f, -8f), Color.White, 1f, 32, 64));
		}
		
		public NavAgent(EntityData data, Vector2 offset) : this(data.Position + offset) { }
		
		public override void Added(Scene scene) {
			base.Added(scene);
			
			_checkLockBlocks = _checkKeys = true;

			// Only one agent may exist: a newcomer finding another removes itself and stops
			// updating and drawing at once, so the existing persistent agent is kept.
			foreach (Entity item in scene.Entities) {
				if (item is NavAgent && item != this) {
					RemoveSelf();
					Active = Visible = false;
					return;
				}
			}
			if (!Fresh) {
				return;
			}
			Fresh = false;
			// Reference point is the session respawn point, else the room's default spawn, else
			// the origin.
			Vector2 a = (scene as Level).Session.RespawnPoint ?? (scene as Level).Session.LevelData.DefaultSpawn ?? Vector2.Zero;
			Vector2 b = Position;
			// Starts with the agent's own position as the candidate; for example, with the own
			// position 300 px from the reference and a placement 50 px away, the placement becomes
			// the new position.
			float closest_distance = Vector2.Distance(b, a);
			foreach (EntityData item in (scene as Level).Session.LevelData.Entities) {
				if (item.Name == "SantasGifts25/ActiveAlexPartner") {
					// the nearest of these points on respawn will be the new 'true' spawn for Alex when she is not updated by the command.
					Vector2 vector3 = item.Position + (scene as Level).Session.LevelData.Position;
					float distance = Vector2.Distance(vector3, a);
					if (distance < closest_distance) {
						closest_distance = distance;
						b = vector3;
					}
				}
			}
			Position = b;
			// base.X is the relocated position, so the agent faces left when the reference lies to
			// its right.
			Facing = (a.X > base.X) ? Facings.Left : Facings.Right;
			// Recreates a following key for every key ID the agent already holds in the module
			// session; keys start 12 px behind the facing side, cannot be touched, and draw in
			// front.
			foreach (EntityID item2 in SantasGifts25Module.Session.AgentKeys)
			{
				Key key = new Key(Position + new Vector2((float)(-12) * (int)Facing, -8f), item2, null);
				Leader.GainFollower(key.follower);
				key.Collidable = false;
				key.Depth = -1000000;
				scene.Add(key);
			}
		}
		
		/// <summary>
		/// Being crushed kills the agent unless it is already dead.
		/// </summary>
		public override void OnSquish(CollisionData data) {
			if (!Dead) {
				Die();
			}
		}
		
		public override void SceneBegin(Scene scene) {
			base.SceneBegin(scene);
			// Each new scene rebuilds nav data and re-enables the lock block and key scans.
			NavData.Create(scene as Level);
			_checkKeys = _checkLockBlocks = true;
		}
		
		/// <summary>
		/// Mirrors key pickup with the agent as leader: the ID goes to DoNotLoad so the room does
		/// not reload the key, and to AgentKeys so Added can recreate it later.
		/// </summary>
		public void CollectKey(Key key) {
			SceneAs<Level>().Particles.Emit(Key.P_Collect, 10, key.Position, Vector2.One * 3f);
			Audio.Play(SFX.game_gen_key_get, key.Position);
			Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
			Leader.GainFollower(key.follower);
			key.Collidable = false;
			Session session = SceneAs<Level>().Session;
			session.DoNotLoad.Add(key.ID);
			SantasGifts25Module.Session.AgentKeys.Add(key.ID);
			session.UpdateLevelStartDashes();
			key.wiggler.Start();
			key.Depth = -1000000;
			// Keys with at least two nodes run their own node routine when a living player exists,
			// and also carry the agent along their path via KeyNodeRoutine.
			if (key.nodes != null && key.nodes.Length >= 2) {
				Player entity = base.Scene.Tracker.GetEntity<Player>();
				if (!(entity?.Dead ?? true)) {
					key.Add(new Coroutine(key.NodeRoutine(entity)));
				}
				key.Add(new Coroutine(KeyNodeRoutine(key)));
			}
		}

		/// <summary>
		/// After 0.15 s, unless the agent has died, flies it to nodes[1] with nodes[0] as the curve
		/// control and drops the current goal so Update picks a new one afterward.
		/// </summary>
		public IEnumerator KeyNodeRoutine(Key key) {
			yield return 0.15f;
			if (!Dead) {
				Audio.Play(
					"event:/game/general/cassette_bubblereturn", 
					this.SceneAs<Level>().Camera.Position + new Vector2(160f, 90f)
				);
				this.Add(new Coroutine(CustomCassetteFly(key.nodes[1], key.nodes[0])));
				this.GoalRoutine = null;
				this.CurrentGoal = null;
			}
		}
		
		public IEnumerator CustomCassetteFly(Vector2 targetPosition, Vector2 control) {
			// StDummy has no callbacks, so the state machine leaves Position alone while this
			// routine sets it directly.
			this.StateMachine.State = StDummy;

			SimpleCurve cassetteFlyCurve = new SimpleCurve(Position, targetPosition, control);
			float cassetteFlyLerp = 0f;
			Speed = Vector2.Zero;
			Sprite.Play("bubble");
			Level level = Scene as Level;
			yield return null;
			this.Sprite.Scale = Vector2.One * 1.25f;
			int depth = Depth;
			// Draws in front of everything during the flight; the saved depth is restored at the
			// end.
			Depth = -2000000;
			yield return 0.4f;

			while (cassetteFlyLerp < 1f) {
				if (level.OnInterval(0.03f)) {
					level.Particles.Emit(Player.P_CassetteFly, 2, Center, Vector2.One * 4f);
				}
				// Progress rises at 1.6 per second, so the flight takes 0.625 s, with sine easing
				// on the curve.
				cassetteFlyLerp = Calc.Approach(cassetteFlyLerp, 1f, 1.6f * Engine.DeltaTime);
				Position = cassetteFlyCurve.GetPoint(Ease.SineInOut(cassetteFlyLerp));
				yield return null;
			}

			Position = cassetteFlyCurve.End;
			this.Sprite.Scale = Vector2.One * 1.25f;
			Sprite.Play("fall");
			yield return 0.2f;
			this.StateMachine.State = StNormal;
			Depth = depth;
		}

		public override void Update() {
			
			// Shows the missed-timer message once, only when it is requested, not blocked, and the
			// agent is on screen within a 4 px margin; the request flag is cleared first.
			if (SantasGifts25Module.Session.ProcFailureMessage && !SantasGifts25Module.Session.BlockFailureMessage && SceneAs<Level>().IsInCamera(Center, 4f)) {
				SantasGifts25Module.Session.ProcFailureMessage = false;
				Scene.Add(new MiniTextbox("SSC2025_lilacisle__miss_timer"));
			}
			
			if (Leader.Followers.Count > 0) {
				bool flaga = false;
				// flaga records that at least one lock block exists, even if none is in range.
				foreach (var lockBlock in Scene.Entities.Where(e => e is LockBlock)) {
					var l = ((LockBlock)lockBlock);
					flaga = true;
					// Blocks already opening or farther than 64 px are skipped; the block is made
					// non-collidable during the line test so it does not block its own sight line.
					if (!l.opening && Vector2.Distance(Center, lockBlock.Center) <= 64f) {
						lockBlock.Collidable = false;
						bool flag = Scene.CollideCheck<Solid>(Center, lockBlock.Center);
						lockBlock.Collidable = true;
						if (!flag) {
							foreach (var follower in Leader.Followers) {
								// The first held key not already in use starts unlocking, and only
								// one key is spent per block.
								if (follower.Entity is Key && !(follower.Entity as Key).StartedUsing) {
									l.opening = true;
									(follower.Entity as Key).StartedUsing = true;
									lockBlock.Add(new Coroutine(l.UnlockRoutine(follower)));
									break;
								}
							}
							// Stops scanning once no keys are left.
							if (Leader.Followers.Count <= 0) {
								break;
							}
						}
					}
				}
				if (!flaga) {
					this._checkLockBlocks = false;
				}
			}
			
			// The state machine runs here, so a jump pressed by the goal routine at the end of one
			// frame is seen on the next frame's movement and then cleared below.
			base.Update();
			UpdateSprite();
			vInput.ClearJump();
			if (SimpleDeathCheck()) {
				Die();
			}
			// While held or dead the agent neither collects keys nor runs goals.
			if (Hold.IsHeld || Dead) {
				return;
			}
			Hold.CheckAgainstColliders();
			bool flag3 = false;
			// Keys are tested with the larger pickup box, and the body collider is restored
			// afterward.
			Collider collider = Collider;
			if (Hold.PickupCollider != null) {
				Collider = Hold.PickupCollider;
			}
			foreach (Entity entity in Scene.Entities) {
				Key key;
				if ((key = entity as Key) != null) {
					flag3 = true;
					if (CollideCheck(key)) {
						CollectKey(key);
					}
				}
			}
			this.Collider = collider;
			if (!flag3) {
				this._checkKeys = false;
			}
			// When idle, inputs are reset and the routine restarts from CurrentGoal if there is
			// one, or follows the player when the follows flag is set.
			if (GoalRoutine == null) {
				vInput.Reset();
				if (CurrentGoal != null) {
					GoalRoutine = new Coroutine(CurrentGoal.Do(this));
				}
				else if ((Scene as Level).Session.GetFlag("santasgifts25_lilacisle_agent_follows"))
				{
					GoalRoutine = new Coroutine(FollowPlayer(Scene.Tracker.GetEntity<Player>()));
				}
			}
			if (GoalRoutine?.Active ?? false) {
				// A follow goal ends once its flag is set.
				if (CurrentGoal is AgentGoalFollowPlayer follow && !string.IsNullOrEmpty(follow.EndOnFlagSet) && SceneAs<Level>().Session.GetFlag(follow.EndOnFlagSet)) GoalRoutine.Cancel();
				else GoalRoutine.Update();
				// A finished or cancelled goal sets its completion flag if it names one, then both
				// fields are cleared so the next frame can start another.
				if (!GoalRoutine.Active) {
					if ((CurrentGoal?.OnCompleteFlag ?? "") != "") {
						SceneAs<Level>().Session.SetFlag(CurrentGoal.OnCompleteFlag, true);
					}
					CurrentGoal = null;
					GoalRoutine = null;
				}
			}
		}

		public override void Render() {
			// The agent is not drawn while the holder's animation ends in "_boost_carry".
			if (Hold.IsHeld && Hold.Holder.Sprite.CurrentAnimationID.EndsWith("_boost_carry")) {
				return;
			}
			// During respawn the death effect is drawn at deadOffset from the agent, faded by
			// respawnEase.
			if (respawnTween != null) {
				DeathEffect.Draw(Center + deadOffset, respawnColor, respawnEase);
			}

			if (Hook.Visible) {
				Draw.Line(Center, Hook.RenderPosition, Calc.HexToColor("45283c"), 2f);
			}
			// While carried with a torch in reach, draws 4 px dashes every 8 px toward it,
			// scrolling 2.5 cycles per second and fading toward the target; at phase 0, d starts
			// at -8 and the first dash is drawn from 0 to 4.
			if (StateMachine.State == StCarried && GrapplePossible) {
				Vector2 normal = Calc.SafeNormalize(GrapplePoint - Center);
				float distance = Vector2.Distance(Center, GrapplePoint);
				for (float d = (Scene.RawTimeActive * 2.5f % 1f - 1f) * 8f; d < distance; d += 8f) {
					if (d + 4f >= 0f) {
						Vector2 vector = normal * Math.Max(0f, d);
						Vector2 vector2 = normal * Math.Min(distance, d + 4f);
						Draw.Line(Center + vector, Center + vector2, Color.White * 0.8f * ((distance - d) / distance));
					}
				}
			}
			base.Render();
		}

		public static bool NavMeshVisible;

		public override void DebugRender(Camera camera) {
			base.DebugRender(camera);
			if (NavMeshVisible) {
				foreach (var node in NavData.Data.NavNodes) {
					node.DebugRender(camera);
				}
				foreach (var edge in NavData.Data.NavEdges) {
					if (edge != null) {
						edge.DebugRender(camera);
					}
				}
			}
		}
		
		/// <summary>
		/// Returns whether the goal was taken: always when idle, otherwise only if the new goal
		/// says it overrides the current one.
		/// </summary>
		public bool TrySetGoal(AgentGoal goal) {
			if (CurrentGoal == null || goal.OverrideCurrentGoal(CurrentGoal)) {
				DoGoal(goal);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Replaces any current goal unconditionally and starts its routine at once.
		/// </summary>
		public void DoGoal(AgentGoal goal) {
			CurrentGoal = goal;
			GoalRoutine = new Coroutine(goal.Do(this));
			waitTimer = 0f;
		}

		/// <summary>
		/// Moves first, then triggers falling blocks just below the feet, then updates facing from
		/// the stick unless the holdable's no-hold timer is running.
		/// </summary>
		public int NormalUpdate() {
			MoveH(Speed.X * Engine.DeltaTime, NormalCollideH);
			MoveV(Speed.Y * Engine.DeltaTime, NormalCollideV);
			foreach (FallingBlock entity in Scene.CollideAll<FallingBlock>(Position + Vector2.UnitY)) {
				entity.Triggered = true;
			}
			bool onGround = OnGround();
			if (Hold.cannotHoldTimer <= 0f) {
				Facing = vInput.JoyX != 0 ? (Facings)vInput.JoyX : Facing;
			}

			// lerp Alex's speed
			this.Speed.X =
				Calc.Approach(
					this.Speed.X,
					(float)this.vInput.JoyX * (onGround ? GROUND_SPEED : AIR_SPEED),
					Engine.DeltaTime * (onGround ? GROUND_ACCEL : AIR_ACCEL) *
					(Math.Sign(this.Speed.X) == this.vInput.JoyX ? 0.4f : 1f)
				);
			// Example: moving from rest with JoyX 1 on the ground, speeds differ in sign so full
			// 1200/s applies; once moving right it drops to 480/s until 110. Reversing or
			// releasing the stick always uses the full rate.
			if (!onGround) {
				// prevent alex from jumping too high (significantly higher than madeline)
				if (this.varJumpTimer > 0f) {
					this.varJumpTimer -= Engine.DeltaTime;
					if (!this.vInput.JumpCheck) {
						this.varJumpTimer = 0f;
					}
				} else {
					// Gravity is 500 while rising or slower than 40 px/s downward and 900 beyond
					// that, capped at 160 px/s.
					this.Speed.Y = Calc.Approach(
						this.Speed.Y,
						FALL_SPEED,
						Engine.DeltaTime *
						(this.Speed.Y > 40f ? FALLING_GRAVITY : RISING_GRAVITY)
					);
				}
			}

			else {
				jumpGrace = 0.10f;
				// waitTimer only counts down while grounded, standing still and without a goal
				// routine.
				if (vInput.JoyX == 0 && GoalRoutine == null && waitTimer > 0f)
				{
					waitTimer -= Engine.DeltaTime;
				}
			}

			if (jumpGrace > 0f) {
				jumpGrace -= Engine.DeltaTime;
				if (vInput.JumpPressed) {
					// jump!
					Speed.Y = JUMP_SPEED;
					// Jumps get a 0.2 s variable-height window, a stretch, dust and sound.
					Speed.X -= 40 * intoWallDir;
					varJumpTimer = 0.2f;
					Sprite.Play("jump", true);
					Sprite.Scale = new Vector2(0.6f, 1.4f);
					Audio.Play("event:/char/madeline/jump", Position);
					Platform platformByPriority = SurfaceIndex.GetPlatformByPriority(CollideAll<Platform>(Position + Vector2.UnitY));
					if (platformByPriority != null) {
						platformByPriority.GetLandSoundIndex(this);
					}
					// Angle -pi/2 points the dust burst upward.
					Dust.Burst(this.BottomCenter, -1.5707964f, 4, ParticleTypes.Dust);
				}
			}
			return StNormal;
		}
		
		public void UpdateSprite() {
			// Squash and stretch ease back to scale 1 at 1.75 per second.
			Sprite.Scale.X = Calc.Approach(Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
			Sprite.Scale.Y = Calc.Approach(Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);
			Sprite.FlipX = (int)Facing == -1;
			Sprite.Active = true;
			switch (StateMachine.State) {
				case StNormal:
					if (!OnGround()) {
						if (Sprite.CurrentAnimationID == "jump" || Sprite.CurrentAnimationID == "fall") {
							break;
						}
						Sprite.Play("fall");
						break;
					}
					if (Sprite.CurrentAnimationID == "jump" && Speed.Y < 0f) {
						break;
					}
					if (vInput.JoyX == 0) {
						Sprite.Play("idle");
						break;
					}
					Sprite.Play("run");
					break;
					// The carried animation follows the holder's vertical speed: rising faster
					// than 40 px/s plays the rise, falling faster than 10 px/s starts the fall,
					// otherwise it holds still.
					case StCarried:
						if (!Sprite.CurrentAnimationID.StartsWith("carried")) {
							Sprite.Play("carried");
						}
						if (Sprite.CurrentAnimationID != "carried") {
							if (Hold.Holder.Speed.Y < -40f) {
								Sprite.Play("carried_rise", true);
							} else if (Hold.Holder.Speed.Y > 10f) {
								if (Sprite.CurrentAnimationID != "carried_start_fall" && Sprite.CurrentAnimationID != "carried_fall") {
									Sprite.Play("carried_start_fall");
								}
							} else if (Sprite.CurrentAnimationID != "carried_rise") {
								Sprite.Play("carried_still");
							}
						}
						// Holding down while the holder falls at 200 px/s or more stretches the
						// sprite; at 220 px/s s is 0.5, giving scale 0.75 by 1.25.
						if (Input.MoveY == 1 && Hold.Holder.Speed.Y >= 200f) {
							float s = Math.Min(1f, (Hold.Holder.Speed.Y - 200f) / 40f);
							Sprite.Scale.X = MathHelper.Lerp(1f, 0.5f, s);
							Sprite.Scale.Y = MathHelper.Lerp(1f, 1.5f, s);
						}
						break;
					case StClimb:
						Sprite.Play("climb");
						break;
			}
		}
		
		/// <summary>
		/// Dash switches are pressed at end of frame in the direction of travel; the sign is
		/// captured before Speed.X is zeroed, so the deferred call still knows it.
		/// </summary>
		public void NormalCollideH(CollisionData data) {
				Platform a = data.Hit;
				DashSwitch dashSwitch = a as DashSwitch;
				if (dashSwitch != null) {
					int element = Math.Sign(Speed.X);
					Scene.OnEndOfFrame += delegate {
						dashSwitch.OnDashCollide(null, Vector2.UnitX * element);
					};
				}
				Speed.X = 0f;
				OnHitWall?.Invoke();
		}
		
		/// <summary>
		/// Landing on dash switches, falling blocks and move blocks triggers them as the player
		/// would.
		/// </summary>
		public void NormalCollideV(CollisionData data) {
				OnHitGround?.Invoke();
				Platform a = data.Hit;
				DashSwitch dashSwitch = a as DashSwitch;
				if (dashSwitch != null) {
					int element = Math.Sign(Speed.Y);
					Scene.OnEndOfFrame += delegate {
						dashSwitch.OnDashCollide(null, Vector2.UnitY * element);
					};
				}
				FallingBlock fallingBlock = data.Hit as FallingBlock;
				if (fallingBlock != null) {
					fallingBlock.Triggered = true;
				}
				MoveBlock moveBlock = data.Hit as MoveBlock;
				if (moveBlock != null) {
					moveBlock.triggered = true;
				}
				// Squash scales with impact speed: at the 160 px/s cap n is 0.5, giving 1.3 by
				// 0.7; a ceiling hit gives negative n and stretches instead.
				float n = Math.Min(Speed.Y / 320f, 1f);
				Sprite.Scale.X = MathHelper.Lerp(1f, 1.6f, n);
				Sprite.Scale.Y = MathHelper.Lerp(1f, 0.4f, n);
				if (Speed.Y > 0f) {
					Platform platformByPriority = SurfaceIndex.GetPlatformByPriority(CollideAll<Platform>(Position + Vector2.UnitY));
					if (platformByPriority != null) {
						Audio.Play(SurfaceIndex.GetPathFromIndex(platformByPriority.GetStepSoundIndex(this)) + "/landing", Position, "surface_index", SurfaceIndex.GetSoundParamFromIndex(platformByPriority.GetStepSoundIndex(this)));
					}
				}
				Speed.Y = 0f;
		}
		
		/// <summary>
		/// Climb speed is chosen from JoyY: up at 45 px/s for any value other than 0 or 1, 0 holds
		/// still, 1 slides down at 80 px/s, approached at 900 px/s squared.
		/// </summary>
		public int ClimbUpdate() {
				jumpGrace = 0.10f;
				Speed.X = 0f;
				MoveV(Speed.Y * Engine.DeltaTime);
				float target = -45f;
				if (vInput.JoyY == 0) {
					target = 0f;
				}
				else if (vInput.JoyY == 1) {
					target = 80f;
				}
				Speed.Y = Calc.Approach(Speed.Y, target, FALLING_GRAVITY * Engine.DeltaTime);
				if (vInput.JumpPressed) {
					Speed.Y = JUMP_SPEED;
					Speed.X += vInput.JoyX;
					varJumpTimer = 0.2f;
					Sprite.Play("jump");
					Platform platformByPriority = SurfaceIndex.GetPlatformByPriority(CollideAll<Platform>(Position + Vector2.UnitY));
					if (platformByPriority != null) {
						platformByPriority.GetLandSoundIndex(this);
					}
					Dust.Burst(this.BottomCenter, -1.5707964f, 4, ParticleTypes.Dust);
				}
				// Climbing lasts only while a solid touches the facing side.
				return (!CollideCheck<Solid>(Position + Vector2.UnitX * (int)Facing)) ? StNormal : StClimb;
		}
		
		/// <summary>
		/// Copies the holder's facing and drops the goal routine; CurrentGoal stays, so Update
		/// restarts it from the beginning after release.
		/// </summary>
		public int CarriedUpdate() {
			this.Facing = this.Hold.Holder.Facing;
			this.GoalRoutine = null;
			this.GrapplePossible = false;
			float a = 0.0f;

			// Scans from the end of the node list and stops at the first non-grapple node, so only
			// grapple nodes at the tail are considered.
			for (int i = NavData.Data.NavNodes.Count - 1; i >= 0; i--) {
				if (NavData.Data.NavNodes[i] is not AgentNavNodeGrapple grapple) {
					break;
				}
				// Candidates must be in the facing direction, closer than GRAPPLE_RADIUS and in
				// line of sight through solids; the nearest one wins.
				if (Math.Sign(grapple.Position.X - this.X) != (int)this.Facing) {
					continue;
				}
				float dist = Vector2.Distance(this.Center, grapple.Position);
				if (dist >= GRAPPLE_RADIUS) {
					continue;
				}
				if (Scene.CollideCheck<Solid>(this.Center, grapple.Position)) {
					continue;
				}
				// if closer, update the grapple positions.
				if (!this.GrapplePossible || dist < a) {
					this.GrapplePossible = true;
					a = dist;
					this.GrapplePoint = grapple.Position;
				}
			}
			return StCarried;
		}
		
		/// <summary>
		/// A purely sideways throw gets an upward component, so force (1, 0) becomes a speed of
		/// (250, -150).
		/// </summary>
		public void OnRelease(Vector2 force) {
			this.StateMachine.State = StNormal;
			if (force.X != 0f && force.Y == 0f) {
				force.Y = -0.6f;
			}
			this.Speed = force * 250f;
			if (Speed != Vector2.Zero) {
				Sprite.Play("jump");
				Sprite.Scale = new Vector2(0.6f, 1.4f);
			}
			this.GoalRoutine = null;
		}
		
		/// <summary>
		/// The routine body does not run until its first step, so GrapplePoint set after ForceState
		/// is the value it reads.
		/// </summary>
		public void GrappleTo(Vector2 position) {
			this.StateMachine.ForceState(StGrappling);
			this.GrapplePoint = position;
		}
		
		/// <summary>
		/// When the agent is held, the player is seized into a dummy state and carried along the
		/// pull, then launched at the agent's final velocity capped at 450 px/s.
		/// </summary>
		public IEnumerator GrappleToPointRoutine() {
			Facing = ((GrapplePoint.X < base.X) ? Facings.Left : Facings.Right);
			bool seizePlayer = Hold.IsHeld;
			Player maddy = seizePlayer ? Hold.Holder : null;
			Collidable = AllowPushing = false;
			if (seizePlayer) {
				maddy.StateMachine.State = Player.StDummy;
				maddy.ForceCameraUpdate = true;
				maddy.DummyGravity = false;
				maddy.DummyMoving = false;
				maddy.Collidable = false;
				maddy.Speed = Vector2.Zero;
				maddy.Facing = Facing;
			}
			Vector2 start = Position;
			// The agent ends 27 px below the torch so she hangs from it.
			Vector2 end = GrapplePoint + Vector2.UnitY * 27f;
			Vector2 dir = end - start;
			
			Hook.Visible = true;

			yield return null;

			Audio.Play("event:/char/madeline/core_hair_charged", Position).setPitch(0.75f);

			Hook.RenderPosition = Center;
			Sprite.Play("to_grapple");
			Sprite.Rotation = Calc.Angle(GrapplePoint - Position) + ((end.X < start.X) ? 3.1415927f : 0f);
			Sprite.Position.Y = -5f;
			Hook.Play("fly");
			Hook.Rotation = Calc.Angle(GrapplePoint - Center);
			SlashFx.Burst(Center, Hook.Rotation);

			Vector2 cross = GrapplePoint;

			// The hook flies out over 0.1 s before the pull starts.
			float time = 0f;
			float grapplingSeconds = 0.1f;
			while (time < grapplingSeconds) {
				Hook.RenderPosition = Vector2.Lerp(this.Center, cross, time / grapplingSeconds);
				yield return null;
				time += Engine.DeltaTime;
			}

			Hook.Play("grab");
			Hook.RenderPosition = GrapplePoint;

			EventInstance piss = Audio.CreateInstance("event:/new_content/game/10_farewell/cafe_computer_on", Hook.RenderPosition);
			piss.setVolume(0.5f);
			piss.setPitch(2f);
			piss.start();

			yield return null;

			float dist = dir.Length();
			dir /= (dist == 0f ? 1f : dist);
			Sprite.Scale = new Vector2(1.4f, 0.6f);

			Vector2 prev = Position;
			// Each step adds dt*375/dist, so the pull lasts dist/375 s: 150 px takes 0.4 s, with
			// expo-in easing toward the end.
			for (float t = 0f; t < 1f; t += Engine.DeltaTime * 5f * 75f / dist) {

				prev = Position;
				Position = Vector2.Lerp(start, end, Ease.ExpoIn(t));
				Sprite.Rotation = Calc.Angle(GrapplePoint - Position) + ((end.X < start.X) ? 3.1415927f : 0f);

				// The leader is updated by hand so following keys keep up with the fast move.
				Leader.Update();

				// Speed rings spawn over the last 20 percent of the pull.
				if (t > 0.8f) {
					Scene.Add(
						Engine.Pooler.Create<SpeedRing>().Init(seizePlayer ? maddy.TopCenter : Center, Hook.Rotation, Color.White)
					);
				}
				if (seizePlayer) {
					maddy.Position = Position - maddy.carryOffset - Vector2.UnitY * maddy.Sprite.CarryYOffset;
				}

				Hook.RenderPosition = (GrapplePoint);

				yield return null;
			}

			Hold.CheckAgainstColliders();

			Position = end;
			Hook.RenderPosition = GrapplePoint;
			if (seizePlayer) {
				maddy.Position = Position - maddy.carryOffset - Vector2.UnitY * maddy.Sprite.CarryYOffset;
				Vector2 vector2 = (Position - prev) / Engine.DeltaTime;
				maddy.Speed = Calc.SafeNormalize(vector2, Math.Min(vector2.Length(), 450f));
			}

			Sprite.Rotation = 0f;
			Sprite.Position.Y = 0f;

			yield return null;
			Collidable = AllowPushing = true;
			// With the player seized, both return to normal movement and the agent is carried
			// again; alone, she stays hanging in StOnGrapple.
			if (seizePlayer) {
				maddy.Collidable = true;
				maddy.StateMachine.State = Player.StNormal;
				StateMachine.State = StCarried;
			}
			else {
				StateMachine.State = StOnGrapple;
				Sprite.Play("on_grapple");
				Audio.Play("event:/char/madeline/backpack_drop", Position);
				
			}
			Hook.Visible = false;
			yield return null;
		}

		/// <summary>
		/// Returns the first node in list order that contains the agent, or null when none does.
		/// </summary>
		public AgentNavNode GetCurrentNode() {
			foreach (AgentNavNode node in NavData.Data.NavNodes) {
				if (node.Within(this)) return node;
			}
			return null;
		}

		/// <summary>
		/// Loops forever: wait to be inside a node, move within it while the player shares it, then
		/// pick a target node and navigate there.
		/// </summary>
		public IEnumerator FollowPlayer(Player player) {
			while (true) {
				AgentNavNode current = null;
				while (current == null) {
					current = GetCurrentNode();
					yield return null;
				}
				current.OnEntry(this);
				while (player != null && current.CollideCheck(player)) {
					// Each frame builds a fresh traversal toward the player's current position and
					// advances it one step, stopping once within 20 px horizontally, so the aim
					// follows the player.
					current.TraverseWithin(this, player.Position, a => Math.Abs(this.X - player.X) < 20f).MoveNext();
					yield return null;
				}
				vInput.JoyX = 0;
				AgentNavNode playerTarget = null;
				float running_dist = 200;
				while (playerTarget == null) {
					// While the player is missing or dead, looks for the scene's player again each frame.
					while (player == null || player.Dead) {
						yield return null;
						player = Scene.Tracker.GetEntity<Player>();
					}
					// A node containing the player wins immediately; otherwise the nearest enabled
					// node that allows following, within 200 px of the player, is chosen.
					foreach (AgentNavNode node in NavData.Data.NavNodes) {
						if (node.CollideCheck(player)) {
							playerTarget = node;
							break;
						}
						if (!node.FollowPlayerTo()) continue;
						
						float dist = node.DistanceTo(player.Center);
						if (dist < running_dist) {
							if (node.Disabled(player.level)) continue;
							running_dist = dist;
							playerTarget = node;
						}
					}
					yield return null;
				}
				if (playerTarget != current) {
					yield return NavigateTo(current, playerTarget);
				}
				yield return null;
				current = null;
				playerTarget = null;
			}			
		}

		/// <summary>
		/// Steps the wrapped routine by hand each frame and abandons it, calling on_fail, once the
		/// time spent exceeds the allotted seconds.
		/// </summary>
		public IEnumerator PerformUnderTimeLimit(IEnumerator sequence, float allotted_time, Action on_fail) {
			Coroutine action = new Coroutine(sequence);
			float time_taken = 0;
			while (action.Active) {
				action.Update();
				if (time_taken > allotted_time) {
					on_fail();
					break;
				}
				time_taken += Engine.DeltaTime;
				yield return null;
			}
		}

		public IEnumerator NavigateTo(AgentNavNode current, AgentNavNode target) {
			Stack<AgentNavEdge> path;
			// max_iterations -1 never matches the counter, so the search runs until its other exit
			// conditions.
			if ((path = Astar(current.Index, target.Index, -1)) == null)
				yield break;

			while (path.Count > 0) {
				// traverse to the node's exit
				AgentNavEdge nextEdge = path.Pop();

				bool breakout = false;
				// Walking inside the source node to the edge's start gets 1.5 times the node's
				// travel time before navigation is abandoned.
				yield return PerformUnderTimeLimit(
					nextEdge.From.TraverseWithin(this, nextEdge.StartPoint(this), nextEdge.WithinStartPoint),
					nextEdge.From.TravelTime * 1.5f,
					() => breakout = true
				);
				if (breakout) break;

				// wait until it becomes possible to get to our next node
				while (!nextEdge.To.ActiveCheck(this.Scene as Level)) {
					vInput.JoyX = 0;
					yield return null;
				}

				// traverse to next node.
				yield return PerformUnderTimeLimit(nextEdge.TraverseThrough(this), nextEdge.TimeCost * 2f, () => breakout = true);
				if (breakout) break;

				// we can just reset once we complete a traversal because we're going node-by-node.
				nextEdge.To.OnEntry(this);
				yield return null;
			}
			vInput.JoyY = vInput.JoyX = 0;
			yield break;
		}


		// runs A* from the provided start node to the end node.
		// returns a stack, where each Pop reveals the next edge that must be traversed to reach the goal using the quickest path.
		public Stack<AgentNavEdge> Astar(int startNode, int endNode, int max_iterations) {

			Level level = Scene as Level;
			List<int> availableNodes = new List<int>(
				// list of nodes, sorted by the time it takes to travel from the start node.
				// Every iteration, we explore a node, find its children, and update their time info. This avoids costly .min searches.
				[startNode]
			);
			// timeToReach holds the best known cost per node, incomingNode the predecessor on that
			// route, and heuristic_eval the cached estimate to the end node; -1 marks unknown.
			float[] timeToReach = new float[NavData.Data.NavNodes.Count];
			int[] incomingNode = new int[NavData.Data.NavNodes.Count];
			float[] heuristic_eval = new float[NavData.Data.NavNodes.Count];
			
			// Removes the node if listed, computes its heuristic once, then reinserts it at an
			// index found by binary search on cost plus 1.5 times the heuristic.
			void MarkAvailable(int node) {
				availableNodes.Remove(node);
				if (heuristic_eval[node] < 0) {
					heuristic_eval[node] = NavData.Data.NavNodes[node].HeuristicTo(NavData.Data.NavNodes[endNode]);
				}
				int i = 0;
				int j = availableNodes.Count - 1;
				int k = 0;

				// binary search
				while (i < j) {
					k = i + (j - i) / 2;
					int other = availableNodes[k];
					// heuristic adds patience by checking nodes closer to the end.
					if (timeToReach[node] + heuristic_eval[node] * 1.5f < timeToReach[other] + heuristic_eval[other] * 1.5f) {
						j = k - 1;
					} else {
						i = k + 1;
					}
				}
				k = i + (j - i) / 2;
				availableNodes.Insert(k, node);
			}

			// setup
			for (int i = 0; i < NavData.Data.NavNodes.Count; i++) {
				heuristic_eval[i] = -1;
				timeToReach[i] = -1;
				incomingNode[i] = -1;
			}
			timeToReach[startNode] = 0;
			// The start node points to itself, which marks where path rebuilding stops.
			incomingNode[startNode] = startNode;
			heuristic_eval[startNode] = NavData.Data.NavNodes[startNode].HeuristicTo(NavData.Data.NavNodes[endNode]);
			int exploreNode = availableNodes[0];

			bool reachedEnd = false;
			int iteration_counter = 0;
			// step
			for (; !availableNodes.Contains(endNode) && availableNodes.Count > 0 && iteration_counter != max_iterations; iteration_counter++) {
				exploreNode = availableNodes[0];
				// all node outgoing edges that lead to a node that we could possibly get to
				// the null check is because we (needlessly) keep empty neighbour values in NavEdges. We could fix this by making the array not a square matrix, but the code
				// readability falls off a cliff.
				for (int i = 0; i < NavData.Data.NavNodes.Count; i++) {
					if (exploreNode != i) {
						// NavEdges is indexed [from, to]; disabled destination nodes are skipped.
						AgentNavEdge neighbour = NavData.Data.NavEdges[exploreNode, i];
						if (neighbour == null || NavData.Data.NavNodes[i].Disabled(level)) {
							continue;
						}
						// Reaching the end node through any edge ends the search at once, without
						// comparing costs.
						if (i == endNode) {
							incomingNode[i] = exploreNode;
							// if we reach the end early, we stop searching
							reachedEnd = true;
							break;
						}
						// get time overall to reach this node
						float currentTime = timeToReach[exploreNode] + neighbour.TimeCost;

						if (timeToReach[i] < 0 || currentTime < timeToReach[i]) {
							timeToReach[i] = currentTime;
							incomingNode[i] = exploreNode;
							// always mark nodes as available to be sorted to a new loc
							MarkAvailable(i);
						}
					}
				}
				if (reachedEnd) break;
				// The explored node is removed by value once its neighbours are processed, since
				// a cheaper neighbour may now sit before it at index 0.
				availableNodes.Remove(exploreNode);
			}
			
			int current = startNode;
			// With no route found, the fallback picks the node with the smallest positive
			// heuristic among those reached, so the agent at least heads closer.
			if (reachedEnd || availableNodes.Contains(endNode)) {
				current = endNode;
			}
			// if we didn't reach the goal, find the closest node in total to it.
			else {
				for (int i = 0; i < NavData.Data.NavNodes.Count; i++) {
					if (heuristic_eval[i] > 0 && heuristic_eval[i] < heuristic_eval[current]) {
						current = i;
					}
				}
			}

			// build the path
			Stack<AgentNavEdge> path = new Stack<AgentNavEdge>();
			// Edges are pushed from the goal back to the start, so the first Pop yields the first
			// edge: for 0 to 3 to 5 it pushes (3,5), then (0,3).
			while (incomingNode[current] != current) {
				path.Push(NavData.Data.NavEdges[incomingNode[current], current]);
				current = incomingNode[current];
			}
			return path;
		}

		// simply checks whether in a hazard.
		public bool SimpleDeathCheck() {
			// Only a live, collidable, unheld, non-invincible agent can die, and only once nav
			// data is baked; then any overlap with a death box counts.
			if (!Dead && Collidable && !Hold.IsHeld && !((Scene as Level)?.Session?.GetFlag("santasgifts25_lilacisle_agent_invincible") ?? false)) {
				if (NavData.Data?.Baked() ?? false) {
					foreach (Rectangle h in NavData.Data.DeathBoxes) {
						if (base.Collider.Collide(h)) {
							return true;
						}
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Dead blocks another death; entering StDead starts DeadRoutine.
		/// </summary>
		public void Die() {
			Dead = true;
			StateMachine.State = StDead;
			Collidable = AllowPushing = false;
			this.GoalRoutine = null;
			this.CurrentGoal = null;
			Sprite.Visible = Hook.Visible = false;
			Add(new DeathEffect(respawnColor));
			Audio.Play("event:/char/madeline/death", Position);
		}
		
		public IEnumerator DeadRoutine() {
			Level level;
			// With separate respawn on, the agent revives alone after 1 s at the session respawn
			// point; otherwise the player is killed after 0.1 s.
			if ((level = Scene as Level) != null && level.Session.GetFlag("santasgifts25_lilacisle_agent_seperate_respawn")) {
				yield return 1f;
				Position = (Scene as Level).Session.RespawnPoint.Value;
				Audio.Play("event:/char/madeline/revive", Position);
				Depth = -1000000;

				respawnEase = 1f;
				// The effect starts from the respawn point clamped 40 px inside the room bounds,
				// then travels back to the agent over 0.6 s while respawnEase fades from 1 to 0.
				Vector2 from = new Vector2(
					MathHelper.Clamp(Position.X, level.Bounds.Left + 40, level.Bounds.Right - 40),
					MathHelper.Clamp(Position.Y, level.Bounds.Top + 40, level.Bounds.Bottom - 40)
				);
				deadOffset = from;
				from -= Position;
				respawnTween = Tween.Create(Tween.TweenMode.Oneshot, null, 0.6f, start: true);
				respawnTween.OnUpdate = (Tween t) => {
					deadOffset = Vector2.Lerp(from, Vector2.Zero, t.Eased);
					respawnEase = 1f - t.Eased;
				};
				respawnTween.OnComplete = delegate (Tween t) {
					// Completion only revives the agent if nothing has changed its state since
					// death.
					if (StateMachine.State == StDead) {
						StateMachine.State = StNormal;
						Sprite.Scale = new Vector2(1.5f, 0.5f);
						Dead = false;
						Collidable = AllowPushing = true;
						Sprite.Visible = true;
					}
				};
				Add(respawnTween);
				yield break;
			}
			yield return 0.1f;
			Scene.Tracker.GetEntity<Player>()?.Die(Vector2.Zero, true, true);
		}

		/// <summary>
		/// Cuts every AlexNavHazard rectangle, from any room in the map, out of the floor and wall
		/// span lists in place.
		/// </summary>
		public static void CutNavHazards(List<FallSpan> fallSpans, List<ClimbSpan> wallSpans, Level level) {

			void SpliceFalls(Rectangle h) {
				int total = fallSpans.Count;
				for (int i = 0; i < total; i++) {
					FallSpan item = fallSpans[i];
					// if within the 'y' range of the collider and within the x-range of the collider.
					if (!(item.Y < (float)h.Top) && !(item.Y > (float)h.Bottom) && !(h.Right < item.Left) && !(h.Left > item.Right)) {
						FallSpan left = new FallSpan {
							Left = item.Left,
							Right = Math.Min(item.Right, (float)h.Left),
							Y = item.Y
						};
						FallSpan right = new FallSpan {
							Left = Math.Max(item.Left, (float)h.Right),
							Right = item.Right,
							Y = item.Y
						};

						// Zero-width pieces are discarded like invalid ones, and when neither
						// piece survives the span is removed and the index stepped back.
						if (left.Valid() && left.Left != left.Right) {
							if (right.Valid() && right.Left != right.Right) {
								fallSpans.Insert(i, left);
								fallSpans[i + 1] = right;
								total++;
								i++;
							}
							else {
								fallSpans[i] = left;
							}
						}
						else {
							if (right.Valid() && right.Left != right.Right)
							{
								fallSpans[i] = right;
							}
							else
							{
								fallSpans.RemoveAt(i);
								i--;
								total--;
								
							}
						}
					}
				}
			}

			void SpliceWalls(Rectangle h) {
				int total = wallSpans.Count;
				for (int i = 0; i < total; i++) {
					ClimbSpan item = wallSpans[i];
					// if within the 'x' range of the collider and within the y-range of the collider.
					if (!(item.X < (float)h.Left) && !(item.X > (float)h.Right) && !(h.Top > item.Bottom) && !(h.Bottom < item.Top)) {
						ClimbSpan left = new ClimbSpan {
							Top = item.Top,
							Bottom = Math.Min(item.Bottom, (float)h.Top),
							X = item.X
						};
						ClimbSpan right = new ClimbSpan {
							Top = Math.Max(item.Top, (float)h.Bottom),
							Bottom = item.Bottom,
							X = item.X
						};

						if (left.Valid() && left.Top != left.Bottom) {
							if (right.Valid() && right.Top != right.Bottom) {
								wallSpans.Insert(i, left);
								wallSpans[i + 1] = right;
								total++;
								i++;
							}
							else {
								wallSpans[i] = left;
							}
						}
						else {
							if (right.Valid() && right.Top != right.Bottom)
							{
								wallSpans[i] = right;
							}
							else
							{
								wallSpans.RemoveAt(i);
								i--;
								total--;
							}
						}
					}
				}
			}

			// Hazard positions are room-relative, so the room's position is added to get world
			// coordinates.
			foreach (LevelData item in level.Session.MapData.Levels) {
				foreach (EntityData item2 in item.Entities) {
					if (item2.Name == "SantasGifts25/AlexNavHazard") {
						Rectangle h = new Rectangle((int)(item2.Position.X + item.Position.X), (int)(item2.Position.Y + item.Position.Y), item2.Width, item2.Height);
						SpliceFalls(h);
						SpliceWalls(h);
					}
				}
			}
		}

		/// <summary>
		/// Returns the part of target the agent can land on when walking off pos, or jumping when
		/// fromJump, or null; a jump can reach floors up to 26 px higher and adds 26 to the drop.
		/// </summary>
		public static FallSpan? GetFallRange(Vector2 pos, FallSpan target, bool fromJump) {
			float height = target.Y - pos.Y;
			if (height < (fromJump ? -26f : 0f)) {
				return null;
			}
			if (fromJump) {
				height += 26f;
			}
			// Reach assumes falling at the 160 px/s cap at 95 percent air speed: an 80 px walk-off
			// drop gives t 0.5 and reach 42.75 px, and a jump adds 45.
			float fallTime = height / FALL_SPEED;
			float reach = 0.95f * fallTime * AIR_SPEED;
			if (fromJump) {
				reach += 45f;
			}
			if (target.Right < pos.X - reach) {
				return null;
			}
			if (target.Left > pos.X + reach) {
				return null;
			}
			FallSpan range = new FallSpan {
				Left = Math.Max(pos.X - reach, target.Left),
				Right = Math.Min(pos.X + reach, target.Right),
				Y = target.Y
			};
			if (!range.Valid()) {
				return null;
			}
			float startY;
			if (fromJump) {
				// The probe rises 26 px from pos, stopping at ceilings, so sight lines start from
				// the jump's real apex.
				Actor probe = new Actor(new Vector2(pos.X, pos.Y)) {
					Collider = new Hitbox(8f, 11f, -4f, -11f)
				};
				probe.Added(Engine.Scene);
				probe.MoveV(-26f);
				startY = probe.Position.Y;
			}
			else {
				startY = pos.Y - 1f;
			}
			return VisibleRange(new Vector2(pos.X, startY), range);
		}

		/// <summary>
		/// Walks each end inward in 16 px steps until the line from start to 1 px above the floor
		/// is clear of solid tiles, rejects results narrower than 8 px, then trims 2 px from each
		/// side.
		/// </summary>
		public static FallSpan? VisibleRange(Vector2 start, FallSpan Span) {
			float left = Span.Left;
			Grid grid = (Engine.Scene as Level).SolidTiles.Grid;
			while (left <= Span.Right && grid.Collide(new Vector2(left, Span.Y - 1f), start)) {
				left += 16f;
			}
			if (left >= Span.Right - 8f) {
				return null;
			}
			float right = Span.Right;
			while (right >= left && grid.Collide(new Vector2(right, Span.Y - 1f), start)) {
				right -= 16f;
			}
			if (right < left + 8f) {
				return null;
			}
			FallSpan visible = new FallSpan {
				Left = left + 2f,
				Right = right - 2f,
				Y = Span.Y
			};
			if (!visible.Valid()) {
				return null;
			}
			return visible;
		}

		public struct GrappleSpan {
			public Vector2 Center;
			
			/// <summary>
			/// One grapple point per AlexTorch placement across every room, in world coordinates.
			/// </summary>
			public static List<GrappleSpan> GetSpans(Level level) {
				List<GrappleSpan> list = new List<GrappleSpan>();
				foreach (LevelData levelData in level.Session.MapData.Levels) {
					foreach (EntityData entityData in levelData.Entities) {
						if (entityData.Name != "SantasGifts25/AlexTorch") {
							continue;
						}
						list.Add(new GrappleSpan
						{
							Center = entityData.Position + levelData.Position
						});
					}
				}
				return list;
			}
		}
		
		// fall/jump ranges
		public struct FallSpan {
			public float Left;
			public float Right;
			public float Y;

			/// <summary>
			/// Zero-width span at a single point.
			/// </summary>
			public static FallSpan From(Vector2 pos) {
				return new FallSpan {
					Left = pos.X,
					Right = pos.X,
					Y = pos.Y
				};
			}
			
			public bool Valid() {
				return Left <= Right;
			}
			
			public Vector2 Center => new Vector2((Left + Right) * 0.5f, Y);
			
			public FallSpan? Union(FallSpan other) {
				// Touching spans count as overlapping, so a union joins them; spans at different
				// heights never combine.
				if (other.Y != Y || other.Left > Right || other.Right < Left) {
					return null;
				}

				FallSpan fallSpan = new FallSpan {
					Left = Math.Min(Left, other.Left), // *could* enforce a different 'true' minimum connection size, this is just the default I was using before.
					Right = Math.Max(Right, other.Right),
					Y = Y
				};
				if (!fallSpan.Valid()) {
					return null;
				}
				return fallSpan;
			}

			public FallSpan? Intersection(FallSpan other) {
				if (other.Y != Y || other.Left > Right || other.Right < Left) {
					return null;
				}

				FallSpan fallSpan = new FallSpan {
					Left = Math.Max(Left, other.Left),
					Right = Math.Min(Right, other.Right),
					Y = Y
				};

				if (!fallSpan.Valid()) {
					return null;
				}

				return fallSpan;
			}
			
			/// <summary>
			/// Merges each pair in place: a union replaces spans[i], spans[j] is removed and j is
			/// stepped back.
			/// </summary>
			public static void MergeSpans(List<FallSpan> spans) {
				for (int i = 0; i < spans.Count; i++) {
					for (int j = i + 1; j < spans.Count; j++) {
						FallSpan? fallSpan = spans[i].Union(spans[j]);
						if (fallSpan != null) {
							spans[i] = fallSpan.Value;
							spans.RemoveAt(j);
							j--;
						}
					}
				}
			}

			public static List<FallSpan> GetFloors(Level level) {
				List<FallSpan> spans = new List<FallSpan>();
				Grid collider = level.SolidTiles.Collider as Grid;
				
				int yStart = 0;
				int yEnd = level.Session.MapData.TileBounds.Height;
				int xStart = 0;
				int xEnd = level.Session.MapData.TileBounds.Width;

				for (int y = yStart; y < yEnd; y++) {
					// find floor below an empty tile
					int blockStart = xStart;

					while (true) {
						for (; blockStart < xEnd; blockStart++) {
							// A tile is standable when it and the tile above are empty and the
							// tile below is solid, giving 16 px of headroom for the 11 px agent.
							if (!collider.Data[blockStart, y] && !collider.Data[blockStart, y - 1] && collider.Data[blockStart, y + 1]) {
								break;
							}
						}
						if (blockStart >= xEnd) {
							break;
						}

						// find the end of the block
						// hanging off the end isnt an issue because solid tiles will block
						int blockEnd = blockStart;
						while (blockEnd < xEnd) { 
							if (!collider.Data[blockEnd, y] && !collider.Data[blockEnd, y - 1] && collider.Data[blockEnd, y + 1]) {
								blockEnd++;
								continue;
							}
							else break;
						}

						// Edges are tile boundaries in world pixels; Y is the bottom pixel row of
						// the empty tile, so a run of tiles 3 to 5 at AbsoluteX 0 gives Left 24
						// and Right 48.
						FallSpan result = new FallSpan
						{
							Left = (int)(blockStart * 8 + collider.AbsoluteX),
							Right = (int)(blockEnd * 8 + collider.AbsoluteX),
							Y = (int)(y * 8 + collider.AbsoluteY + 7)
						};
						if (result.Valid()) {
							spans.Add(result);
						}
						blockStart = blockEnd;
					}
				}
				return spans;
			}
		}

		/// <summary>
		/// Vertical climbable segment at X, with IntoWall telling which side the wall is on.
		/// </summary>
		public struct ClimbSpan {
			public float Top;
			public float Bottom;
			public float X;

			public Facings IntoWall;

			/// <summary>
			/// Point 4 px below the wall's bottom, where the agent lands when dropping off it.
			/// </summary>
			public FallSpan GetBottomFall() {
				return new FallSpan {
					Left = X,
					Right = X,
					Y = Bottom + 4
				};
			}

			public FallSpan GetTopFall() {
				return new FallSpan {
					Left = X,
					Right = X,
					Y = Top
				};
			}

			public bool Valid() {
				return Top <= Bottom;
			}
			
			public static List<ClimbSpan> GetWalls(Level level) {
				List<ClimbSpan> ret = new List<ClimbSpan>();
				Grid collider = level.SolidTiles.Collider as Grid;

				int yStart = 0;
				int yEnd = level.Session.MapData.TileBounds.Height;
				int xStart = 0;
				int xEnd = level.Session.MapData.TileBounds.Width;

				// Checks each tile boundary between columns x and x+1 for runs where exactly one
				// side is solid.
				for (int x = xStart; x < xEnd; x++) {
					int blockStart = yStart;
					while (blockStart < yEnd) {
						// find closest wall
						Facings dir = Facings.Right;
						int exclusiveStart = x;
						int exclusiveEnd = x;


						for (; blockStart < yEnd; blockStart++) {
							bool startLeft = collider.Data[x, blockStart];
							bool startRight = collider.Data[x + 1, blockStart];
							// Solid on the left sets dir Left, with column x solid and x+1 empty;
							// solid on the right is the reverse. exclusiveStart names the solid
							// column and exclusiveEnd the empty one.
							if (startLeft && !startRight) {
								dir = Facings.Left;
								exclusiveEnd++;
								break;
							}
							else if (startRight && !startLeft) {
								dir = Facings.Right;
								exclusiveStart++;
								break;
							}
						}
						
						// no wall found
						if (blockStart >= yEnd) {
							break;
						}

						int blockEnd = blockStart;
						while (blockEnd < yEnd) {
							// The run continues while the solid side stays solid and the open side
							// stays empty, so a flip of sides ends it and the next run starts
							// there.
							if (collider.Data[exclusiveStart, blockEnd] && !collider.Data[exclusiveEnd, blockEnd]) {
								blockEnd++;
								continue;
							}
							else break;
						}
						ret.Add(new ClimbSpan
						{
							Bottom = (int)(blockEnd * 8 + collider.AbsoluteY),
							Top = (int)(blockStart * 8 + collider.AbsoluteY),
							IntoWall = dir,
							// the leftmost wall's hitbox collides with x - 1, and the right OTOH collides with x + 8 (?! this is asymmetric I know I know)
							// so, make position relative to facing to account for this
							X = (int)(x * 8 + collider.AbsoluteX + ((int)dir == (int)Facings.Left ? 9 : 8)),
						});
						blockStart = blockEnd;
					}
				}
				return ret;
			}
		}
	}
}
