// Stand-in for Monocle's SpriteBank: makes Sprites by id, with animations defined in the module's Graphics/Sprites.xml.
//
// Graphics/Sprites.xml (optional, under Everest.Content.Root) holds only what a job's logic waits on: for each sprite
// id, its animations' frame counts, delays (seconds a frame) and where each goes when it ends. The art is not shipped.
//   <Sprites>
//     <SWMG_fire>                                            (the sprite id as the element name, or <Sprite id="..."> )
//       <Anim id="attack" frames="6" delay="0.08" goto="idle"/>   (goto: an id, or "a:2,b:1" weighted; left out: stops)
//       <Anim id="idle" frames="4" delay="0.1" goto="idle"/>      (goto its own id: loops)
//     </SWMG_fire>
//   </Sprites>
// An id the file does not name gives a Sprite with no animations; Play of any animation the sprite lacks shows one blank
// frame, looping and not animating (Animating stays false).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Monocle;

public class SpriteBank {
    public Atlas Atlas;
    public string XmlPath;
    private string loadedFrom;
    private readonly Dictionary<string, Dictionary<string, Sprite.Animation>> sprites = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>A bank reading its definitions from a file under Everest.Content.Root (read when first needed, again when the root changes).</summary>
    public SpriteBank(Atlas atlas, string xmlPath) {
        Atlas = atlas;
        XmlPath = xmlPath;
    }

    public bool Has(string id) {
        Load();
        return sprites.ContainsKey(id);
    }

    public Sprite Create(string id) => CreateOn(new Sprite(Atlas, ""), id);

    /// <summary>Gives the sprite the animations defined for the id (none when the file does not name it).</summary>
    public Sprite CreateOn(Sprite sprite, string id) {
        Load();
        if (sprites.TryGetValue(id, out var animations))
            foreach (var pair in animations)
                sprite.Animations[pair.Key] = new Sprite.Animation {
                    Delay = pair.Value.Delay,
                    Frames = pair.Value.Frames,
                    Goto = pair.Value.Goto,
                };
        return sprite;
    }

    private void Load() {
        string root = Celeste.Mod.Everest.Content.Root ?? ".";
        if (loadedFrom == root) return;
        loadedFrom = root;
        sprites.Clear();
        string file = Path.Combine(root, XmlPath);
        if (!File.Exists(file)) return;
        var doc = new XmlDocument();
        doc.Load(file);
        foreach (XmlElement spriteXml in doc.DocumentElement.ChildNodes.OfType<XmlElement>()) {
            string id = spriteXml.Name == "Sprite" && spriteXml.HasAttribute("id") ? spriteXml.GetAttribute("id") : spriteXml.Name;
            var animations = new Dictionary<string, Sprite.Animation>();
            foreach (XmlElement anim in spriteXml.ChildNodes.OfType<XmlElement>()) {
                string animId = anim.GetAttribute("id");
                int frames = anim.HasAttribute("frames") ? int.Parse(anim.GetAttribute("frames"), CultureInfo.InvariantCulture) : 1;
                float delay = anim.HasAttribute("delay") ? float.Parse(anim.GetAttribute("delay"), CultureInfo.InvariantCulture) : 0f;
                string into = anim.GetAttribute("goto");
                animations[animId] = new Sprite.Animation {
                    Delay = delay,
                    Frames = Enumerable.Range(0, Math.Max(frames, 1)).Select(i => Atlas[id + "/" + animId + i.ToString("00")]).ToArray(),
                    Goto = string.IsNullOrEmpty(into) ? null : Chooser<string>.FromString(into),
                };
            }
            sprites[id] = animations;
        }
    }
}
