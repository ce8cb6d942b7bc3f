// Stand-in for Monocle's textures, atlases, render targets, Draw, PixelFont and Renderer: blank art, drawing does nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

/// <summary>A blank texture region: it keeps its path and size; drawing it does nothing (no GPU).</summary>
public class MTexture {
    public const int DefaultSize = 8;
    public VirtualTexture Texture;
    public Rectangle ClipRect;
    public string AtlasPath;
    /// <summary>A scale the texture's draws apply on top of their own.</summary>
    public float ScaleFix = 1f;
    public int Width { get; private set; }
    public int Height { get; private set; }

    public MTexture() : this(DefaultSize, DefaultSize) { }
    public MTexture(int width, int height) {
        Width = width;
        Height = height;
        ClipRect = new Rectangle(0, 0, width, height);
        Texture = new VirtualTexture(width, height);
    }
    public MTexture(MTexture parent, int x, int y, int width, int height) : this(width, height) {
        Texture = parent.Texture;
        ClipRect = new Rectangle(parent.ClipRect.X + x, parent.ClipRect.Y + y, width, height);
        AtlasPath = parent.AtlasPath;
    }
    public MTexture(string atlasPath, int width = DefaultSize, int height = DefaultSize) : this(width, height) => AtlasPath = atlasPath;

    public Vector2 Center => new(Width / 2f, Height / 2f);

    public MTexture GetSubtexture(int x, int y, int width, int height, MTexture applyTo = null) {
        if (applyTo == null) return new MTexture(this, x, y, width, height);
        applyTo.Texture = Texture;
        applyTo.AtlasPath = AtlasPath;
        applyTo.ClipRect = new Rectangle(ClipRect.X + x, ClipRect.Y + y, width, height);
        applyTo.Width = width;
        applyTo.Height = height;
        return applyTo;
    }
    public MTexture GetSubtexture(Rectangle rect) => GetSubtexture(rect.X, rect.Y, rect.Width, rect.Height);

    public override string ToString() => AtlasPath ?? "MTexture";

    // Drawing needs a GPU: every draw is a no-op.
    public void Draw(Vector2 position) { }
    public void Draw(Vector2 position, Vector2 origin) { }
    public void Draw(Vector2 position, Vector2 origin, Color color) { }
    public void Draw(Vector2 position, Vector2 origin, Color color, float scale) { }
    public void Draw(Vector2 position, Vector2 origin, Color color, float scale, float rotation) { }
    public void Draw(Vector2 position, Vector2 origin, Color color, float scale, float rotation, SpriteEffects flip) { }
    public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale) { }
    public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation) { }
    public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation, SpriteEffects flip) { }
    public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation, Rectangle clip) { }
    public void DrawCentered(Vector2 position) { }
    public void DrawCentered(Vector2 position, Color color) { }
    public void DrawCentered(Vector2 position, Color color, float scale) { }
    public void DrawCentered(Vector2 position, Color color, float scale, float rotation) { }
    public void DrawCentered(Vector2 position, Color color, float scale, float rotation, SpriteEffects flip) { }
    public void DrawCentered(Vector2 position, Color color, Vector2 scale) { }
    public void DrawCentered(Vector2 position, Color color, Vector2 scale, float rotation) { }
    public void DrawJustified(Vector2 position, Vector2 justify) { }
    public void DrawJustified(Vector2 position, Vector2 justify, Color color) { }
    public void DrawJustified(Vector2 position, Vector2 justify, Color color, float scale) { }
    public void DrawJustified(Vector2 position, Vector2 justify, Color color, float scale, float rotation) { }
    public void DrawJustified(Vector2 position, Vector2 justify, Color color, Vector2 scale) { }
}

