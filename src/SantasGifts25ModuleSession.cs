/*
 * Per-session state for several UI counters and for a spell editor. SpellCreator maps each placed
 * TriggerPlugin to the plugins it links to, while SpellCreatorPositions holds its editor
 * rectangle, and the add, remove and move methods keep both in step. Next and previous navigation
 * orders plugins by rectangle X and wraps at the ends. MakeSpell turns each placed plugin into a
 * Trigger, records the pairing both ways in the module-wide SpellData, and adds the triggers to
 * the scene. Most mutators first call CheckForNull, so dictionaries that come back null are
 * recreated.
 */
using System.Linq;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Plugins;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25;

public class SantasGifts25ModuleSession : EverestModuleSession
{
    public bool ShouldAddReferenceMenu;

    public bool BlockFailureMessage { get; set; } = true;

    public HashSet<EntityID> AgentKeys { get; set; } = new HashSet<EntityID>();

    public List<string> JournalPages { get; set; } = new List<string>();

    public long FunRemaining  { get; set;} = 443000;

    public bool FunUIComplete { get; set; } = false;

    public bool FunUIActive { get; set; } = false;

    public bool ProcFailureMessage { get; set; } = false;

    public bool MinimapActive { get; set; } = false;

    public float PlayerHealth = 100f;

    public Dictionary<TriggerPlugin, List<TriggerPlugin>> SpellCreator = new Dictionary<TriggerPlugin, List<TriggerPlugin>>();

    public Dictionary<TriggerPlugin, Rectangle> SpellCreatorPositions = new Dictionary<TriggerPlugin, Rectangle>(); 

    public int WaveIndex { get; set; } = 0;

    /// <summary>
    /// Reads the module's static field, so every session shares one SpellData.
    /// </summary>
    private static SpellData SpellData { get => SantasGifts25Module.SpellData; }

    /// <summary>
    /// Recreates any null dictionary; the last two lines need the module's SpellData to exist
    /// already.
    /// </summary>
    public void CheckForNull() {
        if (SpellCreator == null) SpellCreator = new Dictionary<TriggerPlugin, List<TriggerPlugin>>();
        if (SpellCreatorPositions == null) SpellCreatorPositions = new Dictionary<TriggerPlugin, Rectangle>();
        if (SpellData.Spell == null) SpellData.Spell = new Dictionary<Trigger, TriggerPlugin>();
        if (SpellData.SpellInv == null) SpellData.SpellInv = new Dictionary<TriggerPlugin, Trigger>();
    }

    public void AddSpellTrigger(TriggerPlugin trigger, Vector2 position){
        CheckForNull();
        // Dictionary.Add throws ArgumentException if the plugin is already placed; the float
        // position is truncated, so (10.7, 20.2) gives Rectangle(10, 20, 128, 128).
        SpellCreator.Add(trigger, new List<TriggerPlugin>());
        SpellCreatorPositions.Add(trigger, new Rectangle((int)position.X, (int)position.Y, 128,128));
    }

    public void RemoveSpellTrigger(TriggerPlugin trigger){
        CheckForNull();
        // Checked only after CheckForNull; Dictionary.Remove would throw on a null key.
        if(trigger == null) return;
        SpellCreator.Remove(trigger);
        SpellCreatorPositions.Remove(trigger);
        // Also drops the plugin from every other plugin's link list, so no link points at a
        // removed plugin.
        foreach (var temp in SpellCreator.Values)
        {
            temp.Remove(trigger);
        }
    }

    public void RemoveAllSpells(){
        CheckForNull();
        // Keys are copied first, because removing from a dictionary while enumerating its keys
        // throws; the link lists go with their keys, and SpellData is left as it is.
        foreach (var temp in SpellCreator.Keys.ToList())
        {
            SpellCreator.Remove(temp);
            SpellCreatorPositions.Remove(temp);
        }
    }

    public void SpellConnect(TriggerPlugin t1, TriggerPlugin t2){
        CheckForNull();
        // Only a placed t1 gains a link; t2 is not checked, and List.Add lets the same link be
        // added twice.
        if (SpellCreator.TryGetValue(t1, out _))
        {
            SpellCreator[t1].Add(t2);
        }
    }

    public void SpellDisconnect(TriggerPlugin t1, TriggerPlugin t2){
        CheckForNull();
        if (SpellCreator.TryGetValue(t1, out _))
        {
            // List.Remove drops only the first matching link.
            SpellCreator[t1].Remove(t2);
        }
    }

    public void MoveH(TriggerPlugin t1, int by){
        CheckForNull();
        // Indexes directly, so an unplaced plugin throws KeyNotFoundException; Rectangle is a
        // struct, so the copy must be written back.
        Rectangle prev = SpellCreatorPositions[t1];
        prev.X += by;
        SpellCreatorPositions[t1] = prev;
    }

