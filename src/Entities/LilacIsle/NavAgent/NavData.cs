/*
 * Builds one navigation graph for agents across the whole map and keeps it in a static slot until
 * the level exits or assets reload. Create bakes only when the slot is empty. A bake claims the
 * slot, hooks the cleanup handlers, and gathers fatal hazard boxes and temporary floors from map
 * entity data. It then cuts the floor and wall spans around hazards, adds floors, walls and
 * grapple points as nodes, and connects them into an edge table. Last, it maps flag keys to node
 * indices and marks the bake finished.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent {
    class NavData {
        /// <summary>
        /// Shared graph; null means nothing is stored, so the next Create bakes a new one.
        /// </summary>
        public static NavData Data;

        /// <summary>
        /// Each node's id is its index in this list, because ids are taken from NavNodes.Count just
        /// before each add; temp floors come first, then floors, walls and grapple points.
        /// </summary>
        internal List<AgentNavNode> NavNodes;
        /// <summary>
        /// Built by AgentNavEdge.Connect only after every node has been added.
        /// </summary>
        internal AgentNavEdge[,] NavEdges;

        /// <summary>
        /// World-space rectangles, made by adding the room position to the entity position.
        /// </summary>
        internal List<Rectangle> DeathBoxes;
        /// <summary>
        /// Maps a key string to an index in NavNodes.
        /// </summary>
        internal Dictionary<string, int> EasyKeys;

        /// <summary>
        /// Set only at the end of BakeNav, while Data is assigned at its start, so during a bake
        /// Data exists but Baked returns false.
        /// </summary>
        bool NavBaked = false;

        /// <summary>
        /// Drops the graph on level exit and unhooks both handlers, so a later bake can hook them
        /// again without doubling them.
        /// </summary>
        static void Level_OnExit(Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow) {
            Data = null;
            Everest.Events.Level.OnExit -= Level_OnExit;
            Everest.Events.AssetReload.OnAfterReload -= AssetReload_OnAfterReload;
        }

        /// <summary>
        /// Same cleanup after an asset reload, so the next Create rebuilds from the reloaded map
        /// data.
        /// </summary>
        static void AssetReload_OnAfterReload(bool silent) {
            Data = null;
            Everest.Events.Level.OnExit -= Level_OnExit;
            Everest.Events.AssetReload.OnAfterReload -= AssetReload_OnAfterReload;
        }

        public bool Baked() {
            return NavBaked;
        }
        public static void Create(Level level) {
            if (Data == null)
                new NavData().BakeNav(level);
        }
        public static void Reset() {
            Data = null;
        }

        public void BakeNav(Level level) {
            // Claiming the slot first turns any further BakeNav call into a no-op until Data is
            // cleared.
            if (Data == null)
                Data = this;
            else
                return;

            Everest.Events.Level.OnExit += Level_OnExit;
            Everest.Events.AssetReload.OnAfterReload += AssetReload_OnAfterReload;
            // Only fatal hazards become death boxes; non-fatal hazard entities add nothing.
            List<NavAgent.FallSpan> floors = NavAgent.FallSpan.GetFloors(level);
            List<NavAgent.ClimbSpan> walls = NavAgent.ClimbSpan.GetWalls(level);
            List<NavAgent.GrappleSpan> grapples = NavAgent.GrappleSpan.GetSpans(level);
            DeathBoxes = new List<Rectangle>();
            NavNodes = new List<AgentNavNode>();
            EasyKeys = new Dictionary<string, int>();

            //gather temp floors
            foreach (LevelData levelData in level.Session.MapData.Levels) {
                foreach (var entityData in levelData.Entities) {
                    if (entityData.Name == "SantasGifts25/AlexNavHazard") {
                        if (entityData.Bool("fatal"))
                            DeathBoxes.Add(new Rectangle(
                                (int)(entityData.Position.X + levelData.Position.X),
                                (int)(entityData.Position.Y + levelData.Position.Y),
                                entityData.Width,
                                entityData.Height));
                    }
                    else if (entityData.Name == "SantasGifts25/AlexNavTempFloor") {
                        // Read before the add, so the id equals the node's index.
                        int id = NavNodes.Count;
                        NavNodes.Add(new AgentNavNodeFloor(id, new NavAgent.FallSpan {
                            Left = entityData.Position.X + levelData.Position.X,
                            Right = entityData.Position.X + levelData.Position.X + entityData.Width,
                            Y = entityData.Position.Y + levelData.Position.Y - 1f
                        }, true, entityData.Attr("disableFlag", "")));

                        string easyKey = entityData.Attr("easyKey", "");
                        // Add throws if two temp floors share a non-empty key.
                        if (easyKey != "")
                            EasyKeys.Add(easyKey, id);
                    }
                }
            }

            //Cut up spans
            NavAgent.CutNavHazards(floors, walls, level);

            //floors
            foreach (var floor in floors) {
                NavNodes.Add(new AgentNavNodeFloor(NavNodes.Count, floor, false, ""));
            }

            foreach (var wall in walls) {
                NavNodes.Add(new AgentNavNodeWall(NavNodes.Count, wall));
            }

            foreach (var grapple in grapples) {
                NavNodes.Add(new AgentNavNodeGrapple(NavNodes.Count, grapple.Center));
            }

            // Runs after every node is in place, since flag matching below looks up nodes by
            // index.
            NavEdges = AgentNavEdge.Connect(NavNodes);

            //add flags
            foreach (LevelData levelData in level.Session.MapData.Levels) {
                foreach (var entityData in levelData.Entities) {
                    if (entityData.Name == "SantasGifts25/AlexNavFlag") {
                        Rectangle rect = new Rectangle(
                            (int)(entityData.Position.X + levelData.Position.X),
                            (int)(entityData.Position.Y + levelData.Position.Y),
                            entityData.Width,
                            entityData.Height);

                        // A nodeType matching none of the three cases leaves the flag unused.
                        switch (entityData.Attr("nodeType", "")) {
                            case "Floor":
                                for (int i = 0; i < NavNodes.Count; i++) {
                                    if (NavNodes[i] is AgentNavNodeFloor floor && floor.CollideCheck(rect)) {
                                        // A flag touching several floors keeps the first node found
                                        // for its key; an empty easyKey is still added here, unlike
                                        // for temp floors.
                                        EasyKeys.TryAdd(entityData.Attr("easyKey", ""), i);
                                    }
                                }
                                break;
                            case "Wall":
                                for (int i = 0; i < NavNodes.Count; i++) {
                                    if (NavNodes[i] is AgentNavNodeWall wall && wall.CollideCheck(rect)) {
                                        EasyKeys.TryAdd(entityData.Attr("easyKey", ""), i);
                                    }
                                }
                                break;
                            case "Grapple":
                                for (int i = 0; i < NavNodes.Count; i++) {
                                    if (NavNodes[i] is AgentNavNodeGrapple grapple && grapple.CollideCheck(rect)) {
                                        EasyKeys.TryAdd(entityData.Attr("easyKey", ""), i);
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // Reached only if nothing above throws.
            NavBaked = true;
        }
    }
}
