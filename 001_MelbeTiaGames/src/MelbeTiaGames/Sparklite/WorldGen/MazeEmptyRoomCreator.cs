using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.WorldGen
{
  /// <summary>
  /// Closes off random maze cells that have at most one opening to an in-bounds neighbour, making
  /// them sealed-off rooms.
  /// </summary>
  public class MazeEmptyRoomCreator
  {
    private System.Random rng;
    private int[,] grid;
    private int numEmptyRoomsToAdd;

    public MazeEmptyRoomCreator(
      int[,] grid,
      int numEmptyRoomsToAdd,
      System.Random rng)
    {
      this.grid = grid;
      this.numEmptyRoomsToAdd = numEmptyRoomsToAdd;
      this.rng = rng;
    }

    public void AddEmptyRooms()
    {
      // First find all the rooms that we can close off in a pavilion style
      var allValidCloseableNodes = new List<Vector2Int>();
      // All candidates are found before any cell is closed, so closing one cell does not change
      // what else can be picked.
      for (int j = 0; j < this.grid.GetLength(1); j++)
      {
        for (int i = 0; i < this.grid.GetLength(0); i++)
        {
          var coordinate = new Vector2Int(i, j);
          if (IsNodeValidToCloseOff(this.grid, coordinate))
          {
            allValidCloseableNodes.Add(coordinate);
          }
        }
      }

      // Randomly chose n closable nodes and close them
      int numRoomsClosed;
      for (numRoomsClosed = 0; numRoomsClosed < this.numEmptyRoomsToAdd; numRoomsClosed++)
      {
        // Fewer rooms than asked for may be closed if there are not enough candidates.
        if (allValidCloseableNodes.Count == 0)
        {
          // Nothing left to close off.
          break;
        }

        var nodeToCloseOff = allValidCloseableNodes.GetRandomElement(this.rng);
        RoomWallsUtilities.CloseRoomInGrid(this.grid, nodeToCloseOff);
        allValidCloseableNodes.Remove(nodeToCloseOff);
      }
    }

    /// <summary>
    /// Gets whether or not the specified node is valid to close off when creating a "Pavilion" style
    /// room, which has absoluteley no walls inside of it, and only one wall with an opening.
    /// </summary>
    /// <returns><c>true</c>, if node closeable was gotten, <c>false</c> otherwise.</returns>
    /// <param name="grid">Grid.</param>
    /// <param name="nodeCoordinate">Node coordinate.</param>
    private static bool IsNodeValidToCloseOff(int[,] grid, Vector2Int nodeCoordinate)
    {
      // -1 marks a cell with no room.
      int currentValue = grid.GetValue(nodeCoordinate);
      if (currentValue == -1)
      {
        // This is out of bounds, can't close it
        return false;
      }

      bool hasFoundNeighborWithExit = false;
      foreach (var direction in RoomWallsUtilities.GridDirections)
      {
        var neighbor = nodeCoordinate + direction;
        // Neighbours off the grid or set to -1 are ignored, so openings toward them do not count.
        if (GridMath.PointIsInBounds(grid, neighbor))
        {
          var neighborValue = grid.GetValue(neighbor);
          if (neighborValue != -1)
          {
            // The node may still be a valid pavilion if it only has one opening
            // toward its in-bounds neighbors.
            var walls = (int)RoomWallsUtilities.GetWallForDirection(direction);
            var nodeHasOpenWallToNeighbor = (currentValue & walls) != 0;
            if (nodeHasOpenWallToNeighbor)
            {
              if (hasFoundNeighborWithExit)
              {
                // Found another border with walls open, not valid
                return false;
              }
              else
              {
                // This is the first neighbor with an opening
                hasFoundNeighborWithExit = true;
              }
            }
          }
        }
      }

      // A cell with no openings toward in-bounds neighbours can also be closed.
      return true;
    }
  }
}