    public void MoveV(TriggerPlugin t1, int by){
        CheckForNull();
        Rectangle prev;
        if (SpellCreatorPositions.TryGetValue(t1, out prev))
        {
            prev.Y += by;
        }
        // The changed copy is stored back, since editing prev alone leaves the dictionary
        // unchanged.
        SpellCreatorPositions[t1] = prev;
    }

    public void ChangeWidth(TriggerPlugin t1, int by){
        CheckForNull();
        // An unplaced plugin is ignored here, unlike MoveH.
        if (SpellCreatorPositions.TryGetValue(t1, out Rectangle prev))
        {
            prev.Width += by;
            SpellCreatorPositions[t1] = prev;
        }
    }

    public void ChangeHeight(TriggerPlugin t1, int by){
        CheckForNull();
        if (SpellCreatorPositions.TryGetValue(t1, out Rectangle prev))
        {
            prev.Height += by;
            SpellCreatorPositions[t1] = prev;
        }
    }

    private static int ComparePlugins(TriggerPlugin x, TriggerPlugin y)
    {
        // Reads positions through the static Session rather than this instance, and compares left
        // edges only; List.Sort is unstable, so plugins sharing an X may swap order.
        var xPosition = SantasGifts25Module.Session.SpellCreatorPositions[x];
        var yPosition = SantasGifts25Module.Session.SpellCreatorPositions[y];
        return xPosition.X.CompareTo(yPosition.X);
    }

    /// <summary>
    /// With plugins at X 0, 200 and 400, the one at 400 is index 2, which steps to 3 and wraps to
    /// 0; an unknown t gives IndexOf -1, so it returns the first; an empty editor makes the index
    /// fail, which returns null.
    /// </summary>
    public TriggerPlugin TryGetNextTrigger(TriggerPlugin t){
        var inputs = SpellCreator.Keys.ToList();
        inputs.Sort(ComparePlugins);
        int inputorder = inputs.IndexOf(t);
        inputorder++;
        inputorder = inputorder >= inputs.Count ? 0 : inputorder;
        try{
            return inputs[inputorder];
        } catch{
            return null;
        }
    }

    /// <summary>
    /// From the first plugin, -1 wraps to Count-1; an unknown t gives -1 then -2, which also wraps
    /// to the last; an empty editor gives index -1, which returns null.
    /// </summary>
    public TriggerPlugin TryGetPrevTrigger(TriggerPlugin t){
        var inputs = SpellCreator.Keys.ToList();
        inputs.Sort(ComparePlugins);
        int inputorder = inputs.IndexOf(t);
        inputorder--;
        inputorder = inputorder < 0 ? inputs.Count-1 : inputorder;
        try{
            return inputs[inputorder];
        } catch{
            return null;
        }
    }

    /// <summary>
    /// Rebuilds the live spell: the previous triggers are removed from their scene, then one
    /// trigger is made per placed plugin.
    /// </summary>
    public void MakeSpell(Scene scene){
        Logger.Log("SpellEditor", "Removing old Spell...");
        if (SpellData.Spell != null){
            if(SpellData.Spell.Count != 0){
                foreach (Trigger temp in SpellData.Spell.Keys)
                {
                    temp.RemoveSelf();
                }
            }
        }
        Logger.Log("SpellEditor", "Making new Spell...");
        // Only Spell is replaced; SpellInv keeps its entries and is overwritten per plugin below,
        // and it must already be non-null because CheckForNull is not called here.
        SpellData.Spell = new Dictionary<Trigger, TriggerPlugin>();
        List<Trigger> fakeActivators = new List<Trigger>();
        foreach (TriggerPlugin plugin in SpellCreator.Keys)
        {
            Trigger ITrigger = plugin.TriggerFromPlugin(new Dictionary<string, object>(), Vector2.Zero, null);
            // Placed at the rectangle centre, so Rectangle(10, 20, 128, 128) puts it at (74, 84).
            ITrigger.Position = SpellCreatorPositions[plugin].Center.ToVector2();
            Logger.Log("SpellEditor", "Trigger " + plugin + " successfully created!");
            SpellData.Spell[ITrigger] = plugin;
            SpellData.SpellInv[plugin] = ITrigger;
            
            if(ITrigger is FakeActivator){ // Because FA's themselves are behaviours rather than actual objects we need to do some odd begging from them.
                fakeActivators.Add(ITrigger); 
                continue;
            }
            scene.Add(ITrigger);
        }

        // Added after all other triggers, in the order the plugins were enumerated.
        foreach (var temp in fakeActivators)
        {
            scene.Add(temp);
        }
        
    }
}
