// Stand-in for the game's Dialog, Language, ActiveFont, FancyText, Emoji and ButtonUI: text by key, measured, never drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>One language: its dialog lines by key and the font it is drawn in.</summary>
public class Language {
    public string Id;
    public string Label;
    public PixelFont Font;
    public float FontFaceSize;
    public Dictionary<string, string> Dialog = new(StringComparer.OrdinalIgnoreCase);

    public Language(string id, PixelFont font, float fontFaceSize) {
        Id = Label = id;
        Font = font;
        FontFaceSize = fontFaceSize;
    }
}

/// <summary>Dialog lines by key; a key with no line gives the key itself. No dialog text ships here.</summary>
public static class Dialog {
    public static Dictionary<string, Language> Languages = new() {
        ["english"] = new Language("english", new PixelFont("english"), 64f)
    };
    public static Language Language = Languages["english"];

    public static string Get(string name, Language language = null) =>
        name != null && (language ?? Language).Dialog.TryGetValue(name, out string text) ? text : name;

    /// <summary>The line without its {commands}, e.g. "{trigger 0}Hello" gives "Hello".</summary>
    public static string Clean(string name, Language language = null) {
        string text = Get(name, language);
        return text == name ? name : Regex.Replace(text, @"\{[^}]*\}", "").Trim();
    }
}

/// <summary>The font of the current language at its face size.</summary>
public static class ActiveFont {
    public static PixelFont Font => Dialog.Language.Font;
    public static PixelFontSize FontSize => Font.Get(BaseSize);
    public static float BaseSize => Dialog.Language.FontFaceSize;
    public static float LineHeight => FontSize.LineHeight;

    public static Vector2 Measure(string text) => FontSize.Measure(text);
    public static float WidthToNextLine(string text, int start) => FontSize.WidthToNextLine(text, start);

    public static void Draw(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color) { }
    public static void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor) { }
}

/// <summary>Formatted dialog text: Parse drops the {commands} and wraps the words at a line width in the active font.</summary>
public static class FancyText {
    public class Text {
        public readonly List<string> Lines = new();
        public int LinesPerPage;
        public Color DefaultColor;

        public void Draw(Vector2 position, Vector2 justify, Vector2 scale, float alpha = 1f, int start = 0, int end = int.MaxValue) { }
        public void DrawJustifyPerLine(Vector2 position, Vector2 justify, Vector2 scale, float alpha = 1f, int start = 0, int end = int.MaxValue) { }
    }

    public static Text Parse(string text, int maxLineWidth, int linesPerPage = -1, float startFade = 1f, Color? defaultColor = null, Language language = null) {
        PixelFontSize size = (language ?? Dialog.Language).Font.Get((language ?? Dialog.Language).FontFaceSize);
        Text result = new() { LinesPerPage = linesPerPage, DefaultColor = defaultColor ?? Color.White };
        string plain = Regex.Replace(text ?? "", @"\{n\}", "\n");
        plain = Regex.Replace(plain, @"\{[^}]*\}", "");
        foreach (string paragraph in plain.Split('\n')) {
            string line = "";
            foreach (string word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && size.Measure(longer).X > maxLineWidth) {
                    result.Lines.Add(line);
                    line = word;
                } else line = longer;
            }
            result.Lines.Add(line);
        }
        return result;
    }
}

/// <summary>Emoji registered by name, each given its own private-use character.</summary>
public static class Emoji {
    private static readonly Dictionary<string, char> byName = new();

    public static char Register(string name, MTexture texture) {
        if (!byName.TryGetValue(name, out char c)) byName[name] = c = (char)(0xE000 + byName.Count);
        return c;
    }

    public static bool TryGet(string name, out char c) => byName.TryGetValue(name, out c);
}

/// <summary>A button prompt: its label and the button's icon, as wide as a line is tall.</summary>
public static class ButtonUI {
    public static float Width(string label, VirtualButton button) => ActiveFont.Measure(label).X + 8f + ActiveFont.LineHeight;
    public static void Render(Vector2 position, string label, VirtualButton button, float scale = 1f, float justifyX = 0.5f, float wiggle = 0f, float alpha = 1f) { }
}
