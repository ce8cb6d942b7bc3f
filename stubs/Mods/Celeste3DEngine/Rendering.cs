// Stand-in for the Celeste3DEngine mod's meshes, mesh renderers and materials (nothing is drawn; a mesh keeps its triangles).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Celeste3DEngine;

/// <summary>Triangles read from "{CustomExportsPath}/{name}.obj" among the mods' content ("v" and "f" lines);
/// a missing file is a blank mesh.</summary>
public class Mesh {
    public readonly List<Vector3> Vertices = new();
    public readonly List<int> Indices = new();

    public static Mesh Load(string name) {
        var mesh = new Mesh();
        if (!Everest.Content.TryGet($"{EnginePaths.CustomExportsPath}/{name}.obj", out ModAsset asset)) return mesh;
        using var reader = new StreamReader(asset.Stream);
        string line;
        while ((line = reader.ReadLine()) != null) {
            string[] parts = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 4 && parts[0] == "v") {
                mesh.Vertices.Add(new Vector3(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
            } else if (parts.Length >= 4 && parts[0] == "f") {
                int[] face = new int[parts.Length - 1];
                for (int i = 1; i < parts.Length; i++) {
                    int index = int.Parse(parts[i].Split('/')[0], CultureInfo.InvariantCulture);
                    face[i - 1] = index < 0 ? mesh.Vertices.Count + index : index - 1;
                }
                for (int i = 1; i + 1 < face.Length; i++) mesh.Indices.AddRange(new[] { face[0], face[i], face[i + 1] });
            }
        }
        return mesh;
    }

    private static float Parse(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}

public class Material {
    public static Material Default { get; private set; } = new();
    public bool isLit = true;
    public Vector3 tint = Vector3.One;
    public float Shininess;
    public Vector3 DiffuseColor = Vector3.One, SpecularColor;

    /// <summary>The material that mesh renderers made from now on start with (each gets its own copy).</summary>
    public static void SetDefaultMaterial(Material material) => Default = material;
    public Material Clone() => (Material)MemberwiseClone();
}

public class MeshRenderer : ObjectComponent {
    public string meshName, textureName;
    public Mesh Mesh;
    public bool castsShadows = true, isFrustumCulled = true;
    private readonly Material material = Material.Default.Clone();

    public MeshRenderer(string mesh, string texture) {
        meshName = mesh;
        textureName = texture;
        Mesh = Mesh.Load(mesh);
    }

    public Material GetMaterial() => material;
}
