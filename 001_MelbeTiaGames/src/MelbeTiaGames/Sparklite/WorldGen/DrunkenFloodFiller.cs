/*
 * Runs a randomized flood fill over an int grid in place. Cells equal to target are replaced,
 * growing outward from a start cell one cell per step. Each step shuffles the frontier, takes one
 * frontier cell, and paints one random in-bounds neighbor that still holds target; a frontier cell
 * with no such neighbor is dropped. FloodFill runs the steps to the end, while
 * StepDrunkenFloodFill allows stepping by hand, with CurrentState and FillResult reporting
 * progress. The fill ends when the frontier empties (Success), the cell budget runs out
 * (MaxCellsFilled) or the step cap is reached (Timeout).
 */
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.WorldGen
{
  public class DrunkenFloodFiller
  {
    private readonly List<Vector2Int> directions = new List<Vector2Int>
    {
        Vector2Int.up,
        Vector2Int.right,
        Vector2Int.down,
        Vector2Int.left,
    };

    /// <summary>
    /// The constructor always overwrites this initial value.
    /// </summary>
    private readonly int maxIterations = 100;
    private int[,] grid;
    private Vector2Int startingPoint;
    private int target;
    private int replacement;
    private bool hasBegunFilling = false;
    /// <summary>
    /// Holds painted cells that may still have unpainted target neighbors.
    /// </summary>
    private List<Vector2Int> neighborsToFill = new List<Vector2Int>();
    private int currentIteration = 0;
    private int numCellsRemainingToFill = 0;
    private System.Random rng;

    public DrunkenFloodFiller(
      int[,] grid,
      Vector2Int startingPoint,
      int target,
      int replacement,
      int numCellsToFill,
      System.Random rng,
      int maxIterations = 100)
    {
      this.grid = grid;
      this.startingPoint = startingPoint;
      this.target = target;
      this.replacement = replacement;
      var totalGridSize = this.grid.GetLength(0) * this.grid.GetLength(1);
      // A negative count means the whole grid size. For example, a 10×8 grid gives a budget of 80.
      this.numCellsRemainingToFill = numCellsToFill >= 0 ? numCellsToFill : totalGridSize;
      this.rng = rng;
      this.maxIterations = maxIterations;
    }

    public enum State
    {
      NotYetFilling,
      Filling,
      Filled,
    }

    public enum Result
    {
      None,
      MaxCellsFilled,
      Success,
      Timeout,
    }

    public State CurrentState
    {
      get
      {
        if (!this.hasBegunFilling)
        {
          return State.NotYetFilling;
        }

        // FillResult stays None only while frontier cells remain.
        return this.FillResult == Result.None ? State.Filling : State.Filled;
      }
    }

    public Result FillResult { get; private set; }

    /// <summary>
    /// The loop ends because every step after the first either finishes or raises currentIteration
    /// toward maxIterations.
    /// </summary>
    public void FloodFill()
    {
      while (this.CurrentState != State.Filled)
      {
        this.StepDrunkenFloodFill();
      }
    }

    public void StepDrunkenFloodFill()
    {
      if (!this.hasBegunFilling)
      {
        this.hasBegunFilling = true;
        this.FillStartingCell();
      }
      else if (this.neighborsToFill.Count > 0)
      {
        this.currentIteration++;
        this.FillNextNeighbor();
      }

      // Steps that only drop a dead frontier cell still count, so with maxIterations 100 and a
      // budget of 500 the result is Timeout.
      if (this.currentIteration >= this.maxIterations)
      {
        this.FillResult = Result.Timeout;
        return;
      }

      if (this.numCellsRemainingToFill <= 0)
      {
        this.FillResult = Result.MaxCellsFilled;
        return;
      }

      if (this.neighborsToFill.Count > 0)
      {
        this.FillResult = Result.None;
        return;
      }

      this.FillResult = Result.Success;
    }

    private void FillStartingCell()
    {
      // With a zero budget nothing is painted, and the step then reports MaxCellsFilled.
      if (numCellsRemainingToFill == 0)
      {
        // User is asking us to fill in no cells, weird case, don't continue.
        return;
      }

      this.currentIteration = 0;
      // If the start cell doesn't hold target, the frontier stays empty and the first step reports
      // Success with no cells filled.
      if (this.grid[this.startingPoint.x, this.startingPoint.y] == this.target)
      {
        this.PaintCell(this.startingPoint, this.replacement);
      }
    }

    private void FillNextNeighbor()
    {
      // Randomize the list so we fill in a random order
      this.neighborsToFill.Shuffle(this.rng);
      // After the shuffle the last element is a random one, and taking it lets RemoveAt drop it
      // from the end of the list.
      var cellIndexToEvaluate = this.neighborsToFill.Count - 1;
      var nextNeighbor = this.neighborsToFill[cellIndexToEvaluate];
      // The shared directions list is shuffled in place, so its order carries over into the next
      // call.
      this.directions.Shuffle(this.rng);
      foreach (var direction in this.directions)
      {
        var candidateNeighbor = nextNeighbor + direction;
        if (!GridMath.PointIsInBounds(this.grid, candidateNeighbor))
        {
          continue;
        }

        if (this.grid[candidateNeighbor.x, candidateNeighbor.y] == this.target)
        {
          this.PaintCell(candidateNeighbor, this.replacement);
          return;
        }
      }

      // If we made it here, none of the neighbors are candidates for drunken fill,
      // so remove it from the currently filled list.
      this.neighborsToFill.RemoveAt(cellIndexToEvaluate);
    }

    /// <summary>
    /// Every painted cell joins the frontier and uses up one cell of the budget.
    /// </summary>
    private void PaintCell(Vector2Int cell, int value)
    {
      this.grid[cell.x, cell.y] = value;
      this.neighborsToFill.Add(cell);
      this.numCellsRemainingToFill--;
    }
  }
}