/// <summary>
/// A texture atlas: any path gives a blank MTexture (8x8). GetAtlasSubtextures gives the frames of a path: how many is
/// read from the optional file Graphics/Atlases.xml under Everest.Content.Root, else one. Its format:
/// &lt;Atlases&gt; &lt;Frames path="objects/foo/bar" count="21"/&gt; ... &lt;/Atlases&gt;
/// </summary>
public class Atlas {
    public string Name;
    public Dictionary<string, MTexture> Textures { get; } = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<MTexture>> orderedTextures = new(StringComparer.OrdinalIgnoreCase);
    private static string countsRoot;
    private static Dictionary<string, int> frameCounts = new(StringComparer.OrdinalIgnoreCase);

    public Atlas(string name = "atlas") => Name = name;

    public MTexture this[string id] {
        get {
            id = Clean(id);
            if (!Textures.TryGetValue(id, out MTexture tex)) Textures[id] = tex = new MTexture(id);
            return tex;
        }
        set => Textures[Clean(id)] = value;
    }

    /// <summary>
    /// Every id counts as present in this stub, since the indexer makes a blank texture for any id;
    /// Monocle's Atlas.Has is true only for an id its texture dictionary already holds.
    /// </summary>
    public bool Has(string id) => true;

    public List<MTexture> GetAtlasSubtextures(string key) {
        key = Clean(key);
        if (!orderedTextures.TryGetValue(key, out var list)) {
            int count = FrameCount(key);
            list = new List<MTexture>();
            for (int i = 0; i < count; i++) list.Add(this[key + i.ToString("00")]);
            orderedTextures[key] = list;
        }
        return list;
    }

    private static string Clean(string id) => (id ?? "").Replace('\\', '/');

    /// <summary>The number of frames a path has: from Graphics/Atlases.xml, else 1.</summary>
    public static int FrameCount(string key) {
        string root = Celeste.Mod.Everest.Content.Root;
        if (root != countsRoot) {
            countsRoot = root;
            frameCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string file = Path.Combine(root ?? ".", "Graphics", "Atlases.xml");
            if (File.Exists(file)) {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    if (e.HasAttribute("path")) frameCounts[Clean(e.GetAttribute("path"))] = int.Parse(e.GetAttribute("count"));
            }
        }
        return frameCounts.TryGetValue(key, out int n) ? n : 1;
    }
}

/// <summary>A named graphics resource; no GPU, so it only keeps its name and size.</summary>
public abstract class VirtualAsset {
    public string Name;
    public int Width { get; protected set; }
    public int Height { get; protected set; }
    public virtual void Unload() { }
    public virtual void Dispose() => VirtualContent.Remove(this);
}

public class VirtualTexture : VirtualAsset {
    /// <summary>The GPU texture: always null here.</summary>
    public Texture2D Texture => null;

    public VirtualTexture(int width, int height) {
        Width = width;
        Height = height;
    }
}

public class VirtualRenderTarget : VirtualAsset {
    public bool IsDisposed { get; private set; }
    public Rectangle Bounds => new(0, 0, Width, Height);

    public VirtualRenderTarget(string name, int width, int height, int multiSampleCount, bool depth, bool preserve) {
        Name = name;
        Width = width;
        Height = height;
        VirtualContent.Add(this);
    }

    public override void Dispose() {
        IsDisposed = true;
        base.Dispose();
    }

    /// <summary>The GPU render target: always null here.</summary>
    public static implicit operator RenderTarget2D(VirtualRenderTarget target) => null;
}

/// <summary>Keeps the virtual assets made.</summary>
public static class VirtualContent {
    private static readonly List<VirtualAsset> assets = new();

    internal static void Add(VirtualAsset asset) => assets.Add(asset);
    internal static void Remove(VirtualAsset asset) => assets.Remove(asset);

    public static VirtualRenderTarget CreateRenderTarget(string name, int width, int height, bool depth = false, bool preserve = true, int multiSampleCount = 0) =>
        new(name, width, height, multiSampleCount, depth, preserve);
}

