/*
 * Builds Trigger objects from loose attribute dictionaries, with one plugin class per trigger
 * type. TriggerPlugin<T> merges the caller's attributes over its Defaults into an EntityData, then
 * calls T's public (EntityData, Vector2) constructor through reflection, logging under
 * SpellCreator. ActivatorPlugin<T> instead makes a new FakeActivator T and lets it build the
 * trigger from the plugin. GetCtor turns a plugin Type into a reusable factory. The concrete
 * subclasses only choose T, and the camera one adds default keys.
 */
using Celeste.Mod.Registry;
using Microsoft.Xna.Framework;
using Monocle;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using Celeste.Mod.SantasGifts25.Triggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Celeste.Mod.SantasGifts25.Plugins;

public abstract class TriggerPlugin
{
    public abstract string Name { get; }

    public abstract Trigger TriggerFromPlugin(Dictionary<string, object> attrs, Vector2 position, Vector2[] nodes = null);

    public static Func<TriggerPlugin> GetCtor(Type t)
    {
        // Builds and throws away one instance of t to check that it is a TriggerPlugin, then
        // returns a factory that builds a fresh instance on each call; if the check fails it
        // returns null.
        object obj = Activator.CreateInstance(t);
        if (obj != null && obj is TriggerPlugin)
            return () => Activator.CreateInstance(t) as TriggerPlugin;
        return null;
    }
}

public abstract class ActivatorPlugin : TriggerPlugin
{
}

public abstract class ActivatorPlugin<T> : ActivatorPlugin where T : FakeActivator, new()
{
    public Dictionary<string, object> Defaults { get; set; }

    /// <summary>
    /// Activators carry no registered SID, so T's type name stands in.
    /// </summary>
    public override string Name => EntityRegistry.GetKnownSidsFromType(typeof(T)).FirstOrDefault() ?? typeof(T).Name;

    public ActivatorPlugin()
    {
        Defaults = new();
    }

    /// <summary>
    /// Returns an empty EntityData; none of the inputs are read.
    /// </summary>
    public EntityData Data(Dictionary<string, object> attrs, Vector2 position, Vector2[] nodes = null)
    {
        return new();
    }

    public override Trigger TriggerFromPlugin(Dictionary<string, object> attrs, Vector2 position, Vector2[] nodes = null)
    {
        // T's ctor method receives this plugin, and its result is the trigger; attrs, position and
        // nodes are not passed on.
        return new T().ctor(this);
    }
}

public abstract class TriggerPlugin<T> : TriggerPlugin where T : Trigger
{
    public Dictionary<string, object> Defaults { get; set; }

    /// <summary>
    /// First throws InvalidOperationException when no SID is registered for T, unlike the activator
    /// version, which falls back to the type name.
    /// </summary>
    public override string Name => EntityRegistry.GetKnownSidsFromType(typeof(T)).First();

    private static SantasGifts25ModuleSession Session => SantasGifts25Module.Session;
    private static SpellData SpellData => SantasGifts25Module.SpellData;
    private static Level level => SpellData.CurrSpellUI.SceneAs<Level>();

    public TriggerPlugin()
    {
        // Every trigger plugin starts with a width and height of 80; subclass constructors run
        // after this and add their own keys.
        Defaults = new();
        Add("width", 80);
        Add("height", 80);
    }

    protected void Add<S>(string key, S fallback)
    {
        // Dictionary.Add throws ArgumentException on a repeated key, so a subclass cannot add
        // width or height again to change them.
        Defaults.Add(key, fallback);
    }

    public EntityData Data(Dictionary<string, object> attrs, Vector2 position, Vector2[] nodes = null)
    {
        EntityData data = new();
        data.Values = new();

        // Only keys in Defaults are copied, and any extra attrs keys are dropped; an attrs value
        // wins unless it is missing or null. Example: attrs {width: 120, foo: 1} on
        // cameraOffsetTrigger gives Width 120, Height 80, cameraX 0 and cameraY 0, with no foo.
        foreach (string dkey in Defaults.Keys)
        {
            if (attrs.ContainsKey(dkey) && attrs[dkey] != null)
            {
                if (dkey == "width")
                {
                    // The unboxing cast needs a boxed int, so a float or long here throws
                    // InvalidCastException.
                    data.Width = (int)attrs["width"];
                }
                if (dkey == "height")
                {
                    data.Height = (int)attrs["height"];
                }
                data.Values.Add(dkey, attrs[dkey]);
            }
            else
            {
                if (dkey == "width")
                {
                    data.Width = (int)Defaults["width"];
                }
                if (dkey == "height")
                {
                    data.Height = (int)Defaults["height"];
                }
                data.Values.Add(dkey, Defaults[dkey]);
            }
        }

        data.Name = Name;
        data.Nodes = nodes;
        data.Position = position;

        return data;
    }

    public override Trigger TriggerFromPlugin(Dictionary<string, object> attrs, Vector2 position, Vector2[] nodes = null)
    {
        Logger.Log("SpellCreator", "Attempting to make " + Name + "...");

        var args = new Type[] { typeof(EntityData), typeof(Vector2) };
        // Only a public (EntityData, Vector2) constructor is accepted; without one, the method
        // logs and returns null.
        var ctor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, args, null);
        if(ctor != null)
        {
            // Vector2.Zero is passed as the offset, so the trigger's place comes only from
            // position through the EntityData.
            return ctor.Invoke(new object[] {Data(attrs, position, nodes), Vector2.Zero}) as T;
        }
        else
        {
            Logger.Log("SpellCreator", "Failed to create trigger!");
            return null;
        }
    }
}

public class cameraOffsetTrigger : TriggerPlugin<CameraOffsetTrigger>
{
    public cameraOffsetTrigger() : base()
    {
        Add("cameraX", 0f);
        Add("cameraY", 0f);
    }
}

public class sp_Activate : TriggerPlugin<SP_Activate>
{
    public sp_Activate() : base()
    {
    }
}

public class sp_Fireball : TriggerPlugin<SP_Fireball>
{
    public sp_Fireball() : base()
    {
    }
}

public class sp_Freeze : TriggerPlugin<SP_Freeze>
{
    public sp_Freeze() : base()
    {
    }
}

public class sp_Wind : TriggerPlugin<SP_Wind>
{
    public sp_Wind() : base()
    {
    }
}

public class sp_Watchtower : TriggerPlugin<SP_Watchtower>
{
    public sp_Watchtower() : base()
    {
    }
}

public class onDash : ActivatorPlugin<FA_OnDash>
{
    public onDash() : base()
    {
    }
}

public class onJump : ActivatorPlugin<FA_OnJump>
{
    public onJump() : base()
    {
    }
}

public class Delay : ActivatorPlugin<FA_Delay>
{ 
    public Delay() : base()
    {
    }
}

public class onThrow : ActivatorPlugin<FA_OnThrow>
{
    public onThrow() : base()
    {
    }
}
