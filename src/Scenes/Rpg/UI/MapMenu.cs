/*
 * Draws a hold-to-view overlay map of the run. While Tab or the left shoulder button is held, the
 * screen darkens and the rooms appear as grids of outlined cells with door gaps, icons for special
 * rooms, a red square for the player and a column of player stats. Update only moves fade targets,
 * and Render reads the scene's map and the player each frame. Rooms are drawn at a quarter of
 * their size, and the visible set is centered on the screen.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Renderers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MInput = Monocle.MInput;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;

public class MapMenu : RoguelikeEntity
{
    /// <summary>
    /// Size of one map cell in quarter-scale units, so each cell stands for a 320x192 area of the
    /// room.
    /// </summary>
    private const float CellWidth = 80.0f;
    private const float CellHeight = 48.0f;

    private float OffsetX => MapCenter.X;
    private float OffsetY => MapCenter.Y;

    private float MenuBgFade;
    /// <summary>
    /// Opacity drives the map and text, MenuBgFade the black backdrop; both move toward their
    /// targets in Update.
    /// </summary>
    private float Opacity;
    private float BgFadeTarget;
    private float OpacityTarget;

    private readonly Vector2 MapCenter = new Vector2(960, 540);
    /// <summary>
    /// The textures are looked up once, when each instance is constructed.
    /// </summary>
    private readonly MTexture StartIcon = GFX.Game["rpg/hud/map/start"];
    private readonly MTexture BossIcon = GFX.Game["rpg/hud/map/boss"];
    private readonly MTexture ObservatoryIcon = GFX.Game["rpg/hud/map/observatory"];
    private readonly MTexture ItemIcon = GFX.Game["rpg/hud/map/item"];

    public MapMenu(Vector2 position) : base(position)
    {
        AddTag(Tags.HUD);
    }

    public static bool OpenMapCheck()
    {
        // Tab on the keyboard always counts; the gamepad shoulder is checked only when a
        // controller has input focus.
        if (MInput.Keyboard.Pressed(Microsoft.Xna.Framework.Input.Keys.Tab)) return true;
        if (!MInput.ControllerHasFocus) return false;
        return MInput.GamePads[Input.Gamepad].Pressed(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder);
    }
    
    public static bool CloseMapCheck()
    {
        // Closing fires on release, so the map stays up only while the key or button is held.
        if (MInput.Keyboard.Released(Microsoft.Xna.Framework.Input.Keys.Tab)) return true;
        if (!MInput.ControllerHasFocus) return false;
        return MInput.GamePads[Input.Gamepad].Released(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder);
    }

    public override void Update()
    {
        // At 8 per second a full fade takes 0.125 s; these lines run before the dead-player check,
        // so a fade already underway still finishes.
        MenuBgFade = Calc.Approach(MenuBgFade, BgFadeTarget, 8f * Engine.DeltaTime);
        Opacity = Calc.Approach(Opacity, OpacityTarget, 8f * Engine.DeltaTime);

        // A dead player cannot open or close the map, and base.Update is skipped for that frame.
        if (Scene.PlayerDead) return;

        if (OpenMapCheck())
        {
            BgFadeTarget = 0.75f;
            OpacityTarget = 1f;
            Audio.Play("event:/ui/world_map/chapter/pane_expand");
        }

        if (CloseMapCheck())
        {
            BgFadeTarget = 0.0f;
            OpacityTarget = 0f;
            Audio.Play("event:/ui/world_map/chapter/pane_contract");
        }

        base.Update();
    }



    public override void Render()
    {
        base.Render();
        // Drawn even when the map is hidden, so the backdrop can finish fading after Opacity
        // reaches zero; it reaches one pixel past each edge.
        Draw.Rect(-1, -1, 1922f, 1082f, Color.Black * MenuBgFade);
        if (Opacity <= 0f)
        {
            return;
        }

        RenderMap();
        RenderText();
    }

    private void RenderText()
    {
        RpgPlayer.Stats stats = Player.PlayerStats;
        // Listed bottom to top: the first line sits at y 1016 and each next one 48 higher, which
        // puts the gold heading at 728.
        string[] statList = new[]
        {
            $"iframes: {stats.ImmunityFrames:#,0.00}",
            $"mana regen: {stats.ManaRegenFrames:#,0.00}",
            $"projectile speed: {stats.ProjectileSpeed:#,0.00}",
            $"attack delay: {stats.AttackRate}",
            $"speed: {Player.Speed:#,0.00}",
            $"damage: {stats.DamageMultiplier * stats.Damage:#,0.00}",
            "~ Stats ~"
        };
        for (int i = 0; i < statList.Length; i++)
        {
            DrawOutlineText(statList[i], new Vector2(12, 1016 - CellHeight * i), Vector2.Zero,
                i == statList.Length - 1 ? Color.Gold : Color.White, Opacity);
        }
    }

    private void DrawOutlineText(string text, Vector2 position, Vector2 justify, Color color, float opacity)
    {
        // Both the text and its outline use the menu's current Opacity.
        ActiveFont.DrawOutline(text, position, justify, Vector2.One, color * Opacity, 2f, Color.Black * Opacity);
    }

    private void RenderMap()
    {
        // The bounds start at zero, so the box always includes the map origin even when every
        // shown room lies away from it.
        float minX = 0;
        float minY = 0;
        float maxX = 0;
        float maxY = 0;
        // First pass: finds the quarter-scale bounding box of the rooms that the second pass
        // draws.
        foreach (KeyValuePair<string, RoomData> roomData in Scene.Map.Rooms)
        {
            RoomData room = roomData.Value;
            
            if (!Player.PlayerStats.ShowMap && !room.Seen) continue;
            if (room.Id.ToLower().StartsWith("observatory")) continue;
            if (room.Id.ToLower().Contains("boss")) continue;
            float x = room.X / 4f;
            float y = room.Y / 4f;
            float width = room.Width / 4f;
            float height = room.Height / 4f;
            
            minX = Math.Min(minX, x);
            minY = Math.Min(minY, y);
            maxX = Math.Max(maxX, x + width);
            maxY = Math.Max(maxY, y + height);
        }

        float mapWidth = maxX - minX;
        float mapHeight = maxY - minY;
        
        // Centers the box on MapCenter. Example: rooms spanning x 0 to 800 give 960 - 400 - 0 =
        // 560, so the map covers 560 to 1360.
        float baseOffsetX = OffsetX - mapWidth / 2 - minX;
        float baseOffsetY = OffsetY - mapHeight / 2 - minY;

        foreach (KeyValuePair<string, RoomData> roomData in Scene.Map.Rooms)
        {
            RoomData room = roomData.Value;
            // Unseen rooms are hidden unless ShowMap is set; observatory and boss rooms are
            // skipped.
            if (!Player.PlayerStats.ShowMap && !room.Seen) continue;
            if (room.Id.ToLower().StartsWith("observatory_")) continue;
            if (room.Id.ToLower().Contains("boss")) continue;
            float baseX = room.X / 4f;
            float baseY = room.Y / 4f;
            float startX = baseOffsetX + baseX;
            float startY = baseOffsetY + baseY;
            float width = room.Width / 4f;
            float height = room.Height / 4f;

            Color fillColor = Color.DimGray * 0.85f * Opacity;
            Color outlineColor = Color.White * Opacity;

            // With ShowMap set, rooms not yet seen are filled a lighter gray than visited ones.
            if (Player.PlayerStats.ShowMap && !room.Seen)
            {
                fillColor = Calc.HexToColor("888888") * 0.85f * Opacity;
            }
            
            // Whole cells only: a 1280-wide room is 320 quarter units, giving 4 cells, and a room
            // narrower than 320 gets no cells and is not drawn.
            int gridWidth = (int)(width / CellWidth);
            int gridHeight = (int)(height / CellHeight);

            for (int y2 = 0; y2 < gridHeight; y2++)
            {
                for (int x = 0; x < gridWidth; x++)
                {
                    float cellX = startX + x * CellWidth;
                    float cellY = startY + y2 * CellHeight;
                    
                    Draw.Rect(cellX, cellY, CellWidth, CellHeight, fillColor);
                    RenderCell(room, cellX, cellY, x, y2, gridWidth, gridHeight, outlineColor);
                    
                    // For each cell the current batch is ended and restarted with point sampling
                    // for the icon, then RpgHiresRenderer.Begin restores the normal batch, so a
                    // room's icon is drawn in every one of its cells.
                    SpriteBatch spriteBatch = Draw.SpriteBatch;
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                        RasterizerState.CullNone, null, Engine.ScreenMatrix);
                    
                    // Shifted 32 units left and up from the cell center; icons are drawn at 2x.
                    Vector2 pos = new Vector2(cellX + CellWidth / 2f - 32f, cellY + CellHeight / 2f - 32f);
                    switch (room.Id)
                    {
                        // The icon comes from the room id: room_0 gets the start icon, outro_ the
                        // boss icon, itementrance_ the observatory icon and spawnitem_ the item
                        // icon; other rooms get none.
                        case "room_0":
                            StartIcon.Draw(pos, Vector2.Zero, Color.White * Opacity, Vector2.One * 2f);
                            break;
                        default:
                        {
                            if (room.Id.StartsWith("outro_"))
                            {
                                BossIcon.Draw(pos, Vector2.Zero, Color.White * Opacity, Vector2.One * 2f);
                            }
                            else if (room.Id.StartsWith("itementrance_"))
                            {
                                ObservatoryIcon.Draw(pos, Vector2.Zero, Color.White * Opacity, Vector2.One * 2f);
                            }
                            else if (room.Id.StartsWith("spawnitem_"))
                            {
                                ItemIcon.Draw(pos, Vector2.Zero, Color.White * Opacity, Vector2.One * 2f);
                            }
                            break;
                        }
                    }
                    
                    spriteBatch.End();
                    RpgHiresRenderer.Begin();
                }
            }
        }

        // The player marker uses the same quarter scale and offsets as the rooms and is drawn as
        // an 8x8 red square with its corner at that point.
        Vector2 playerPos = Player.Position / 4;
        Draw.Rect(new Vector2(playerPos.X + baseOffsetX, playerPos.Y + baseOffsetY), 8f, 8f, Color.Red * Opacity);
    }

    private void RenderCell(RoomData room, float cellX, float cellY, int gridX, int gridY, int gridWidth, int gridHeight,
        Color outlineColor)
    {
        // Fully transparent, so the line drawn over a door gap leaves it empty.
        Color spaceColor = Color.Black * 0f;

        // Only edges on the room's outer border are drawn; borders between cells inside a room
        // stay open.
        if (gridY == 0)
        {
            if (HasDoor(room.NorthDoors, gridX, gridWidth))
            {
                // A 24-wide gap centered in the 80-wide cell, running from 28 to 52 along the
                // edge.
                float gapStart = cellX + (CellWidth - 24f) / 2f;
                float gapEnd = gapStart + 24f;
                Draw.Line(cellX, cellY, gapStart, cellY, outlineColor, 4f);
                Draw.Line(gapEnd, cellY, cellX + CellWidth, cellY, outlineColor, 4f);
                Draw.Line(gapStart, cellY, gapEnd, cellY, spaceColor, 4f);
            }
            else
            {
                Draw.Line(cellX, cellY, cellX + CellWidth, cellY, outlineColor, 4f);
            }
        }

        if (gridY == gridHeight - 1)
        {
            if (HasDoor(room.SouthDoors, gridX, gridWidth))
            {
                float gapStart = cellX + (CellWidth - 24f) / 2f;
                float gapEnd = gapStart + 24f;
                Draw.Line(cellX, cellY + CellHeight, gapStart, cellY + CellHeight, outlineColor, 4f);
                Draw.Line(gapEnd, cellY + CellHeight, cellX + CellWidth, cellY + CellHeight, outlineColor, 4f);
                Draw.Line(gapStart, cellY + CellHeight, gapEnd, cellY + CellHeight, spaceColor, 4f);
            }
            else
            {
                Draw.Line(cellX, cellY + CellHeight, cellX + CellWidth, cellY + CellHeight, outlineColor, 4f);
            }
        }

        if (gridX == 0)
        {
            if (HasDoor(room.WestDoors, gridY, gridHeight))
            {
                // Side doors use a 14.4-high gap centered in the 48-high cell, from 16.8 to 31.2.
                float gapStart = cellY + (CellHeight - 14.4f) / 2f;
                float gapEnd = gapStart + 14.4f;
                Draw.Line(cellX, cellY, cellX, gapStart, outlineColor, 4f);
                Draw.Line(cellX, gapEnd, cellX, cellY + CellHeight, outlineColor, 4f);
                Draw.Line(cellX, gapStart, cellX, gapEnd, spaceColor, 4f);
            }
            else
            {
                Draw.Line(cellX, cellY, cellX, cellY + CellHeight, outlineColor, 4f);
            }
        }

        if (gridX == gridWidth - 1)
        {
            if (HasDoor(room.EastDoors, gridY, gridHeight))
            {
                float gapStart = cellY + (CellHeight - 14.4f) / 2f;
                float gapEnd = gapStart + 14.4f;
                Draw.Line(cellX + CellWidth, cellY, cellX + CellWidth, gapStart, outlineColor, 4f);
                Draw.Line(cellX + CellWidth, gapEnd, cellX + CellWidth, cellY + CellHeight, outlineColor, 4f);
                Draw.Line(cellX + CellWidth, gapStart, cellX + CellWidth, gapEnd, spaceColor, 4f);
            }
            else
            {
                Draw.Line(cellX + CellWidth, cellY, cellX + CellWidth, cellY + CellHeight, outlineColor, 4f);
            }
        }
    }

    /// <summary>
    /// Maps a cell index onto the door list in proportion to the cell count; a null or empty list
    /// means no doors.
    /// </summary>
    private static bool HasDoor(List<bool> doors, int index, int totalCells)
    {
        if (doors == null || doors.Count == 0)
            return false;

        // Example: with 4 cells and 2 door entries, cell 3 gives 3 / 4 * 2 = 1.5, truncated to 1;
        // the clamp keeps the index inside the list.
        var doorIndex = (int)((float)index / totalCells * doors.Count);
        doorIndex = Math.Min(doorIndex, doors.Count - 1);
        return doors[doorIndex];
    }
}
