// Stand-in for the Celeste3DEngine mod's engine entity and 3D scene: the scene keeps game objects, starts and updates their behaviours and collides them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Celeste3DEngine;

/// <summary>Where the engine's custom exports (meshes as .obj, data files) are kept among the mods' content.</summary>
public static class EnginePaths {
    public const string CustomExportsPath = "Celeste3DEngine/CustomExports";
}

/// <summary>The map entity that runs the 3D engine: raises OnEngineLoad when it wakes, then updates the loaded 3D scene each frame.</summary>
[CustomEntity("Celeste3DEngine/EngineEntity")]
public class EngineEntity : Entity {
    public static event Action<EngineEntity, Scene> OnEngineLoad;
    public static EngineEntity Current { get; private set; }
    public static Scene3D CurrentScene { get; private set; }

    public EngineEntity(EntityData data, Vector2 offset) : base(data.Position + offset) { }

    public static void LoadScene(Scene3D scene) => CurrentScene = scene;
    public static void UnloadCurrentScene() => CurrentScene = null;

    public override void Awake(Scene scene) {
        base.Awake(scene);
        Current = this;
        OnEngineLoad?.Invoke(this, scene);
    }

    public override void Update() {
        base.Update();
        if (Current == this) CurrentScene?.Update(Engine.DeltaTime);
    }

    public override void Removed(Scene scene) {
        base.Removed(scene);
        if (Current == this) {
            Current = null;
            CurrentScene = null;
        }
    }
}

/// <summary>Whether the scene is drawn (headless, only the switch is kept).</summary>
public class Renderer3D {
    public bool enabled = true;
}

public class LightingSettings {
    public Vector3 AmbientLightColor, DirectionalLightColor, DirectionalLightRotation;
    public Vector3 fogColor;
    public float fogDensity, heightFogDensity, heightFogStart;
    public bool DirectionalLightCastsShadows = true;

    public void SetDirectionalLightRotation(Vector3 rotationEuler) => DirectionalLightRotation = rotationEuler;
}

public class Scene3D {
    public readonly List<GameObject> GameObjects = new();
    public readonly List<GameObject> HUDObjects = new();
    public Camera3D MainCamera;
    public string SkyBox;
    public LightingSettings LightingSettings = new();
    private readonly Renderer3D renderer = new();
    /// <summary>Trigger colliders and the objects (with collision detectors) now inside them.</summary>
    private readonly HashSet<(Collider3D, GameObject)> inside = new();

    public void AddGameObject(GameObject obj) {
        obj.scene = this;
        if (!GameObjects.Contains(obj)) GameObjects.Add(obj);
    }

    public void AddGameObjects(List<GameObject> objects) {
        foreach (GameObject obj in objects) AddGameObject(obj);
    }

    public void AddHUDObject(GameObject obj) {
        obj.scene = this;
        if (!HUDObjects.Contains(obj)) HUDObjects.Add(obj);
    }

    public void RemoveGameObject(GameObject obj) {
        GameObjects.Remove(obj);
        HUDObjects.Remove(obj);
        inside.RemoveWhere(p => p.Item1.gameObject == obj || p.Item2 == obj);
        if (obj.scene == this) obj.scene = null;
    }

    public void SetMainCamera(Camera3D camera) => MainCamera = camera;
    public void ChangeSkyBox(string name) => SkyBox = name;
    public Renderer3D GetRenderer() => renderer;
    public void SetLightingSettings(LightingSettings settings) => LightingSettings = settings;

    private bool Live(GameObject obj) => obj.enabled && obj.scene == this;

    /// <summary>One frame: remembers the cameras' positions, starts then updates the behaviours, then collides.</summary>
    public void Update(float deltaTime) {
        GameObject[] all = GameObjects.Concat(HUDObjects).ToArray();
        foreach (Camera3D camera in all.OfType<Camera3D>()) camera.positionLastFrame = camera.transform.Position;
        foreach (GameObject obj in all) {
            foreach (Behaviour behaviour in obj.components.OfType<Behaviour>().ToArray()) {
                if (!Live(obj) || behaviour.gameObject != obj) continue;
                if (!behaviour.started) {
                    behaviour.started = true;
                    behaviour.Start();
                }
                behaviour.Update(deltaTime);
            }
        }
        Collide(deltaTime);
    }

    /// <summary>Each object with collision detectors is pushed out of solid colliders its detectors are in,
    /// and enters/leaves the trigger colliders its detectors are in.</summary>
    private void Collide(float deltaTime) {
        foreach (GameObject mover in GameObjects.Where(o => o.components.OfType<CollisionDetector>().Any()).ToArray()) {
            foreach (Collider3D collider in GameObjects.SelectMany(o => o.components.OfType<Collider3D>()).ToArray()) {
                if (!Live(mover) || collider.gameObject == mover || collider.gameObject?.scene != this) continue;
                bool isIn = false;
                if (Live(collider.gameObject)) {
                    foreach (CollisionDetector detector in mover.components.OfType<CollisionDetector>().ToArray()) {
                        Vector3 point = mover.transform.Position + detector.offset;
                        if (!collider.Contains(point)) continue;
                        isIn = true;
                        if (!collider.isTrigger) {
                            Vector3 push = collider.PushOut(point);
                            float max = detector.pushSpeed * deltaTime;
                            mover.transform.MoveBy(push.Length() > max ? Vector3.Normalize(push) * max : push);
                        }
                    }
                }
                if (!collider.isTrigger) continue;
                if (isIn && inside.Add((collider, mover))) collider.onTriggerEnter?.Invoke(mover);
                else if (!isIn && inside.Remove((collider, mover))) collider.onTriggerExit?.Invoke(mover);
            }
        }
    }
}
