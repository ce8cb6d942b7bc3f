/*
 * Turns room level files into in-memory room data keyed by room id. MapData either runs
 * MapGenerator for a room count and adopts its starting room, current room and room table, or
 * starts empty and is filled through AddRoom. AddRoom loads the XML asset through Everest content
 * and records its pixel size, then divides it into 16-pixel cells. It then reads up to four tile
 * layers and two entity layers into one RoomData.
 */
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System.Xml;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg;

public class Tile
{
    public int X;
    public int Y;
    public int Id;
}

public class TileLayerData
{
    public int CellsX;
    public int CellsY;
    public string Tileset;
    public List<Tile> TileData = new();
}

public class EntityLayerData
{
    public List<RpgEntity> EntityData = new();
}

/// <summary>
/// One child element of an entity layer: the element name, its id, x and y as integers, and every
/// other attribute kept as raw text.
/// </summary>
public class RpgEntity
{
    public string Name;
    public int X;
    public int Y;
    public int Id;
    public readonly Dictionary<string, string> Attributes = new();
}

public class RoomData
{
    public string Id;

    /// <summary>
    /// Map position in pixels; MapGenerator passes grid cells scaled by 320 and 192.
    /// </summary>
    public int X;
    public int Y;
    public int Width;
    public int Height;

    /// <summary>
    /// One flag per grid cell along that edge, filled by MapGenerator.ConnectRooms; north and south
    /// run left to right, east and west top to bottom.
    /// </summary>
    public readonly List<bool> NorthDoors = new();
    public readonly List<bool> EastDoors = new();
    public readonly List<bool> SouthDoors = new();
    public readonly List<bool> WestDoors = new();

    public readonly List<RoomDoor> Doors = new();

    public readonly Dictionary<string, TileLayerData> TileLayerData = new();
    public readonly Dictionary<string, EntityLayerData> EntityLayerData = new();

    public bool Cleared;
    public bool Started;
    public bool Seen;
}

public class MapData
{
    public string StartingRoom;
    public string CurrentRoom;

    public readonly Dictionary<string, RoomData> Rooms = new();

    public MapData(int roomCount)
    {
        var generator = new MapGenerator();
        var data = generator.Generate(roomCount);

        StartingRoom = data.StartingRoom;
        CurrentRoom = data.CurrentRoom;
        Rooms = data.Rooms;
    }
    public MapData()
    {
    }

    public void AddRoom(string path, string id, int n, int x, int y)
    {
        CreateRoomData(path, id, x, y);
    }

    private void CreateRoomData(string roomPath, string roomId, int mapX, int mapY)
    {
        if (!Everest.Content.TryGet(roomPath, out var roomAsset))
        {
            // With no such asset nothing is added, so no entry exists under roomId afterwards.
            return;
        }
                
        var roomData = new RoomData { Id = roomId, X = mapX, Y = mapY };
        var doc = new XmlDocument();
        doc.Load(roomAsset.Stream);
        var root = doc.DocumentElement;
        if (root == null) return;
        
        // int.Parse throws when either attribute is absent or not an integer.
        int width = int.Parse(root.GetAttribute("width"));
        int height = int.Parse(root.GetAttribute("height"));
        
        roomData.Width = width;
        roomData.Height = height;

        // Integer division drops any remainder: 320×192 gives 20×12 cells, and a width of 330
        // still gives 20.
        int cellsX = width / 16;
        int cellsY = height / 16;
        
        // Each layer is looked up as a child element of the root and skipped when absent, so a
        // room may hold any subset of these layers.
        CreateTileLayer(root, "base", cellsX, cellsY, roomData);
        CreateTileLayer(root, "bgtiles", cellsX, cellsY, roomData);
        CreateTileLayer(root, "solids", cellsX, cellsY, roomData);
        CreateTileLayer(root, "tiles", cellsX, cellsY, roomData);
        
        CreateEntityLayer(root, "entities", roomData);
        CreateEntityLayer(root, "deco", roomData);

        // Indexing rather than Add means a repeated id replaces the earlier room instead of
        // throwing.
        Rooms[roomId] = roomData;
    }
    
    private static void CreateTileLayer(XmlElement root, string layerName, int cellsX, int cellsY, RoomData room)
    {
        var layerNode = root.SelectSingleNode(layerName);
        if (layerNode == null) return;
        
        var data = new TileLayerData
        {
            CellsX = cellsX,
            CellsY = cellsY,
            Tileset = layerNode.Attributes!["tileset"]?.Value ?? "",
            TileData = new List<Tile>()
        };

        // Every "tile" child needs integer x, y and id attributes, or the lookup or int.Parse
        // throws.
        foreach (XmlNode node in layerNode.SelectNodes("tile"))
        {
            var tile = new Tile
            {
                X = int.Parse(node.Attributes!["x"].Value),
                Y = int.Parse(node.Attributes!["y"].Value),
                Id = int.Parse(node.Attributes!["id"].Value)
            };
            data.TileData.Add(tile);
        }

        room.TileLayerData[layerName] = data;
    }

    private static void CreateEntityLayer(XmlElement root, string layerName, RoomData room)
    {
        var entityNode = root.SelectSingleNode(layerName);
        if (entityNode == null) return;
        
        var entityData = new EntityLayerData
        {
            EntityData = new List<RpgEntity>()
        };

        foreach (XmlNode node in entityNode.ChildNodes)
        {
            var entity = new RpgEntity
            {
                Name = node.Name
            };

            foreach (XmlAttribute attribute in node.Attributes)
            {
                string key = attribute.Name;
                string value = attribute.Value;
                
                // Keys are compared lower-cased, so "ID" or "X" also fill the typed fields; any
                // other attribute keeps its original spelling.
                switch (key.ToLower())
                {
                    case "id":
                        entity.Id = int.Parse(value);
                        break;
                    case "x":
                        entity.X = int.Parse(value);
                        break;
                    case "y":
                        entity.Y = int.Parse(value);
                        break;
                    default:
                        entity.Attributes.Add(key, value);
                        break;
                }
            }

            entityData.EntityData.Add(entity);
        }

        room.EntityLayerData[layerName] = entityData;
    }
}
