/*
 * Builds a first-person 3D walking scene and runs it inside the Celeste engine, using the
 * Celeste3DEngine types. The entity subscribes to EngineEntity.OnEngineLoad. When the event fires,
 * StartBuilder fills a new Scene3D with a camera, a HUD, meshes, colliders and lighting, then
 * loads it. A GameManagerLogic component drives the rest: its start callback samples the floor
 * into a heightmap, and its update callback runs OnUpdateLoop every frame for input, terrain
 * following, the compass, hovering berries and sounds. Trigger colliders change shared fields such
 * as objectives, isCloseToAnyObjective and blockInput, and the fifth berry unloads the scene and
 * sets a session flag.
 */
using Celeste.Mod.Celeste3DEngine;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Celeste.Mod.SantasGifts25.Entities {
	/// <summary>
	/// Registered for map data under this entity name, so placing it in a level creates the builder
	/// through the EntityData constructor.
	/// </summary>
	[CustomEntity("Forest3DWalk/builder")]
	public class Forest3DWalkBuilder : Entity {
		/// <summary>
		/// Subscribes to the engine load event at construction, so the 3D scene is only built when
		/// OnEngineLoad fires and not when the entity is added; each constructed instance adds its
		/// own handler.
		/// </summary>
		public Forest3DWalkBuilder(EntityData data, Vector2 offset) : base(data.Position + offset) {
			EngineEntity.OnEngineLoad += OnEngineLoad;
		}

		/// <summary>
		/// Parameterless variant for code that creates the builder without map data; it subscribes
		/// the same handler.
		/// </summary>
		public Forest3DWalkBuilder() : base(Vector2.Zero) {
			EngineEntity.OnEngineLoad += OnEngineLoad;
		}

		EngineEntity engineEntity;
		Scene3D mainScene;
		Scene celesteScene;
		/// <summary>
		/// Created eagerly so that StartBuilder can attach its Start and Update callbacks before
		/// the component is added to the GameManager object.
		/// </summary>
		GameManagerLogic gameManagerLogic = new GameManagerLogic();
		Forest3DWalkHUDBuilder HUDBuilder;
		Camera3D camera;
		GameObject GameManager;
		FloorHeightMap heightMap;
		/// <summary>
		/// Berries still waiting to be picked up; the compass points at the nearest one and
		/// MoveBerries makes them hover, and each pickup handler removes its berry so both stop
		/// treating it as a target.
		/// </summary>
		List<GameObject> objectives = new();
		GameObject berry1, berry2, berry3;

		//Decorations
		GameObject trees, lamp, lampGlass, bench, benchShadow, barn, barnDeco, hay1, hay2, altar, arches, pedestal, compass, floor;

		//Slender
		GameObject slenderBarn, slenderPedestal, slenderClose;

		//Lights
		ConeLight lampTorchLight;

		//Colliders
		bool pedestalTriggered;
		/// <summary>
		/// Trigger volumes kept in fields so their enter and exit handlers can be wired after they
		/// are added to their objects.
		/// </summary>
		BoxCollider3D barnTrigger;
		SphereCollider3D pedestalTrigger;

		//Properties
		int berriesCollected = 2;
		/// <summary>
		/// Seconds the last pickup waits before the scene unloads, walking speed in units per
		/// second, and keyboard or stick turn speed in degrees per second.
		/// </summary>
		float timeBeforeTransition = 10f, moveSpeed = 3f, rotateSpeed = 90f;
		/// <summary>
		/// Footsteps play at most once per stepInterval seconds of continuous movement;
		/// timeSinceLastStep counts toward that.
		/// </summary>
		float stepInterval = 0.6f, timeSinceLastStep;
		float flapInterval = 1f, timeSinceLastFlap;
		/// <summary>
		/// A single flag shared by every berry's proximity sphere, so whichever enter or exit event
		/// fired last decides whether wing flaps play.
		/// </summary>
		bool isCloseToAnyObjective;
		bool movedEnough;
		/// <summary>
		/// False until the cursor has been re-centred once after the window gains focus, so the
		/// first frame produces no mouse-look jump.
		/// </summary>
		bool mouseJustCaptured;
		/// <summary>
		/// Switches the left and forward keys between A/W and Q/Z; toggled with G.
		/// </summary>
		bool isEnglishControls = true;
		/// <summary>
		/// Set while the pedestal scare plays; it stops movement, rotation and key toggles, while
		/// the height, compass and sound updates keep running.
		/// </summary>
		bool blockInput;

		void OnEngineLoad(EngineEntity entity, Scene scene) {
			StartBuilder(entity, scene);
		}

		/// <summary>
		/// Builds the whole scene in a fixed order. The camera must exist before CreateGameObjects,
		/// because the torch light follows camera.transform. The objects must exist before
		/// CreateColliders, which attaches components to them. The scene is loaded only after
		/// everything has been added.
		/// </summary>
		void StartBuilder(EngineEntity entity, Scene scene) {
			Logger.Error("Forest3DWalk", "Starting builder...");

			engineEntity = entity;
			celesteScene = scene;
			mainScene = new Scene3D();

			// The heightmap is built from the floor mesh when the manager component starts, and
			// not here, so it is still null until that start callback has run;
			// CalculateCameraHeight and the tree-collider snap both skip terrain sampling while it
			// is null.
			gameManagerLogic.StartCall += () => {
				heightMap = FloorHeightMap.BuildHeightmapFromMesh(floor, 1024, 1024);
			};
			gameManagerLogic.UpdateCall += () => {
				OnUpdateLoop();
			};

			SetupCamera();

			CreateUI();

			// Sets the default material before any MeshRenderer is created in CreateGameObjects.
			CreateMaterial();
			CreateGameObjects();
			CreateColliders();
			CreateLightSettings();

			EngineEntity.LoadScene(mainScene);
		}

		void SetupCamera() {
			// Starting position and Euler rotation of the player's view; the camera object doubles
			// as the player.
			Camera3D camera = new Camera3D(new Vector3(4.3684955f, 2.147541f, -2.0358f), new Vector3(-5.066552f, 98.37081f, 0f), "MainCamera");
			// Four detectors, each offset 0.1 units along +Z, -Z, -X and +X around the camera, so
			// a collision can be sensed in each horizontal direction.
			CollisionDetector collisionDetector1 = new CollisionDetector(5f);
			collisionDetector1.offset = new Vector3(0, 0f, 0.1f);
			CollisionDetector collisionDetector2 = new CollisionDetector(5f);
			collisionDetector2.offset = new Vector3(0, 0f, -0.1f);
			CollisionDetector collisionDetector3 = new CollisionDetector(5f);
			collisionDetector3.offset = new Vector3(-0.1f, 0f, 0);
			CollisionDetector collisionDetector4 = new CollisionDetector(5f);
			collisionDetector4.offset = new Vector3(0.1f, 0f, 0);

			camera.AddComponent(collisionDetector1);
			camera.AddComponent(collisionDetector2);
			camera.AddComponent(collisionDetector3);
			camera.AddComponent(collisionDetector4);

			this.camera = camera;

			mainScene.AddGameObject(camera);
			mainScene.SetMainCamera(camera);
		}

		void CreateUI() {
			HUDBuilder = new Forest3DWalkHUDBuilder();
			HUDBuilder.Init();

			// The HUD canvas is added as an ordinary scene object, while the compass further down
			// goes in through AddHUDObject.
			mainScene.AddGameObject(HUDBuilder.canvas);
		}

		void CreateGameObjects() {
			List<GameObject> gameObjectsToAdd = new();

			// background
			gameObjectsToAdd.Add(floor = new GameObject(new Vector3(0, 0, 0), new Vector3(0, 0, 0), Vector3.One, "floor"));
			// The floor renderer casts no shadows; the same floor object is later sampled into the
			// heightmap.
			floor.AddComponent(new MeshRenderer("floor", "hdgrass"));
			floor.GetComponent<MeshRenderer>().castsShadows = false;

			//trees
			gameObjectsToAdd.Add(trees = new GameObject(Vector3.Zero, Vector3.Zero, Vector3.One, "trees"));
			trees.AddComponent(new MeshRenderer("trees", "tree"));

			//lamp
			gameObjectsToAdd.Add(lamp = new GameObject(new Vector3(0, 0.575f, 0), Vector3.Zero, Vector3.One * 0.2f, "lamp"));
			lamp.AddComponent(new MeshRenderer("lamp", "lamp"));

			gameObjectsToAdd.Add(lampGlass = new GameObject(new Vector3(0, 0.575f, 0), Vector3.Zero, Vector3.One * 0.2f, "lampGlass"));
			lampGlass.AddComponent(new MeshRenderer("lampGlass", "lampGlass"));

			//bench
			gameObjectsToAdd.Add(bench = new GameObject(Vector3.Zero + new Vector3(0f, 0.2f, 0f), Vector3.Zero, Vector3.One * 0.8f, "bench"));
			bench.AddComponent(new MeshRenderer("bench", "bench"));
			// The bench is drawn even when frustum culling would otherwise skip it.
			bench.GetComponent<MeshRenderer>().isFrustumCulled = false;

			gameObjectsToAdd.Add(benchShadow = new GameObject(Vector3.Zero, Vector3.Zero, Vector3.One, "benchShadow"));
			benchShadow.AddComponent(new MeshRenderer("benchShadow", "benchShadow"));

			//berry
			gameObjectsToAdd.Add(berry1 = new GameObject(new Vector3(-39.3f, 1.2f, 5.93f), Vector3.Zero, Vector3.One, "berry1"));
			berry1.AddComponent(new MeshRenderer("berry", "berry"));

			gameObjectsToAdd.Add(berry3 = new GameObject(new Vector3(19.7f, 0.77f, 40.5f), new Vector3(0f, -137, 0f), Vector3.One, "berry3"));
			berry3.AddComponent(new MeshRenderer("berry", "berry"));

			// Only berry1 and berry3 start as objectives; berry2 is created by CreateLastBerry
			// once four berries are counted.
			objectives.Add(berry1);
			objectives.Add(berry3);

			//barn
			gameObjectsToAdd.Add(barn = new GameObject(new Vector3(-39.3f, 2.07f, 5.93f), Vector3.Zero, Vector3.One, "barn"));
			barn.AddComponent(new MeshRenderer("barn", "barn"));

			gameObjectsToAdd.Add(barnDeco = new GameObject(new Vector3(-39.3f, 2.07f, 5.93f), Vector3.Zero, Vector3.One, "barnDeco"));
			barnDeco.AddComponent(new MeshRenderer("barnDeco", "barnDeco"));

			//hay
			gameObjectsToAdd.Add(hay1 = new GameObject(new Vector3(-37.4f, 0.33f, 10.2f), new Vector3(0, 90f, 0f), Vector3.One * 1.4f, "hay1"));
			hay1.AddComponent(new MeshRenderer("hay", "hay"));

			gameObjectsToAdd.Add(hay2 = new GameObject(new Vector3(-41.6f, 0.42f, 10.3f), Vector3.Zero, Vector3.One * 1.4f, "hay2"));
			hay2.AddComponent(new MeshRenderer("hay", "hay"));

			gameObjectsToAdd.Add(altar = new GameObject(new Vector3(39.256f, 7.15053f, -16.682f), Vector3.Zero, Vector3.One, "altar"));
			altar.AddComponent(new MeshRenderer("altar", "altar"));
			gameObjectsToAdd.Add(arches = new GameObject(new Vector3(39.256f, 7.5053f, -16.682f), Vector3.Zero, Vector3.One, "arches"));
			arches.AddComponent(new MeshRenderer("arches", "arches"));

			gameObjectsToAdd.Add(pedestal = new GameObject(new Vector3(19.7f, -0.24f, 40.5f), new Vector3(0, -47f, 0), Vector3.One, "pedestal"));
			pedestal.AddComponent(new MeshRenderer("pedestal", "pedestal"));

			//Slender
			gameObjectsToAdd.Add(slenderBarn = new GameObject(Vector3.Zero, Vector3.Zero, Vector3.One, "slenderBarn"));
			slenderBarn.AddComponent(new MeshRenderer("slenderBarn", "slender"));
			slenderBarn.enabled = false;

			gameObjectsToAdd.Add(slenderPedestal = new GameObject(Vector3.Zero, Vector3.Zero, Vector3.One, "slenderPedestal"));
			slenderPedestal.AddComponent(new MeshRenderer("slenderPedestal", "slender"));

			gameObjectsToAdd.Add(slenderClose = new GameObject(Vector3.Zero, Vector3.Zero, Vector3.One, "slenderClose"));
			slenderClose.AddComponent(new MeshRenderer("slenderClose", "slender"));
			slenderClose.enabled = false;

			//compass
			compass = new GameObject(new Vector3(960, 950, 180), new Vector3(135f, 0f, 0f), Vector3.One * 60f, "compass");
			compass.AddComponent(new MeshRenderer("compass", "compass"));
			mainScene.AddHUDObject(compass);

			// The compass is made unlit with a light grey tint, so the scene's dark lighting does
			// not darken it.
			Material material = compass.GetComponent<MeshRenderer>().GetMaterial();
			material.isLit = false;
			material.tint = new Vector3(0.8f, 0.8f, 0.8f);

			mainScene.AddGameObjects(gameObjectsToAdd);

			mainScene.ChangeSkyBox("cubemap");
			// An otherwise empty object that only carries gameManagerLogic, which supplies the
			// per-frame update for the whole scene.
			GameManager = new GameObject();
			GameManager.AddComponent(gameManagerLogic);
			mainScene.AddGameObject(GameManager);

			// Orange point light placed 5 units above the lamp's position.
			PointLight pointLight = new PointLight(lamp.transform.Position + new Vector3(0f, 5f, 0), Color.Orange, 8f, 7);
			mainScene.AddGameObject(pointLight);

			// The torch cone light is positioned by a FollowCamera3D component, 0.2 up and 0.35
			// along Z from the camera; B toggles it in ProcessKeyboardEvents.
			lampTorchLight = new ConeLight(camera.transform.Position, Color.Gray, 4.5f, 27.5f, 50);
			FollowCamera3D followCamera3D = new FollowCamera3D();
			followCamera3D.targetCamera = camera;
			followCamera3D.offset = new Vector3(0f, 0.2f, 0.35f);
			lampTorchLight.AddComponent(followCamera3D);
			lampTorchLight.CastsShadows = true;
			lampTorchLight.enabled = true;
			mainScene.AddGameObject(lampTorchLight);
		}

		void CreateColliders() {
			// Solid blockers give the props their physical extent; the bench box is rotated -20 to
			// match the bench mesh.
			bench.AddComponent(new BoxCollider3D(new Vector3(1f, 3f, 1.7f), new Vector3(-0.5f, 1f, -2.1f), -20, false));
			lamp.AddComponent(new SphereCollider3D(2f, new Vector3(0f, 5f, 0f)));
			// Six boxes form the barn's side walls, back wall and the front wall on both sides of
			// the doorway; the last box is rotated -70 to match the angled door.
			barn.AddComponent(new BoxCollider3D(new Vector3(0.5f, 10f, 11f), new Vector3(-3f, 0f, 0), rotation: 0));
			barn.AddComponent(new BoxCollider3D(new Vector3(0.5f, 10f, 11f), new Vector3(3f, 0f, 0), rotation: 0));
			barn.AddComponent(new BoxCollider3D(new Vector3(6f, 10f, 0.8f), new Vector3(0f, 0f, 5.3f), rotation: 0));
			barn.AddComponent(new BoxCollider3D(new Vector3(3.1f, 10f, 0.5f), new Vector3(-1.5f, 0f, -5.3f), rotation: 0));
			barn.AddComponent(new BoxCollider3D(new Vector3(1.6f, 10f, 0.5f), new Vector3(2.25f, 0f, -5.3f), rotation: 0));
			barn.AddComponent(new BoxCollider3D(new Vector3(1.8f, 10f, 0.8f), new Vector3(1.3f, 0f, -6.2f), rotation: -70));

			// A non-solid volume covering the barn interior: entering shows slenderBarn, leaving
			// hides it again.
			barnTrigger = new BoxCollider3D(new Vector3(6f, 10f, 10f), Vector3.Zero, 0, true);
			barn.AddComponent(barnTrigger);
			barnTrigger.onTriggerEnter = (_) => { slenderBarn.enabled = true; };
			barnTrigger.onTriggerExit = (_) => { slenderBarn.enabled = false; };

			hay1.AddComponent(new SphereCollider3D(1.25f, position: new Vector3(0f, 1f, 0f)));
			hay2.AddComponent(new SphereCollider3D(1.25f, position: new Vector3(0f, 1f, 0f)));

			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(-1.74f, 2.6f, 3.66f)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(0.06f, 2.6f, 3.44f)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(0.75f, 2.6f, 3.1f)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(2.25f, 2.6f, 2)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(3.2f, 2.6f, -1.15f)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(2.25f, 2.6f, -2.67f)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(-1f, 2.6f, -3.8f)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(-2.6f, 2.6f, -3f)));
			arches.AddComponent(new SphereCollider3D(0.5f, new Vector3(-3.9f, 2.6f, -2.15f)));

			altar.AddComponent(new SphereCollider3D(0.65f, new Vector3(0.79f, 2.6f, -0.9f)));

			pedestal.AddComponent(new BoxCollider3D(new Vector3(1.5f, 2f, 1.5f), rotation: 0));
			// Radius-6 trigger around the pedestal that starts the scare routine.
			pedestalTrigger = new SphereCollider3D(6f, Vector3.Zero, true);
			pedestal.AddComponent(pedestalTrigger);
			// pedestalTriggered makes the scare run only once, however many times the player
			// re-enters the sphere.
			pedestalTrigger.onTriggerEnter = (_) => { 
				if (pedestalTriggered) {
					return;
				}
				pedestalTriggered = true;
				engineEntity.Add(new Coroutine(SlenderDissapearRoutine()));
			};

			// Each pickup handler removes the berry from objectives, destroys the berry object and
			// starts CollectBerryRoutine on engineEntity; the removal stops the compass and hover
			// from still using the berry.
			SphereCollider3D berry1Col = new SphereCollider3D(1, Vector3.Zero, true);
			berry1Col.onTriggerEnter = (_) => {
				objectives.Remove(berry1);
				berry1Col.gameObject.Destroy();
				engineEntity.Add(new Coroutine(CollectBerryRoutine()));
			};
			berry1.AddComponent(berry1Col);

			SphereCollider3D berry3Col = new SphereCollider3D(1.4f, Vector3.Zero, true);
			berry3Col.onTriggerEnter = (_) => {
				objectives.Remove(berry3);
				berry3Col.gameObject.Destroy();
				engineEntity.Add(new Coroutine(CollectBerryRoutine()));
			};
			berry3.AddComponent(berry3Col);

			// Larger radius-8 spheres around each berry turn on the wing-flap sound while the
			// player is nearby.
			SphereCollider3D berry1ObjectiveCloseCol = new SphereCollider3D(8f, Vector3.Zero, true);
			berry1ObjectiveCloseCol.onTriggerEnter = (_) => { isCloseToAnyObjective = true; };
			berry1ObjectiveCloseCol.onTriggerExit = (_) => { isCloseToAnyObjective = false; };
			berry1.AddComponent(berry1ObjectiveCloseCol);

			SphereCollider3D berry3ObjectiveCloseCol = new SphereCollider3D(8f, Vector3.Zero, true);
			berry3ObjectiveCloseCol.onTriggerEnter = (_) => { isCloseToAnyObjective = true; };
			berry3ObjectiveCloseCol.onTriggerExit = (_) => { isCloseToAnyObjective = false; };
			berry3.AddComponent(berry3ObjectiveCloseCol);

			// Tree colliders are read from a data file, not placed by hand.
			CreateTreeColliders();
		}

		/// <summary>
		/// Reads the tree positions from a CSV asset and adds a 0.625-radius sphere collider to the
		/// trees object for each one. If the asset is missing an error is logged; if it exists but
		/// has no stream, nothing is added.
		/// </summary>
		void CreateTreeColliders() {
			List<Collider3D> treeColliders = new List<Collider3D>();

			string path = $"{EnginePaths.CustomExportsPath}/treeCols.csv";
			if (Everest.Content.TryGet(path, out ModAsset asset)) {
				if (asset?.Stream is not null) {
					using StreamReader streamReader = new(asset.Stream);
					string line;
					bool isHeader = true;

					while ((line = streamReader.ReadLine()) is not null) {
						// Skip header
						if (isHeader) {
							isHeader = false;
							continue;
						}

						if (string.IsNullOrWhiteSpace(line)) {
							continue;
						}

						// Column 0 is never read; columns 1 to 3 hold x, y and z.
						var columns = line.Split(',');
						// Rows with fewer than four columns, and rows whose x, y or z fail to
						// parse with the invariant culture, are dropped without a message.
						if (columns.Length < 4) {
							continue;
						}

						// Parse position
						if (float.TryParse(columns[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
							float.TryParse(columns[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y) &&
							float.TryParse(columns[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float z)) {
							// Trees outside the ±60 square are skipped; ProcessMovement clamps the
							// player to the same square, so those trees can never be reached.
							if (x > 60 || x < -60 || z > 60 || z < -60) {
								continue;
							}

							// When a heightmap exists, the collider is raised to terrain height
							// plus 1 (a sample of 2.3 gives y = 3.3); otherwise the CSV y is kept.
							// A sample of negative infinity counts as no terrain and also keeps
							// the CSV y.
							if (heightMap is not null) {
								float terrainHeight = heightMap.Sample(x, z);
								if (terrainHeight > float.NegativeInfinity)
									y = terrainHeight + 1f;
							}
							treeColliders.Add(new SphereCollider3D(0.625f, new Vector3(x, y, z)));
						}
					}

					foreach (var col in treeColliders) {
						trees?.AddComponent(col);
					}
				}
			} else {
				Logger.Error("Forest3DWalk", $"Failed to load tree colliders CSV at path '{path}'");
			}
		}

		/// <summary>
		/// Replaces the engine's default material with a low-shine, light grey diffuse and a faint
		/// specular.
		/// </summary>
		void CreateMaterial() {
			Material.SetDefaultMaterial(new Material() {
				Shininess = 3f,
				DiffuseColor = new Vector3(0.8f, 0.8f, 0.8f),
				SpecularColor = new Vector3(0.1f, 0.1f, 0.1f)
			});
		}

		/// <summary>
		/// A dark night setup: very dim ambient and directional light, with no directional shadows,
		/// plus black distance fog and height fog starting at 5.
		/// </summary>
		void CreateLightSettings() {
			LightingSettings lightingSettings = new LightingSettings();
			lightingSettings.AmbientLightColor = new Vector3(0.075f, 0.075f, 0.075f);
			lightingSettings.DirectionalLightColor = new Vector3(0.075f, 0.075f, 0.075f);
			lightingSettings.SetDirectionalLightRotation(new Vector3(-35f, 142f, 0f));
			lightingSettings.fogColor = new Vector3(0, 0, 0);
			lightingSettings.fogDensity = 0.1f;
			lightingSettings.heightFogDensity = 0.02f;
			lightingSettings.heightFogStart = 5f;
			lightingSettings.DirectionalLightCastsShadows = false;
			mainScene.SetLightingSettings(lightingSettings);
		}

		/// <summary>
		/// berriesCollected starts at 2, so the first pickup makes it 3 and the second makes it 4.
		/// At 4 the last berry spawns; picking it up reaches 5, which ends the level. The count
		/// rises at once, but the HUD counter only updates after the one-second delay between the
		/// two sounds.
		/// </summary>
		IEnumerator CollectBerryRoutine() {
			berriesCollected += 1;

			Audio.Play("event:/game/general/strawberry_get", Center);
			yield return 1f;
			Audio.Play("event:/ui/game/increment_strawberry", Center);

			HUDBuilder.SetBerryCounter(berriesCollected);

			if (berriesCollected == 4) {
				CreateLastBerry();
			}

			// At 5 the routine waits timeBeforeTransition (10 s), unloads the 3D scene, waits one
			// more second and only then sets 3D_LEVEL_COMPLETED on the current Level's session.
			if (berriesCollected == 5) {
				yield return timeBeforeTransition;

				EngineEntity.UnloadCurrentScene();
				yield return 1f;
				(Scene as Level).Session.SetFlag("3D_LEVEL_COMPLETED", true);

				Logger.Info("Forest3DWalk", "3D Level Completed");
			}
		}

		/// <summary>
		/// Spawns the final berry at the altar and gives it the same pickup and proximity triggers
		/// as the first two; it is added straight to the already-loaded scene.
		/// </summary>
		void CreateLastBerry() {
			berry2 = new GameObject(new Vector3(38.6f, 10.24f, -16.7f), new Vector3(0f, -58f, 0f), Vector3.One, "berry2");
			berry2.AddComponent(new MeshRenderer("berry", "berry"));
			mainScene.AddGameObject(berry2);
			objectives.Add(berry2);

			SphereCollider3D berry2Col = new SphereCollider3D(1, Vector3.Zero, true);
			berry2Col.onTriggerEnter = (_) => {
				objectives.Remove(berry2);
				berry2Col.gameObject.Destroy();
				engineEntity.Add(new Coroutine(CollectBerryRoutine()));
			};
			berry2.AddComponent(berry2Col);

			SphereCollider3D berry2ObjectiveCloseCol = new SphereCollider3D(8f, Vector3.Zero, true);
			berry2ObjectiveCloseCol.onTriggerEnter = (_) => { isCloseToAnyObjective = true; };
			berry2ObjectiveCloseCol.onTriggerExit = (_) => { isCloseToAnyObjective = false; };
			berry2.AddComponent(berry2ObjectiveCloseCol);
		}

		/// <summary>
		/// The pedestal scare. Input is locked, the scene renderer is switched off for 0.5 s, then
		/// switched on with slenderClose visible for 0.35 s, then off again for 0.5 s, and finally
		/// on with input restored, about 1.35 s in all. slenderPedestal is hidden at the start and
		/// never shown again.
		/// </summary>
		IEnumerator SlenderDissapearRoutine() {
			blockInput = true;
			var rend = mainScene.GetRenderer();

			rend.enabled = false;
			slenderPedestal.enabled = false;

			Audio.Play("event:/char/badeline/disappear", Center);
			Audio.Play("event:/char/badeline/disappear", Center);
			yield return 0.5f;

			rend.enabled = true;
			slenderClose.enabled = true;

			yield return 0.35f;


			rend.enabled = false;
			slenderClose.enabled = false;

			Audio.Play("event:/char/badeline/disappear", Center);
			Audio.Play("event:/char/badeline/disappear", Center);
			yield return 0.5f;

			rend.enabled = true;
			blockInput = false;
		}

		/// <summary>
		/// Called each frame by gameManagerLogic. Input handling is skipped while blockInput is
		/// set, but the height snap, compass, hover and sounds always run.
		/// </summary>
		void OnUpdateLoop() {
			if (!blockInput) {
				ProcessMovement();
				ProcessRotation();
				ProcessKeyboardEvents();
			}

			// Runs after movement, so the Y of a forward step that tilted up or down is replaced
			// by terrain height.
			CalculateCameraHeight();
			RotateCompass();
			MoveBerries();
			PlayFlapSounds();
			PlayFootstepSounds();

			HUDBuilder.Update();
		}

		/// <summary>
		/// Adds up camera-relative directions from the keys and the left stick, normalises the sum
		/// and moves at moveSpeed. Pressing W and D together therefore moves at 3 units per second,
		/// not about 4.2, and any stick tilt past the 0.2 dead zone also gives full speed.
		/// </summary>
		void ProcessMovement() {
			var gamePad = MInput.GamePads[global::Celeste.Input.gamepad];
			Vector3 translation = Vector3.Zero;

			//Keyboard Inputs
			if (MInput.Keyboard.Check(Keys.D)) {
				translation += camera.transform.Right;
			}

			// Q and Z stand in for A and W when the alternate layout is on; D and S are the same
			// in both.
			if (MInput.Keyboard.Check(isEnglishControls ? Keys.A : Keys.Q)) {
				translation += -camera.transform.Right;
			}

			if (MInput.Keyboard.Check(isEnglishControls ? Keys.W : Keys.Z)) {
				translation += camera.transform.Forward;
			}

			if (MInput.Keyboard.Check(Keys.S)) {
				translation += -camera.transform.Forward;
			}

			//Gamepad Inputs 
			if (gamePad is not null) {
				// The stick's vertical axis is negated so that pushing it forward moves the player
				// forward.
				translation += camera.transform.Right * gamePad.LeftStickHorizontal(0.2f);
				translation += camera.transform.Forward * -gamePad.LeftStickVertical(0.2f);
			}

			// Returning on zero input is needed because Vector3.Normalize of a zero vector would
			// give NaN components.
			if (translation == Vector3.Zero)
				return;

			translation = Vector3.Normalize(translation);
			translation *= Engine.DeltaTime * moveSpeed;

			camera.transform.MoveBy(translation);
			// After each move, X and Z are clamped to ±60 so the player stays inside the area
			// where tree colliders are loaded.
			camera.transform.SetPosition(new Vector3(
				MathHelper.Clamp(camera.transform.Position.X, -60, 60),
				camera.transform.Position.Y,
				MathHelper.Clamp(camera.transform.Position.Z, -60, 60)
			));
		}

		/// <summary>
		/// Combines keyboard, right stick and mouse into Euler deltas in degrees, with X as pitch
		/// and Y as yaw, clamps the pitch, then rotates the camera.
		/// </summary>
		void ProcessRotation() {
			var gamePad = MInput.GamePads[global::Celeste.Input.gamepad];
			MouseState ms = Mouse.GetState();
			bool isGameFocused = Engine.Instance.IsActive;

			Vector3 rotation = Vector3.Zero;

			//Keyboard Inputs
			if (MInput.Keyboard.Check(Keys.K) || MInput.Keyboard.Check(Keys.Down)) {
				// Keys turn at rotateSpeed * 0.9, which is 81 degrees per second.
				rotation.X += -rotateSpeed * 0.9f * Engine.DeltaTime;
			}
			if (MInput.Keyboard.Check(Keys.I) || MInput.Keyboard.Check(Keys.Up)) {
				rotation.X += rotateSpeed * 0.9f * Engine.DeltaTime;
			}
			if (MInput.Keyboard.Check(Keys.L) || MInput.Keyboard.Check(Keys.Right)) {
				rotation.Y += -rotateSpeed * 0.9f * Engine.DeltaTime;
			}
			if (MInput.Keyboard.Check(Keys.J) || MInput.Keyboard.Check(Keys.Left)) {
				rotation.Y += rotateSpeed * 0.9f * Engine.DeltaTime;
			}

			//Gamepad inputs
			if (gamePad is not null) {
				rotation.Y += gamePad.RightStickHorizontal(0.2f) * -rotateSpeed * Engine.DeltaTime;
				rotation.X += gamePad.RightStickVertical(0.2f) * -rotateSpeed * Engine.DeltaTime;
			}

			// Mouse look works by moving the cursor back to the viewport centre every frame and
			// reading how far it moved. On the first focused frame it only centres the cursor, and
			// losing focus resets this, so returning to the window causes no jump. At 0.04 degrees
			// per pixel, a cursor 50 px right of centre yaws by -2 degrees.
			if (isGameFocused) {
				int centerX = Engine.Viewport.Width / 2;
				int centerY = Engine.Viewport.Height / 2;

				if (!mouseJustCaptured) {
					Mouse.SetPosition(centerX, centerY);
					mouseJustCaptured = true;
				} else {
					float deltaX = ms.X - centerX;
					float deltaY = ms.Y - centerY;

					rotation.X += -deltaY * 0.04f;  // Up/Down
					rotation.Y += -deltaX * 0.04f;  // Left/Right

					Mouse.SetPosition(centerX, centerY);
				}
			} else {
				mouseJustCaptured = false;
			}

			//Clamping up and down rotation
			float currentPitch = camera.transform.RotationEuler.X;
			// Limits the pitch delta so the total stays within ±85; at a pitch of 80 with a
			// requested +10, the target is 85 and only +5 is applied.
			float desiredPitch = MathHelper.Clamp(currentPitch + rotation.X, -85f, 85f);
			rotation.X = desiredPitch - currentPitch;

			camera.transform.Rotate(rotation);
		}

		/// <summary>
		/// One-shot key presses: G swaps the key layout and refreshes the HUD text, H shows or
		/// hides the controls, B toggles the torch.
		/// </summary>
		void ProcessKeyboardEvents() {
			if (MInput.Keyboard.Pressed(Keys.G)) {
				isEnglishControls = !isEnglishControls;
				HUDBuilder.UpdateControlsText();
			}

			if (MInput.Keyboard.Pressed(Keys.H)) {
				HUDBuilder.ToggleControlsVisibility();
			}

			if (MInput.Keyboard.Pressed(Keys.B)) {
				lampTorchLight.enabled = !lampTorchLight.enabled;
			}
		}

		/// <summary>
		/// Keeps the eye 1 unit above the terrain under the camera. It does nothing until the
		/// heightmap exists, or where the sample is negative infinity.
		/// </summary>
		void CalculateCameraHeight() {
			if (heightMap is null)
				return;

			// Sample the terrain height at the camera's current position
			float terrainY = heightMap.Sample(camera.transform.Position.X, camera.transform.Position.Z);
			if (terrainY > float.NegativeInfinity) {
				// Set camera height slightly above terrain
				float eyeHeight = terrainY + 1f;
				camera.transform.SetPosition(new Vector3(
					camera.transform.Position.X,
					eyeHeight,
					camera.transform.Position.Z
				));
			}
		}

		/// <summary>
		/// Turns the compass toward the nearest remaining objective, or toward a fixed point once
		/// objectives is empty. The direction is moved into camera space and flattened onto the
		/// horizontal plane, and its atan2 angle, plus 90 degrees, becomes a spin about the
		/// compass's initial up axis.
		/// </summary>
		void RotateCompass() {
			GameObject nearest = null;
			float nearestDistance = float.MaxValue;

			foreach (var obj in objectives) {
				float distance = Vector3.Distance(camera.transform.Position, obj.transform.Position);
				if (distance < nearestDistance) {
					nearestDistance = distance;
					nearest = obj;
				}
			}

			// Any direction shorter than 0.01 units falls back to Forward, so Normalize is never
			// given a zero vector.
			Vector3 toNearest = (nearest != null ? nearest.transform.Position : new Vector3(-9f, 2.4f, -79f)) - camera.transform.Position;
			if (toNearest.LengthSquared() < 0.0001f)
				toNearest = Vector3.Forward; // fallback

			toNearest.Normalize();

			// Get camera's inverse rotation to convert toNearest into camera's local space
			Quaternion camInverseRotation = Quaternion.Conjugate(camera.transform.Rotation);
			// The conjugate of the camera's unit rotation is its inverse, so the result gives the
			// direction as seen from the camera.
			Vector3 localDir = Vector3.Transform(toNearest, camInverseRotation);

			// Flatten Y (only rotate on XZ plane)
			localDir.Y = 0f;
			if (localDir.LengthSquared() < 0.0001f)
				localDir = Vector3.Forward;

			localDir.Normalize();

			// Calculate yaw angle (in radians)
			float yaw = (float)Math.Atan2(localDir.Z, localDir.X);

			// Spinning about the initial up axis, applied on top of the initial rotation, keeps
			// the 135-degree tilt while the compass turns.
			Vector3 up = Vector3.Transform(Vector3.Up, compass.initialTransform.Rotation);
			up.Normalize();

			Quaternion targetRotation = Quaternion.CreateFromAxisAngle(up, yaw + MathHelper.ToRadians(90)) * compass.initialTransform.Rotation;
			targetRotation = Quaternion.Normalize(targetRotation);
			// Moving 30% of the way toward the target each frame smooths the needle instead of
			// letting it snap.
			compass.transform.SetRotation(Quaternion.Lerp(compass.transform.Rotation, targetRotation, 0.3f));
		}

		/// <summary>
		/// Bobs each objective within 0.25 units above its initial height on a one-second cycle
		/// shared by all berries. It rises quickly with an ease-out over the first 20% and falls
		/// with an ease-in over the rest. At t = 0.1, upT is 0.5 and eases to 0.75, giving 0.1875;
		/// at t = 0.6, downT is 0.5 and squares to 0.25, giving 0.75 * 0.25 = 0.1875.
		/// </summary>
		void MoveBerries() {
			float cycleDuration = 1f;
			float hoverDistance = 0.25f;
			float upFraction = 0.2f;

			foreach (var berry in objectives) {
				float t = (Engine.Scene.TimeActive % cycleDuration) / cycleDuration;

				float yOffset;
				if (t < upFraction) {
					float upT = t / upFraction;
					upT = 1f - (1f - upT) * (1f - upT);
					yOffset = upT * hoverDistance;
				} else {
					float downT = (t - upFraction) / (1f - upFraction);
					downT = downT * downT;
					yOffset = (1f - downT) * hoverDistance; ;
				}

				// Only Y is overwritten, and it is measured from the initial position, so the
				// offset never builds up from frame to frame.
				berry.transform.SetPosition(new Vector3(
						berry.transform.Position.X,
						berry.initialTransform.Position.Y + yOffset,
						berry.transform.Position.Z
					));
			}
		}

		/// <summary>
		/// A fixed one-second clock: on each tick, wing flaps play only if the player is inside
		/// some berry's proximity sphere.
		/// </summary>
		void PlayFlapSounds() {
			timeSinceLastFlap += Engine.DeltaTime;

			if (timeSinceLastFlap >= flapInterval) {

				if (isCloseToAnyObjective) {
					Audio.Play("event:/game/general/strawberry_wingflap", Center);
					Audio.Play("event:/game/general/strawberry_wingflap", Center);
				}

				timeSinceLastFlap = 0f;
			}
		}

		/// <summary>
		/// Counts movement time only while the camera moved more than 0.01 units since the last
		/// frame, and plays a footstep every stepInterval seconds of movement.
		/// </summary>
		void PlayFootstepSounds() {
			bool cameraMoved = (camera.transform.Position - camera.GetPositionLastFrame()).Length() > 0.01f;

			if (cameraMoved) {
				timeSinceLastStep += Engine.DeltaTime;

				if (timeSinceLastStep >= stepInterval) {
					Audio.Play($"{SurfaceIndex.GetPathFromIndex(33)}/footstep", Center, "surface_index", SurfaceIndex.GetSoundParamFromIndex(33));
					Audio.Play($"{SurfaceIndex.GetPathFromIndex(33)}/footstep", Center, "surface_index", SurfaceIndex.GetSoundParamFromIndex(33));
					timeSinceLastStep = 0f;
				}
			} else {
				// When standing still the timer is preset to the full interval, so the first
				// moving frame plays a step at once.
				timeSinceLastStep = stepInterval;
			}
		}

		/// <summary>
		/// Both Removed and SceneEnd unsubscribe; removing a handler that is no longer subscribed
		/// has no effect, so running both does no harm.
		/// </summary>
		public override void Removed(Scene s) {
			base.Removed(s);

			EngineEntity.OnEngineLoad -= OnEngineLoad;
		}

		public override void SceneEnd(Scene s) {
			base.SceneEnd(s);

			EngineEntity.OnEngineLoad -= OnEngineLoad;
		}

	}
}
