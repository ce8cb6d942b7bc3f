/*
 * While a session flag is set (the flag name comes from the placement and defaults to "hasHat"),
 * pressing the configured spell-creator key opens a SpellEditorUI entity and switches the player
 * into the dummy state. It only does this when no editor is already tracked in the scene. When the
 * controller is added, it asks the module session to make a spell for that scene.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities;

using System.Diagnostics.CodeAnalysis;
using global::Celeste.Mod.Entities;
using Monocle;
using SantasGifts25.Utils;
using SantasGifts25.UI;

[CustomEntity("SantasGifts25/SpellEditorController")]
public class SpellEditorController : Entity
{
    private SpellEditorUI ui;

    private readonly string _flag;

    /// <summary>
    /// Evaluates to false when the entity is not in a Level or the session is null, so the editor
    /// cannot open there.
    /// </summary>
    private bool Flag => base.SceneAs<Level>()?.Session?.GetFlag(_flag) ?? false;

    public SpellEditorController(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        _flag = data.Attr("flag", "hasHat");
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        SantasGifts25Module.Session.MakeSpell(scene);
    }

    public override void Update()
    {
        base.Update();
        
        // Open SpellEditor if it can be opened, spellEditorKey is pressed, and SpellEditor isn't already open
        if (Flag && SantasGifts25Module.Settings.OpenSpellCreator.Pressed && Scene.Tracker.GetEntity<SpellEditorUI>() is null)
        {
            Player player = Scene.Tracker.GetEntity<Player>();
            if (player is not null && player is {  })
            {
                Scene.Add(this.ui = new SpellEditorUI());
                // StDummy stops the player from acting on input while the editor is open.
                player.StateMachine.State = Player.StDummy;
            }
        }
    }

    public override void Removed(Scene scene)
    {
        base.Removed(scene);
    }
}
