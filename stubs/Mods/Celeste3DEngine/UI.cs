// Stand-in for the Celeste3DEngine mod's HUD: a canvas holding sprites and text renderers (kept, not drawn).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Celeste3DEngine;

public enum TextAlignment { LEFT, CENTER }

public class TextData {
    public Vector2 position;
    public string content = "";
    public float shadowOffset, spacing, fontSize = 1f, lineHeightMult = 1f, alpha = 1f;
    public Color mainColor = Color.White, shadowColor = Color.Black;
    public bool shadow, visible = true;
    public TextAlignment align;
}

public class TextRenderer {
    public TextData textData = new();
    public void SetData(TextData data) => textData = data;
}

/// <summary>A HUD image, its position and scale in screen pixels.</summary>
public class UISprite {
    public string texture;
    public Vector2 position, scale;

    public UISprite(string texture, Vector2 position, Vector2 scale) {
        this.texture = texture;
        this.position = position;
        this.scale = scale;
    }

    public void SetScale(Vector2 scale) => this.scale = scale;
    public void SetPosition(Vector2 position) => this.position = position;
}

public class UICanvas : GameObject {
    public readonly List<UISprite> sprites = new();
    public readonly List<TextRenderer> texts = new();

    public UICanvas() : base(Vector3.Zero, Vector3.Zero, Vector3.One, "UICanvas") { }

    public void AddUISprite(UISprite sprite) => sprites.Add(sprite);
    public void AddTextRenderer(TextRenderer text) => texts.Add(text);
}
