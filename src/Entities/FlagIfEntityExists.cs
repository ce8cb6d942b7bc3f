/*
 * Each frame, sets a session flag to true if any scene entity's class name equals the configured
 * name, otherwise false.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/FlagIfEntityExists")]
public class FlagIfEntityExists : Entity
{
    readonly string _entityName;
    readonly string _flagName;

    public FlagIfEntityExists(EntityData data, Vector2 offset) : base(
        data.Position + offset
    )
    {
        _entityName = data.Attr("entityName");
        _flagName = data.Attr("flagName");
    }

    public override void Update()
    {
        base.Update();
        // Cleared first so the flag drops once no match remains; any match below re-sets it in the
        // same update.
        SceneAs<Level>().Session.SetFlag(_flagName, false);

        foreach (var entity in Scene.Entities)
        {
            // Short name only, without namespace, so same-named classes from different namespaces
            // all match.
            var typeName = entity.GetType().Name;

            if (typeName == _entityName)
            {
                SceneAs<Level>().Session.SetFlag(_flagName);
            }
        }
    }
}
