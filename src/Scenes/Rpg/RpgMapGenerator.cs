/*
 * Lays out a random dungeon on an integer grid where each template covers GridWidth by GridHeight
 * cells, then converts the layout into MapData. Generate places the intro at the origin, then
 * gameplay rooms, observatory entrances, item rooms and the outro, each anchored to a cell taken
 * from the frontier of empty cells beside placed ones. PlacedRooms holds door flags for every
 * covered cell, PlacedTemplates maps each room's top-left cell to its template, and OpenPositions
 * is the frontier. Nothing is reset, so a second Generate on the same instance grows the first
 * layout.
 */
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg;

/// <summary>
/// Describes one room file: Name is the file name without extension, a name starting with "intro"
/// or "outro" sets the matching flag, and the constructor without sizes makes a 1×1 room.
/// </summary>
public class RoomTemplate
{
    public readonly string Name;
    public readonly string FilePath;
    public readonly bool IsIntro;
    public readonly bool IsOutro;
    public readonly int GridWidth;
    public readonly int GridHeight;
    public readonly int Weight;

    public RoomTemplate(string filePath, int weight = 1)
    {
        this.Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
        this.FilePath = filePath;
        
        if (this.Name.StartsWith("intro"))
        {
            this.IsIntro = true;
        }

        if (this.Name.StartsWith("outro"))
        {
            this.IsOutro = true;
        }

        this.GridWidth = 1;
        this.GridHeight = 1;
        
        this.Weight = weight;
    }
    
    public RoomTemplate(string filePath, int gridWidth, int gridHeight, int weight = 1)
    {
        this.Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
        this.FilePath = filePath;
        
        if (this.Name.StartsWith("intro"))
        {
            this.IsIntro = true;
        }

        if (this.Name.StartsWith("outro"))
        {
            this.IsOutro = true;
        }
        
        this.GridWidth = gridWidth;
        this.GridHeight = gridHeight;
        
        this.Weight = weight;
    }
}

/// <summary>
/// Door flags of one grid cell; as a struct, a copy read from PlacedRooms must be written back for
/// changes to stick.
/// </summary>
public struct TileInformation
{
    public bool LeftDoor;
    public bool RightDoor;
    public bool UpDoor;
    public bool DownDoor;

    public TileInformation()
    {
        this.LeftDoor = false;
        this.RightDoor = false;
        this.UpDoor = false;
        this.DownDoor = false;
    }
}

public class MapGenerator
{
    private const int ObservatoryRooms = 3;
    private const int ItemRooms = 6;
    /// <summary>
    /// Filtered out of the next gameplay pick, so the same gameplay template is never chosen twice
    /// in a row.
    /// </summary>
    private RoomTemplate LastGameplayTemplate;
    
    private readonly Random Random = Calc.Random;
    private readonly List<RoomTemplate> Templates = new();
    private readonly Dictionary<Vector2, TileInformation> PlacedRooms = new();
    private readonly Dictionary<Vector2, RoomTemplate> PlacedTemplates = new();
    private readonly List<Vector2> OpenPositions = new();
    
