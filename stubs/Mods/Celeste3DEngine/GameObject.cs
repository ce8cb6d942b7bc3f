// Stand-in for the Celeste3DEngine mod's objects: transforms, game objects and their components, behaviours, cameras and lights.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Celeste3DEngine;

/// <summary>Position, rotation (quaternion, and Euler angles in degrees: X pitch, Y yaw, Z roll) and scale.</summary>
public class Transform {
    public Vector3 Position { get; private set; }
    public Quaternion Rotation { get; private set; } = Quaternion.Identity;
    public Vector3 RotationEuler { get; private set; }
    public Vector3 Scale = Vector3.One;

    public Transform(Vector3 position, Vector3 rotationEuler, Vector3 scale) {
        Position = position;
        Scale = scale;
        SetRotation(rotationEuler);
    }

    public Vector3 Right => Vector3.Transform(Vector3.Right, Rotation);
    public Vector3 Up => Vector3.Transform(Vector3.Up, Rotation);
    public Vector3 Forward => Vector3.Transform(Vector3.Forward, Rotation);

    public void SetPosition(Vector3 position) => Position = position;
    public void MoveBy(Vector3 amount) => Position += amount;

    public void SetRotation(Vector3 rotationEuler) {
        RotationEuler = rotationEuler;
        Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(rotationEuler.Y), MathHelper.ToRadians(rotationEuler.X), MathHelper.ToRadians(rotationEuler.Z));
    }

    public void SetRotation(Quaternion rotation) {
        Rotation = Quaternion.Normalize(rotation);
        RotationEuler = ToEuler(Rotation);
    }

    /// <summary>Adds the Euler angles (degrees) to the current ones.</summary>
    public void Rotate(Vector3 rotationEuler) => SetRotation(RotationEuler + rotationEuler);

    public Transform Clone() => (Transform)MemberwiseClone();

    /// <summary>The Euler angles (degrees) of a rotation made as yaw (Y) of pitch (X) of roll (Z).</summary>
    public static Vector3 ToEuler(Quaternion q) {
        float m02 = 2f * (q.X * q.Z + q.W * q.Y), m12 = 2f * (q.Y * q.Z - q.W * q.X), m22 = 1f - 2f * (q.X * q.X + q.Y * q.Y);
        float m10 = 2f * (q.X * q.Y + q.W * q.Z), m11 = 1f - 2f * (q.X * q.X + q.Z * q.Z);
        float pitch = MathF.Asin(Math.Clamp(-m12, -1f, 1f));
        return new Vector3(MathHelper.ToDegrees(pitch), MathHelper.ToDegrees(MathF.Atan2(m02, m22)), MathHelper.ToDegrees(MathF.Atan2(m10, m11)));
    }
}

/// <summary>A part of a game object (mesh, collider, behaviour...).</summary>
public abstract class ObjectComponent {
    public GameObject gameObject;
    public Transform transform => gameObject?.transform;
}

/// <summary>A component whose Start runs before its first Update, and whose Update runs each frame the object is enabled.</summary>
public class Behaviour : ObjectComponent {
    public bool started;
    public virtual void Start() { }
    public virtual void Update(float deltaTime) { }
}

public class GameObject {
    public string name;
    public bool enabled = true;
    public Transform transform;
    /// <summary>The transform as the object was made.</summary>
    public Transform initialTransform;
    public Scene3D scene;
    public readonly List<ObjectComponent> components = new();

    public GameObject() : this(Vector3.Zero, Vector3.Zero, Vector3.One, "GameObject") { }

    public GameObject(Vector3 position, Vector3 rotationEuler, Vector3 scale, string name) {
        this.name = name;
        transform = new Transform(position, rotationEuler, scale);
        initialTransform = transform.Clone();
    }

    public void AddComponent(ObjectComponent component) {
        component.gameObject = this;
        if (!components.Contains(component)) components.Add(component);
    }

    public T GetComponent<T>() where T : ObjectComponent => components.OfType<T>().FirstOrDefault();

    /// <summary>Takes the object out of its scene.</summary>
    public void Destroy() => scene?.RemoveGameObject(this);
}

public class Camera3D : GameObject {
    public Vector3 positionLastFrame;

    public Camera3D(Vector3 position, Vector3 rotationEuler, string name) : base(position, rotationEuler, Vector3.One, name) =>
        positionLastFrame = position;

    /// <summary>Where the camera was when the current frame began.</summary>
    public Vector3 GetPositionLastFrame() => positionLastFrame;
}

public class PointLight : GameObject {
    public Color Color;
    public float Range;
    public int Intensity;

    public PointLight(Vector3 position, Color color, float range, int intensity) : base(position, Vector3.Zero, Vector3.One, "PointLight") {
        Color = color;
        Range = range;
        Intensity = intensity;
    }
}

/// <summary>A spot light shining along its forward axis within its cone angle (degrees).</summary>
public class ConeLight : GameObject {
    public Color Color;
    public float Range, Angle;
    public int Intensity;
    public bool CastsShadows;

    public ConeLight(Vector3 position, Color color, float range, float angle, int intensity) : base(position, Vector3.Zero, Vector3.One, "ConeLight") {
        Color = color;
        Range = range;
        Angle = angle;
        Intensity = intensity;
    }
}
