/*
 * Activates the next planet in a fixed order. The first run welcomes the player and activates
 * Cyanil, a later run activates Mycelia, and once both are active the scene ends at once. Each
 * activation also sets a session flag. On a skip, OnEnd makes the same check so the activation
 * still happens.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/SpaceScene")]
public class CS_SpaceScenes : CutsceneEntity {

    public Dictionary<string, Planet> planets;

    public CS_SpaceScenes(EventTrigger trigger, Player player, string EventID) : base(cameraLock: true) {
        planets = new Dictionary<string, Planet>();
    }

    public override void OnBegin(Level level) {
        // Dictionary.Add throws on a repeated name, and the lookups below throw if no planet is
        // named Cyanil or Mycelia, so the scene needs one planet with each name.
        foreach (Planet planet in Scene.Tracker.GetEntities<Planet>()) {
            planets.Add(planet.Name, planet);
        }
        Add(new Coroutine(Cutscene(level, planets)));
    }
    
    public override void OnEnd(Level level) {
        if (WasSkipped) {
            // The coroutine activates a planet in the same frame as EndCutscene, so a skip always
            // comes before that activation, and this check picks the branch that was running.
            if (!planets["Cyanil"].Activated) {
                planets["Cyanil"].Activate();
                level.Session.SetFlag("welvitia_planet_cyanilAct");
            } else if (!planets["Mycelia"].Activated) {
                planets["Mycelia"].Activate();
                level.Session.SetFlag("welvitia_planet_myceliaAct");
            }
        }
    }

    public IEnumerator Cutscene(Level level, Dictionary<string, Planet> planets) {
        if (!planets["Cyanil"].Activated) {
            yield return 1.5f;
            yield return Textbox.Say("welvitia_space_welcome");
            yield return 0.75f;
            Audio.Play("event:/welvitia/ssc25/sfx/new_planet");
            yield return Textbox.Say("welvitia_space_newplanet");
            planets["Cyanil"].Activate();
            level.Session.SetFlag("welvitia_planet_cyanilAct");
            EndCutscene(level);
            yield break;
        } else if (!planets["Mycelia"].Activated) {
            yield return 1.5f;
            Audio.Play("event:/welvitia/ssc25/sfx/new_planet");
            yield return Textbox.Say("welvitia_space_newplanet");
            planets["Mycelia"].Activate();
            level.Session.SetFlag("welvitia_planet_myceliaAct");
        }
        EndCutscene(level);
    }
} 
