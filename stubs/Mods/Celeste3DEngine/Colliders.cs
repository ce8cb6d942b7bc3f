// Stand-in for the Celeste3DEngine mod's 3D colliders, collision detectors and floor height map.
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Celeste3DEngine;

/// <summary>A solid or trigger volume placed at <c>position</c> from its object. Triggers report the objects
/// (those with collision detectors) that enter and leave them.</summary>
public abstract class Collider3D : ObjectComponent {
    public Vector3 position;
    public bool isTrigger;
    public Action<GameObject> onTriggerEnter, onTriggerExit;

    protected Collider3D(Vector3 position, bool isTrigger) {
        this.position = position;
        this.isTrigger = isTrigger;
    }

    public Vector3 Center => (gameObject?.transform.Position ?? Vector3.Zero) + position;
    public abstract bool Contains(Vector3 point);
    /// <summary>The smallest level (XZ) move that takes the point out of the volume.</summary>
    public abstract Vector3 PushOut(Vector3 point);
}

public class SphereCollider3D : Collider3D {
    public float radius;

    public SphereCollider3D(float radius, Vector3 position = default, bool isTrigger = false) : base(position, isTrigger) => this.radius = radius;

    public override bool Contains(Vector3 point) => Vector3.DistanceSquared(point, Center) < radius * radius;

    public override Vector3 PushOut(Vector3 point) {
        Vector3 d = point - Center;
        Vector3 flat = new(d.X, 0f, d.Z);
        float reach = MathF.Sqrt(Math.Max(0f, radius * radius - d.Y * d.Y));
        Vector3 dir = flat.LengthSquared() < 1e-8f ? Vector3.UnitX : Vector3.Normalize(flat);
        return dir * reach - flat;
    }
}

/// <summary>A box of the given size around its centre, turned by <c>rotation</c> degrees about the vertical axis.</summary>
public class BoxCollider3D : Collider3D {
    public Vector3 size;
    public float rotation;

    public BoxCollider3D(Vector3 size, Vector3 position = default, float rotation = 0f, bool isTrigger = false) : base(position, isTrigger) {
        this.size = size;
        this.rotation = rotation;
    }

    private Vector3 ToLocal(Vector3 point) => Vector3.Transform(point - Center, Matrix.CreateRotationY(-MathHelper.ToRadians(rotation)));

    public override bool Contains(Vector3 point) {
        Vector3 l = ToLocal(point);
        return Math.Abs(l.X) < size.X / 2f && Math.Abs(l.Y) < size.Y / 2f && Math.Abs(l.Z) < size.Z / 2f;
    }

    public override Vector3 PushOut(Vector3 point) {
        Vector3 l = ToLocal(point);
        float px = size.X / 2f - Math.Abs(l.X), pz = size.Z / 2f - Math.Abs(l.Z);
        Vector3 push = px < pz ? new Vector3(l.X < 0f ? -px : px, 0f, 0f) : new Vector3(0f, 0f, l.Z < 0f ? -pz : pz);
        return Vector3.Transform(push, Matrix.CreateRotationY(MathHelper.ToRadians(rotation)));
    }
}

/// <summary>A point probe at <c>offset</c> from its object: the object enters triggers the probe is in, and is pushed
/// out of solid colliders at up to <c>pushSpeed</c> units a second.</summary>
public class CollisionDetector : ObjectComponent {
    public Vector3 offset;
    public float pushSpeed;

    public CollisionDetector(float pushSpeed) => this.pushSpeed = pushSpeed;
}

/// <summary>The highest surface of a mesh over a grid of its level (XZ) extent.</summary>
public class FloorHeightMap {
    private readonly float minX, minZ, cellX, cellZ;
    private readonly int width, depth;
    private readonly float[] heights;

    private FloorHeightMap(float minX, float minZ, float cellX, float cellZ, int width, int depth) {
        (this.minX, this.minZ, this.cellX, this.cellZ, this.width, this.depth) = (minX, minZ, cellX, cellZ, width, depth);
        heights = Enumerable.Repeat(float.NegativeInfinity, width * depth).ToArray();
    }

    /// <summary>Samples the object's mesh (in world space) on a width x depth grid; a blank mesh gives a map with no floor.</summary>
    public static FloorHeightMap BuildHeightmapFromMesh(GameObject obj, int width, int depth) {
        Mesh mesh = obj?.GetComponent<MeshRenderer>()?.Mesh;
        if (mesh == null || mesh.Indices.Count < 3) return new FloorHeightMap(0f, 0f, 1f, 1f, 0, 0);
        Transform t = obj.transform;
        Vector3[] v = mesh.Vertices.Select(p => Vector3.Transform(p * t.Scale, t.Rotation) + t.Position).ToArray();
        float minX = v.Min(p => p.X), maxX = v.Max(p => p.X), minZ = v.Min(p => p.Z), maxZ = v.Max(p => p.Z);
        var map = new FloorHeightMap(minX, minZ, Math.Max(maxX - minX, 1e-4f) / width, Math.Max(maxZ - minZ, 1e-4f) / depth, width, depth);
        for (int i = 0; i + 2 < mesh.Indices.Count; i += 3)
            map.Raster(v[mesh.Indices[i]], v[mesh.Indices[i + 1]], v[mesh.Indices[i + 2]]);
        return map;
    }

    private void Raster(Vector3 a, Vector3 b, Vector3 c) {
        float area = (b.X - a.X) * (c.Z - a.Z) - (c.X - a.X) * (b.Z - a.Z);
        if (Math.Abs(area) < 1e-8f) return;
        int x0 = Math.Max(0, (int)((Math.Min(a.X, Math.Min(b.X, c.X)) - minX) / cellX)), x1 = Math.Min(width - 1, (int)((Math.Max(a.X, Math.Max(b.X, c.X)) - minX) / cellX));
        int z0 = Math.Max(0, (int)((Math.Min(a.Z, Math.Min(b.Z, c.Z)) - minZ) / cellZ)), z1 = Math.Min(depth - 1, (int)((Math.Max(a.Z, Math.Max(b.Z, c.Z)) - minZ) / cellZ));
        for (int z = z0; z <= z1; z++)
            for (int x = x0; x <= x1; x++) {
                float px = minX + (x + 0.5f) * cellX, pz = minZ + (z + 0.5f) * cellZ;
                float wa = ((b.X - px) * (c.Z - pz) - (c.X - px) * (b.Z - pz)) / area;
                float wb = ((c.X - px) * (a.Z - pz) - (a.X - px) * (c.Z - pz)) / area;
                float wc = 1f - wa - wb;
                if (wa < -1e-4f || wb < -1e-4f || wc < -1e-4f) continue;
                float y = wa * a.Y + wb * b.Y + wc * c.Y;
                if (y > heights[z * width + x]) heights[z * width + x] = y;
            }
    }

    /// <summary>The floor height under (x, z), or negative infinity where there is no floor.</summary>
    public float Sample(float x, float z) {
        int ix = (int)MathF.Floor((x - minX) / cellX), iz = (int)MathF.Floor((z - minZ) / cellZ);
        return ix < 0 || iz < 0 || ix >= width || iz >= depth ? float.NegativeInfinity : heights[iz * width + ix];
    }
}
