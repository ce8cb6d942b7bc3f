/*
 * Finds a tile path for an entity's collider across a room's "solids" layer, using A* on a
 * 16-pixel grid. FindPath turns the collider centre at start and target into tile coordinates
 * relative to the room origin, then searches with eight-way moves, an octile heuristic and no
 * diagonal corner cutting. When the target tile is reached, ReconstructPath turns the parent chain
 * into entity positions, each placed at a random point inside its tile. SmoothPath then drops
 * waypoints that can be skipped by walking straight. FindPath returns null when the start or
 * target tile is blocked, or when no route exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg;

public class Pathfinder
{
    /// <summary>
    /// Supplies both the room origin and the "solids" tile layer read by IsAccessible.
    /// </summary>
    private RoomData RoomData;

    private Vector2 RoomPosition;
    private const int TileSize = 16; 

    public Pathfinder(RoomData data)
    {
        RoomData = data;
        RoomPosition = new Vector2(RoomData.X, RoomData.Y);
    }

    public List<Vector2> FindPath(Vector2 start, Vector2 target, int colliderWidth, int colliderHeight, Vector2? colliderOffset = null)
{
    Vector2 offset = colliderOffset ?? Vector2.Zero;

    // Tiles are found from the collider centre, not its top-left corner. Example: an 8x8 collider
    // at (100,50) with no offset centres at (104,54), which is tile (6,3) in a room at the origin.
    Vector2 localStartPos = start + offset + new Vector2(colliderWidth / 2f, colliderHeight / 2f);
    Vector2 localTargetPos = target + offset + new Vector2(colliderWidth / 2f, colliderHeight / 2f);

    Vector2 startTilePos = WorldToTile(localStartPos);
    Vector2 targetTilePos = WorldToTile(localTargetPos);

    // The footprint in tiles is rounded up: a collider 20 wide covers ceil(1.25) = 2 tiles.
    int tilesWide = (int)Math.Ceiling(colliderWidth / (float)TileSize);
    int tilesHigh = (int)Math.Ceiling(colliderHeight / (float)TileSize);

    if (!IsAccessible(startTilePos, tilesWide, tilesHigh) || !IsAccessible(targetTilePos, tilesWide, tilesHigh))
        return null;

    PriorityQueue<Node, float> openSet = new();
    HashSet<Vector2> closedSet = new();
    Dictionary<Vector2, Node> allNodes = new();

    Node startNode = new Node { Position = startTilePos, GCost = 0f, HCost = Heuristic(startTilePos, targetTilePos), Parent = null };
    openSet.Enqueue(startNode, startNode.FCost);
    allNodes[startTilePos] = startNode;

    while (openSet.Count > 0)
    {
        Node current = openSet.Dequeue();

        // Ends the search the first time the target tile comes off the queue.
        if (current.Position == targetTilePos)
        {
            List<Vector2> path = ReconstructPath(current, tilesWide, tilesHigh, colliderWidth, colliderHeight, offset);
            SmoothPath(path, colliderWidth, colliderHeight, offset);
            return path;
        }

        closedSet.Add(current.Position);

        foreach (var neighborPos in GetNeighbors(current.Position))
        {
            if (closedSet.Contains(neighborPos)) continue;

            if (!IsAccessible(neighborPos, tilesWide, tilesHigh)) continue;

            Vector2 moveDir = neighborPos - current.Position;
            // A diagonal step is allowed only if both orthogonal tiles beside it are open, so the
            // collider never clips a wall corner.
            if (moveDir.X != 0 && moveDir.Y != 0)
            {
                Vector2 horizontalCheck = current.Position + new Vector2(moveDir.X, 0);
                Vector2 verticalCheck = current.Position + new Vector2(0, moveDir.Y);

                if (!IsAccessible(horizontalCheck, tilesWide, tilesHigh) || !IsAccessible(verticalCheck, tilesWide, tilesHigh))
                    continue;
            }

            // 1.414 approximates the square root of two, the length of a diagonal step.
            float moveCost = (moveDir.X != 0 && moveDir.Y != 0) ? 1.414f : 1f;
            float tentativeGCost = current.GCost + moveCost;

            Node neighborNode;
            if (!allNodes.ContainsKey(neighborPos))
            {
                // A newly seen tile starts at float.MaxValue, so the first route found to it
                // always wins the comparison below.
                neighborNode = new Node { Position = neighborPos, GCost = float.MaxValue, HCost = Heuristic(neighborPos, targetTilePos), Parent = null };
                allNodes[neighborPos] = neighborNode;
            }
            else
            {
                neighborNode = allNodes[neighborPos];
            }

            if (tentativeGCost < neighborNode.GCost)
            {
                neighborNode.Parent = current;
                neighborNode.GCost = tentativeGCost;

                if (neighborNode.GCost == tentativeGCost)
                {
                    // A tile whose cost drops is queued again with its new priority; any older
                    // entry for it stays in the queue.
                    openSet.Enqueue(neighborNode, neighborNode.FCost);
                }
            }
        }
    }

            return null;
        }
    

        /// <summary>
        /// Tests the tilesWide by tilesHigh block whose top-left cell is tile. It fails if any cell
        /// lies outside the layer or matches a tile in TileData. A tile with Id 3 also blocks the
        /// cell to its right, and a tile with Id 4 blocks the cell below it. Every cell check scans
        /// the whole TileData list.
        /// </summary>
        private bool IsAccessible(Vector2 tile, int tilesWide, int tilesHigh) {
            TileLayerData solidsTileLayerData = RoomData.TileLayerData["solids"];
            for (int x = 0; x < tilesWide; x++) {
                for (int y = 0; y < tilesHigh; y++) {
                    int checkX = (int)tile.X + x;
                    int checkY = (int)tile.Y + y;
                    if (checkX < 0 || checkY < 0 || checkX >= solidsTileLayerData.CellsX || checkY >= solidsTileLayerData.CellsY)
                        return false;
                    foreach (var solidTile in solidsTileLayerData.TileData)
                    {
                        if (solidTile.X == checkX && solidTile.Y == checkY)
                            return false;

                        if (solidTile.Id == 3 && solidTile.X == checkX - 1 && solidTile.Y == checkY) 
                            return false;
                        if (solidTile.Id == 4 && solidTile.X == checkX && solidTile.Y == checkY - 1)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Follows Parent links from the end node back to the start and then reverses the list.
        /// Each tile becomes a world position with the collider centre placed at random, yet fully
        /// inside the tile. For an 8-wide collider the centre X falls in [4,12) within the tile. If
        /// the collider is 16 or more in either dimension, the tile centre is used instead. The
        /// start tile is randomized as well.
        /// </summary>
        private List<Vector2> ReconstructPath(Node endNode, int tilesWide, int tilesHigh, int colliderWidth, int colliderHeight, Vector2 offset)
        {
            List<Vector2> path = [];

            Node currentNode = endNode;
            while (currentNode != null)
            {
                path.Add(TileToWorld(currentNode.Position));
                currentNode = currentNode.Parent;
            }
            path.Reverse();

            System.Random rng = Calc.Random;
            for (int i = 0; i < path.Count; i++)
            {
                float randomXRange = TileSize - colliderWidth;
                float randomYRange = TileSize - colliderHeight;

                if (randomXRange <= 0 || randomYRange <= 0)
                {
                    path[i] += new Vector2(TileSize / 2f, TileSize / 2f);
                }
                else
                {
                    float randomX = (float)rng.NextDouble() * randomXRange + (colliderWidth / 2f);
                    float randomY = (float)rng.NextDouble() * randomYRange + (colliderHeight / 2f);

                    path[i] += new Vector2(randomX, randomY);
                }

                // Reverses the centring done in FindPath, so the waypoints are entity positions,
                // just like start and target.
                path[i] -= (offset + new Vector2(colliderWidth / 2f, colliderHeight / 2f));
            }

            return path;
        }

        /// <summary>
        /// From each kept waypoint i, scans forward as long as CanWalkBetween succeeds, and removes
        /// every waypoint between i and the last reachable one. The scan stops at the first
        /// failure, so later points that could be reached are not tried. Paths of fewer than three
        /// points are left unchanged.
        /// </summary>
        private void SmoothPath(List<Vector2> path, int colliderWidth, int colliderHeight, Vector2 offset)
        {
            if (path.Count < 3)
                return;
        
            Vector2 extents = new Vector2(colliderWidth / 2f, colliderHeight / 2f);
            // Adds half a pixel to each half-extent, so the corner probes sit slightly outside the
            // collider.
            extents += Vector2.One * 0.5f;
            int tilesWide = (int)Math.Ceiling(colliderWidth / (float)TileSize);
            int tilesHigh = (int)Math.Ceiling(colliderHeight / (float)TileSize);

            for (int i = 0; i < path.Count - 2; i++)
            {
                int furthestWalkableIndex = i + 1;

                for (int j = i + 2; j < path.Count; j++)
                {
                    if (CanWalkBetween(path[i], path[j], extents, tilesWide, tilesHigh, offset, colliderWidth, colliderHeight))
                    {
                        furthestWalkableIndex = j;
                    }
                    else
                    {
                        break;
                    }
                }

                int nodesToRemove = furthestWalkableIndex - i - 1;
                if (nodesToRemove > 0)
                {
                    path.RemoveRange(i + 1, nodesToRemove);
                }
            }
        }

        /// <summary>
        /// Samples the straight segment every 0.1 pixels and checks the collider's corners at each
        /// sample. A 32-pixel segment takes 321 samples. The end point is checked on its own
        /// afterwards, because the last step can fall short of it.
        /// </summary>
        private bool CanWalkBetween(Vector2 start, Vector2 end, Vector2 extents, int tilesWide, int tilesHigh, Vector2 offset, int colliderWidth, int colliderHeight)
        {
            float distance = Vector2.Distance(start, end);
            if (distance < 0.1f)
                return true;

            Vector2 direction = end - start;
            direction.Normalize();

            const float steps = 0.1f;
            int totalSteps = (int)(distance / steps);

            Vector2 currentPos = start;
            for (int step = 0; step <= totalSteps; step++)
            {
                Vector2 localCenter = currentPos + offset + new Vector2(colliderWidth / 2f, colliderHeight / 2f);
                if (!CheckEntityCornersWalkable(localCenter, extents, tilesWide, tilesHigh))
                    return false;

                currentPos += direction * steps;
            }

            Vector2 localEndCenter = end + offset + new Vector2(colliderWidth / 2f, colliderHeight / 2f);
            if (!CheckEntityCornersWalkable(localEndCenter, extents, tilesWide, tilesHigh))
                return false;

            return true;
        }

        /// <summary>
        /// Each corner is turned into a tile, and the full tilesWide by tilesHigh block starting at
        /// that tile must be accessible.
        /// </summary>
        private bool CheckEntityCornersWalkable(Vector2 center, Vector2 extents, int tilesWide, int tilesHigh)
        {
            Vector2[] corners =
            {
                center + new Vector2(extents.X, extents.Y),
                center + new Vector2(extents.X, -extents.Y),
                center + new Vector2(-extents.X, extents.Y),
                center + new Vector2(-extents.X, -extents.Y)
            };

            foreach (var corner in corners)
            {
                Vector2 tile = WorldToTile(corner);
                if (!IsAccessible(tile, tilesWide, tilesHigh))
                    return false;
            }

            return true;
        }

        private List<Vector2> GetNeighbors(Vector2 tile)
        {
            // Orthogonal neighbours come first, then diagonals; each one is checked in FindPath
            // before use.
            return new List<Vector2>
            {
                new Vector2(tile.X - 1, tile.Y), // Left
                new Vector2(tile.X + 1, tile.Y), // Right
                new Vector2(tile.X, tile.Y - 1), // Up
                new Vector2(tile.X, tile.Y + 1), // Down
                new Vector2(tile.X - 1, tile.Y - 1), // Top Left
                new Vector2(tile.X + 1, tile.Y - 1), // Top Right
                new Vector2(tile.X - 1, tile.Y + 1), // Bottom Left
                new Vector2(tile.X + 1, tile.Y + 1), // Bottom Right
            };
        }

        /// <summary>
        /// Octile distance: straight moves cost 1 and diagonals cost 1.414. Example: dx=3, dy=1
        /// gives 3 + 0.414 = 3.414, the same as two straight steps plus one diagonal.
        /// </summary>
        private float Heuristic(Vector2 a, Vector2 b)
        {
            float dx = Math.Abs(a.X - b.X);
            float dy = Math.Abs(a.Y - b.Y);
            return Math.Max(dx, dy) + (0.414f * Math.Min(dx, dy));
        }

        private Vector2 WorldToTile(Vector2 worldPos)
        {
            // Math.Floor sends positions left of or above the room to negative tiles, which
            // IsAccessible rejects. A local x of -1 maps to tile -1, not 0.
            Vector2 localPos = worldPos - RoomPosition;
            return new Vector2(
                (float)Math.Floor(localPos.X / TileSize),
                (float)Math.Floor(localPos.Y / TileSize)
            );
        }

        private Vector2 TileToWorld(Vector2 tile)
        {
            // Returns the top-left corner of the tile in world space; ReconstructPath adds the
            // offset inside the tile.
            return RoomPosition + new Vector2(tile.X * TileSize, tile.Y * TileSize);
        }

        private class Node
        {
            public Vector2 Position;
            public float FCost => GCost + HCost;
            public float GCost;
            public float HCost;
            public Node Parent;
        }
    }