/// <summary>Primitive drawing: no GPU, so every call is a no-op and SpriteBatch stays null.</summary>
public static class Draw {
    public static SpriteBatch SpriteBatch { get; private set; }
    public static MTexture Pixel { get; } = new("util/pixel", 1, 1);

    public static void Point(Vector2 at, Color color) { }
    public static void Line(Vector2 start, Vector2 end, Color color) { }
    public static void Line(Vector2 start, Vector2 end, Color color, float thickness) { }
    public static void Line(float x1, float y1, float x2, float y2, Color color) { }
    public static void Line(float x1, float y1, float x2, float y2, Color color, float thickness) { }
    public static void LineAngle(Vector2 start, float angle, float length, Color color) { }
    public static void LineAngle(Vector2 start, float angle, float length, Color color, float thickness) { }
    public static void Circle(Vector2 position, float radius, Color color, int resolution) { }
    public static void Circle(Vector2 position, float radius, Color color, float thickness, int resolution) { }
    public static void Circle(float x, float y, float radius, Color color, int resolution) { }
    public static void Rect(float x, float y, float width, float height, Color color) { }
    public static void Rect(Vector2 position, float width, float height, Color color) { }
    public static void Rect(Rectangle rect, Color color) { }
    public static void Rect(Collider collider, Color color) { }
    public static void HollowRect(float x, float y, float width, float height, Color color) { }
    public static void HollowRect(Vector2 position, float width, float height, Color color) { }
    public static void HollowRect(Rectangle rect, Color color) { }
    public static void HollowRect(Collider collider, Color color) { }
}

/// <summary>One size of a pixel font: measures text at a fixed advance per character.</summary>
public class PixelFontSize {
    public float Size;
    public int LineHeight;
    /// <summary>
    /// Every character here advances by half the font size, so a 16-size font measures "abc" as 3 ×
    /// 8 = 24 wide and 16 high (LineHeight is the size rounded up); Monocle's PixelFontSize
    /// measures each character by its own glyph advance and kerning, read from the font's data.
    /// </summary>
    public float Advance => Size / 2f;

    public PixelFontSize(float size) {
        Size = size;
        LineHeight = (int)Math.Ceiling(size);
    }

    public Vector2 Measure(string text) {
        if (string.IsNullOrEmpty(text)) return Vector2.Zero;
        string[] lines = text.Split('\n');
        return new Vector2(lines.Max(l => l.Length) * Advance, lines.Length * LineHeight);
    }
    public Vector2 Measure(char c) => new(Advance, LineHeight);
    /// <summary>The width of the text from start to the end of its line.</summary>
    public float WidthToNextLine(string text, int start) {
        int end = text.IndexOf('\n', start);
        return ((end < 0 ? text.Length : end) - start) * Advance;
    }

    public void Draw(string text, Vector2 position, Color color) { }
    public void Draw(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color) { }
    public void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor) { }
}

/// <summary>A font with several sizes; Get gives the nearest size (one is made when none is kept).</summary>
public class PixelFont {
    public string Face;
    public List<PixelFontSize> Sizes = new();

    public PixelFont(string face) => Face = face;

    public PixelFontSize Get(float size) {
        PixelFontSize best = Sizes.OrderBy(s => Math.Abs(s.Size - size)).FirstOrDefault();
        if (best == null) Sizes.Add(best = new PixelFontSize(size));
        return best;
    }

    public void Draw(float baseSize, string text, Vector2 position, Vector2 justify, Vector2 scale, Color color) { }
    public void DrawOutline(float baseSize, string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor) { }
}

/// <summary>A scene renderer. The host runs Update only, so Render is never called headless.</summary>
public abstract class Renderer {
    public bool Visible = true;
    public virtual void Update(Scene scene) { }
    public virtual void BeforeRender(Scene scene) { }
    public virtual void Render(Scene scene) { }
    public virtual void AfterRender(Scene scene) { }
}
