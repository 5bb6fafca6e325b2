/*
 * Sets the exit walls of every room in a biome grid. For each biome except OutOfBounds, it builds
 * a local int grid where -1 means no room and 0 means no exits. It carves a maze there with
 * PrimsMazeGenerator, closes off random rooms with MazeEmptyRoomCreator and cuts loops with
 * MazeLoopCutter. Each local grid is merged into a world-sized grid at the biome's world origin.
 * After that, out-of-bounds rooms are closed, the values are written onto the blueprints as
 * RoomWalls, cave exits are cleared, and BiomeLinker links the biomes.
 */
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.WorldGen
{
  public class ExitsDistributor
  {
    /// <summary>
    /// Multiplied by the local grid's cell count and floored to get the loop count. For example, a
    /// 10×6 grid gives 30 at 0.5 and floor(0.6) = 0 at 0.01.
    /// </summary>
    private readonly Dictionary<BiomeID, float> RatioOfLoopsPerBiome = new Dictionary<BiomeID, float>
    {
      { BiomeID.Foothills, 0.01f },
      { BiomeID.Swamp, 0.01f },
      { BiomeID.Forest, 0.01f },
      { BiomeID.Desert, 0.5f },
      { BiomeID.Mountains, 0.01f },
    };

    private readonly Dictionary<BiomeID, IntBounds> NumberOfEmptyRoomsPerBiome = new Dictionary<BiomeID, IntBounds>
    {
      { BiomeID.Foothills, new IntBounds(0, 3) },
      { BiomeID.Swamp, new IntBounds(0, 3) },
      { BiomeID.Forest, new IntBounds(0, 3) },
      { BiomeID.Desert, new IntBounds(1, 3) },
      { BiomeID.Mountains, new IntBounds(2, 6) },
    };

    public void AddExitsToBiomeGrid(ref RoomGridBlueprint biomeGrid, System.Random rng)
    {
      var biomeIDsInGrid = biomeGrid.GetBiomeIDsInGrid();
      // Every cell starts as -1 so the merge below sees it as empty.
      var combinedExitsGrid = GridMath.CreateGrid(biomeGrid.Dimensions, -1);
      foreach (var biomeID in biomeIDsInGrid)
      {
        if (biomeID == BiomeID.OutOfBounds)
        {
          continue;
        }

        // First create an Exits Grid for this RoomGridBlueprint and the given generator
        var worldMapRoomGrid = biomeGrid.GetRoomGridForBiome(biomeID);
        var emptyGrid = this.CreateEmptyExitsGridFromBiomeGrid(worldMapRoomGrid);
        var generator = new PrimsMazeGenerator(emptyGrid, rng);
        generator.QuickGeneratePath();

        // Then run other generators on top
        var emptyRoomAdder = new MazeEmptyRoomCreator(emptyGrid, this.NumberOfEmptyRoomsPerBiome[biomeID].GetRandomValueWithinBounds(rng), rng);
        emptyRoomAdder.AddEmptyRooms();

        var totalGridSize = emptyGrid.GetLength(0) * emptyGrid.GetLength(1);
        var loopCutter = new MazeLoopCutter(emptyGrid, Mathf.FloorToInt(totalGridSize * this.RatioOfLoopsPerBiome[biomeID]), rng);
        loopCutter.CutLoops();

        // Combine the grids into the world grid.
        // Get a world position for the room grid and apply it as an offset
        combinedExitsGrid = GridMath.CombineGrids(
          combinedExitsGrid,
          Vector2Int.zero,
          emptyGrid,
          biomeGrid.GetWorldOriginForBiomeID(biomeID),
          (a, b) =>
          {
            // A cell keeps its existing value unless it is -1. Earlier biomes win overlaps, and a
            // biome's -1 cells never erase another biome's rooms.
            return a == -1 ? b : a;
          });
      }

      // Closed off all of the OOB rooms
      this.CloseOutOfBoundsRooms(biomeGrid, combinedExitsGrid);

      this.AddExitGridToBiomeGrid(ref biomeGrid, combinedExitsGrid);

      var linker = new BiomeLinker();
      linker.LinkBiomes(biomeGrid, rng);
    }

    private int[,] CreateEmptyExitsGridFromBiomeGrid(RoomGridBlueprint roomGrid)
    {
      var grid = new int[roomGrid.Dimensions.x, roomGrid.Dimensions.y];
      for (int j = 0; j < roomGrid.Dimensions.y; j++)
      {
        for(int i = 0; i < roomGrid.Dimensions.x; i++)
        {
          // Coordinates with no blueprint become -1, which MazeEmptyRoomCreator treats as out of
          // bounds.
          if (roomGrid.GetBlueprintByLocalCoordinate(new Vector2Int(i, j)) == RoomBlueprint.Null)
          {
            grid[i, j] = -1;
          }
          else
          {
            grid[i,j] = 0;
          }
        }
      }

      return grid;
    }

    private void CloseOutOfBoundsRooms(RoomGridBlueprint roomGrid, int[,] grid)
    {
      for(int j = 0; j < roomGrid.Dimensions.y; j++)
      {
        for(int i = 0; i < roomGrid.Dimensions.x; i++)
        {
          var blueprint = roomGrid.GetBlueprintByLocalCoordinate(new Vector2Int(i, j));
          if (blueprint != RoomBlueprint.Null && blueprint.BiomeID == BiomeID.OutOfBounds)
          {
            RoomWallsUtilities.CloseRoomInGrid(grid, new Vector2Int(i, j));
          }
        }
      }
    }

    private void AddExitGridToBiomeGrid(ref RoomGridBlueprint biomeGrid, int[,] exitsGrid)
    {
      // Both the index-to-coordinate conversion and the array reads below depend on the two grids
      // having matching dimensions.
      if (biomeGrid.Dimensions.x != exitsGrid.GetLength(0) || biomeGrid.Dimensions.y != exitsGrid.GetLength(1))
      {
        throw new ArgumentException($"Trying to AddExitGrid to BiomeGrid but dimensions are not the same. Make sure the ExitsGrid has the same number of dimensions as the BiomeGrid. BiomeGrid Dimensions: {biomeGrid.Dimensions}, ExitsGrid dimensions: {new Vector2Int(exitsGrid.GetLength(0), exitsGrid.GetLength(1))}");
      }

      for (int i = 0; i < biomeGrid.NumRooms; i++)
      {
        var blueprint = biomeGrid.GetBlueprintForRoomByIndex(i);
        // The index is turned into a coordinate using the exits grid's width as the row length.
        var coordinate = GridMath.ConvertIndexToCoordinate(i, exitsGrid.GetLength(0));

        // Assign exits
        blueprint.ExitsForReal = (RoomWalls)exitsGrid[coordinate.x, coordinate.y];
        biomeGrid.SetRoomBlueprintAtCoordinate(blueprint, coordinate);

        // Make sure the cave has no walls, it'll inherit those from the Room
        var caveBlueprint = biomeGrid.GetCaveBlueprintForRoomByIndex(i);
        caveBlueprint.ExitsForReal = RoomWalls.None;
        biomeGrid.SetCaveRoomBlueprintAtCoordinate(caveBlueprint, coordinate);
      }
    }
  }
}