    public MapGenerator()
    {
        // These four get weight -1; the gameplay pick filters them out and they are chosen by name
        // instead.
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/intro_unnamed.oel", -1));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/outro_unnamed.oel", -1));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/itementrance.oel", -1));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/spawnitem.oel", -1));
        
        // 1x1 rooms
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/combat1x1.oel", 10));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x1two.oel", 10));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x1_butcher_A.oel", 8));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x1rainy.oel", 11));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x1autumn.oel", 11));
        
        // Universal 2x1 rooms
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x1normal.oel", 2, 1, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x1forest.oel", 2, 1, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x1rainy.oel", 2, 1, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x1corridor.oel", 2, 1, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x1autumn.oel", 2, 1, 15));
        
        // Universal 1x2 rooms
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x2.oel", 1, 2, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x2lumber.oel", 1, 2, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x2rainycampfire.oel", 1, 2, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x2goo.oel", 1, 2, 15));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/1x2autumn.oel", 1, 2, 15));
        
        // Universal 2x2 rooms
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x2.oel", 2, 2, 10));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x2hedge.oel", 2, 2, 8));
        Templates.Add(new RoomTemplate("Assets/SSC2025/garrodex/new/2x2bigrainy.oel", 2, 2, 10));
    }

    public MapData Generate(int roomCount)
    {
        // The 1×1 intro at the origin can only be placed at the origin itself.
        CreateRooms(1, () => Vector2.Zero, ChooseIntroTemplate);
        
        // 20 gives 20 - 3 - 6 - 1 - 1 = 9 gameplay rooms and 20 rooms in all; at 11 or fewer the
        // gameplay step runs zero times.
        int rooms = roomCount - ObservatoryRooms - ItemRooms - 1 - 1;
        
        // Create normal rooms
        CreateRooms(rooms, ChooseOpenNode, ChooseGameplayTemplate);
        // Create special item rooms
        CreateRooms(ObservatoryRooms, ChooseRandomOpenNode, ChooseObservatoryTemplate);
        CreateRooms(ItemRooms, ChooseRandomOpenNode, ChooseItemRoomTemplate);
        
        // Create outro
        CreateRooms(1, ChooseFurthestOpenNode, ChooseOutroTemplate);

        return ConvertToMapData();
    }

    /// <summary>
    /// The cell is chosen once per room, then templates are redrawn until one can be placed
    /// covering it; afterwards its neighbors join the frontier and doors to touching cells are
    /// recorded.
    /// </summary>
    private void CreateRooms(int amount, Func<Vector2> chooseNode, Func<RoomTemplate> chooseTemplate)
    {
        for (int i = 0; i < amount; i++)
        {
            var openPos = chooseNode();

            RoomTemplate template;
            Vector2 placementPos;
            
            bool success;
            do
            {
                template = chooseTemplate();
                placementPos = ChooseValidPlacement(openPos, template, out success);
            } while (!success);
            
            PlaceTemplate(placementPos, template);
            FindOpenNodes(placementPos, template.GridWidth, template.GridHeight);
        }
    }

    private void PlaceTemplate(Vector2 position, RoomTemplate template)
    {
        // Only the top-left cell maps to the template, while PlacedRooms gets every covered cell.
        PlacedTemplates[position] = template;
        
        for (int x = 0; x < template.GridWidth; x++)
        {
            for (int y = 0; y < template.GridHeight; y++)
            {
                var info = new TileInformation();
                var pos = position + new Vector2(x, y);

                PlacedRooms[pos] = info; // adding the values to the dictionary
                OpenPositions.Remove(pos); // removing the position from the list of valid positions
            }
        }
    }
    
    private bool CanPlaceTemplate(Vector2 position, RoomTemplate template)
    {
        for (int   x = 0; x < template.GridWidth; x++)
        {
            for (int y = 0; y < template.GridHeight; y++)
            {
                var checkPos = position + new Vector2(x, y);
                if (PlacedRooms.ContainsKey(checkPos))
                {
                    return false;
                }
            }
        }
        return true;
    }
    
    /// <summary>
    /// Tries every top-left corner from which the template still covers position: a 2×2 template at
    /// (3,1) tries (3,1), (3,0), (2,1) and (2,0). A fitting corner is chosen at random; if none
    /// fits, success stays false and position comes back unchanged.
    /// </summary>
    private Vector2 ChooseValidPlacement(Vector2 position, RoomTemplate template, out bool success)
    {
        success = false;
        var validPositions = new List<Vector2>();

        for (int   x = 0; x < template.GridWidth; x++)
        {
            for (int y = 0; y < template.GridHeight; y++)
            {
                var placePos = position - new Vector2(x, y);
                if (this.CanPlaceTemplate(placePos, template))
                {
                    validPositions.Add(placePos);
                    success = true;
                }
            }
        }

        return validPositions.Count > 0 ? Calc.Choose(Random, validPositions) : position;
    }

    /// <summary>
    /// Sorts the frontier by distance from the origin and groups cells within 2 of the nearest and
    /// within 2 of the furthest distance. With lengths 1, 1.41, 3 and 5 the near group is {1, 1.41}
    /// and the far group {5}. About one draw in three takes the near group. The frontier must be
    /// non-empty.
    /// </summary>
    private Vector2 ChooseOpenNode()
    {
        OpenPositions.Sort((a, b) => a.Length().CompareTo(b.Length()));

        var closest = OpenPositions[0];
        var closeSpaces = OpenPositions.Where(p => Math.Abs(p.Length() - closest.Length()) < 2).ToList();

        var furthest = OpenPositions[^1];
        var farSpaces = OpenPositions.Where(p => Math.Abs(p.Length() - furthest.Length()) < 2).ToList();
            
        var choices = Calc.NextFloat(Random) < 0.33f ? closeSpaces: farSpaces;
        var choice = Calc.Choose(Random, choices);
            
        OpenPositions.Remove(choice);
        return choice;
    }
    
    /// <summary>
    /// Same sort with a wider window of 6; the choice stays in OpenPositions until PlaceTemplate
    /// removes the cells it covers.
    /// </summary>
    private Vector2 ChooseFurthestOpenNode()
    {
        OpenPositions.Sort((a, b) => a.Length().CompareTo(b.Length()));
        var furthest = OpenPositions[^1];
        var farSpaces = OpenPositions.Where(p => Math.Abs(p.Length() - furthest.Length()) < 6).ToList();
        var choice = Calc.Choose(Random, farSpaces);
        
        return choice;
    }

    /// <summary>
    /// Any frontier cell with equal chance; an empty frontier yields the origin.
    /// </summary>
    private Vector2 ChooseRandomOpenNode()
    {
        if (OpenPositions.Count <= 0)
        {
            return Vector2.Zero;
        }

        var pos = Calc.Choose(Random, OpenPositions);
        return pos;
    }
    
    /// <summary>
    /// For each covered cell, an empty neighbor joins the frontier once and an occupied neighbor
    /// gets a door on both sides, including cells of the same room and of rooms placed earlier.
    /// </summary>
    private void FindOpenNodes(Vector2 position, int width, int height)
    {
        var deltas = new[] { Vector2.UnitX, Vector2.UnitY, -Vector2.UnitX, -Vector2.UnitY };

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                var origin = position + new Vector2(x, y);
                
                foreach (var delta in deltas)
                {
                    var check = origin + delta;

                    if (!PlacedRooms.ContainsKey(check))
                    {
                        if (!OpenPositions.Contains(check))
                        {
                            OpenPositions.Add(check);
                        }
                    }
                    else
                    {
                        SetConnection(origin, check, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// dir is a unit step with y growing downward, so UnitY sets this cell's DownDoor and the
    /// other's UpDoor. Both structs are copied, changed and written back.
    /// </summary>
    private void SetConnection(Vector2 originalPos, Vector2 connectedPos, bool state)
    {
        var dir = connectedPos - originalPos;

        var info1 = PlacedRooms[originalPos];
        var info2 = PlacedRooms[connectedPos];

        if (dir == Vector2.UnitX)
        {
            info1.RightDoor = state;
            info2.LeftDoor = state;
        }
        else if (dir == Vector2.UnitY)
        {
            info1.DownDoor = state;
            info2.UpDoor = state;
        }
        else if (dir == -Vector2.UnitX)
        {
            info1.LeftDoor = state;
            info2.RightDoor = state;
        }
        else if (dir == -Vector2.UnitY)
        {
            info1.UpDoor = state;
            info2.DownDoor = state;
        }

        PlacedRooms[originalPos] = info1;
        PlacedRooms[connectedPos] = info2;
    }

    /// <summary>
    /// Walks cells with x outer and y inner, appending outer edge flags, so a 2×1 room gets one
    /// west, one east, two north and two south entries. It reads final flags, so it runs after all
    /// placement.
    /// </summary>
    private void ConnectRooms(RoomData room, Vector2 roomPosition, RoomTemplate template)
    {
        for (int x = 0; x < template.GridWidth; x++)
        {
            for (int y = 0; y < template.GridHeight; y++)
            { 
                var pos = roomPosition + new Vector2(x, y);
                var info = PlacedRooms[pos];
                
                if (x == 0)
                {
                    room.WestDoors.Add(info.LeftDoor);
                }
                
                if (x == template.GridWidth - 1)
                {
                    room.EastDoors.Add(info.RightDoor);
                }
                
                if (y == 0)
                {
                    room.NorthDoors.Add(info.UpDoor);
                }
                
                if (y == template.GridHeight - 1)
                {
                    room.SouthDoors.Add(info.DownDoor);
                }
            }
        }
    }

    /// <summary>
    /// randomValue lies in [0, totalWeight) and the first template whose running sum reaches it
    /// wins: weights 10, 10, 8 give 28, and values 0 to 10 pick the first, 11 to 20 the second, 21
    /// to 27 the third. With positive weights the last sum exceeds randomValue, so the loop returns
    /// before the fallback.
    /// </summary>
    private RoomTemplate ChooseGameplayTemplate()
    {
        var rooms = Templates
            .Where(t => !t.IsIntro && !t.IsOutro && !t.Name.StartsWith("spawnitem") && !t.Name.StartsWith("itementrance") && t != LastGameplayTemplate)
            .ToList();

        var totalWeight = 0;
        rooms.ForEach(room => totalWeight += room.Weight);

        var randomValue = Random.Next(0, totalWeight);

        var cumulativeWeight = 0;
        foreach (var room in rooms)
        {
            cumulativeWeight += room.Weight;
            if (cumulativeWeight >= randomValue)
            {
                LastGameplayTemplate = room;
                return room;
            }
        }

        var returnValue = Calc.Choose(Random, rooms);
        LastGameplayTemplate = returnValue;
        return returnValue;
    }
    
    /// <summary>
    /// Takes the first match; the constructor registers exactly one template each for intro, outro,
    /// spawnitem and itementrance.
    /// </summary>
    private RoomTemplate ChooseIntroTemplate()
    {
        var rooms = this.Templates.Where(t => t.IsIntro).ToList();
        return rooms[0];
    }
    
    private RoomTemplate ChooseOutroTemplate()
    {
        var rooms = this.Templates.Where(t => t.IsOutro).ToList();
        return rooms[0];
    }
    
    private RoomTemplate ChooseItemRoomTemplate()
    {
        var rooms = this.Templates.Where(t => t.Name.StartsWith("spawnitem")).ToList();
        return rooms[0];
    }
    
    private RoomTemplate ChooseObservatoryTemplate()
    {
        var rooms = this.Templates.Where(t => t.Name.StartsWith("itementrance")).ToList();
        return rooms[0];
    }
    
    /// <summary>
    /// Scales each cell by 320 by 192 pixels, so (2, -1) becomes (640, -192), loads the file
    /// through AddRoom and copies edge doors. The intro gets "room_0", the starting room; other ids
    /// append a counter, so repeated templates stay distinct.
    /// </summary>
    private MapData ConvertToMapData()
    {
        var mapData = new MapData();

        var i = 0;
        foreach (var (position, template) in this.PlacedTemplates)
        {
            int x = (int)(position.X * 320);
            int y = (int)(position.Y * 192);
            
            string id = template.IsIntro ? "room_0" : $"{template.Name}_{i}";
            
            mapData.AddRoom(template.FilePath, id, i, x, y);

            // Throws when AddRoom found no asset, since then no entry exists under id.
            var roomData = mapData.Rooms[id];
            this.ConnectRooms(roomData, position, template);
            
            i++;
        }

        mapData.StartingRoom = "room_0";
        mapData.CurrentRoom = mapData.StartingRoom;
        
        return mapData;
    }
}
