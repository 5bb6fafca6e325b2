/*
 * Editor test harness driven by buttons. It builds a biome grid from the serialized seed, size
 * range and percentages, adds exits, and retries up to 20 times until RoomGridBlueprintValidator
 * accepts the result. It then draws the world on the attached WorldmapTilemap with every cell
 * marked as explored.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.WorldGen
{
  public class ExitsDistributorTester : RBMonoBehaviour
  {
    [SerializeField]
    private int seed;

    [SerializeField]
    private Vector2Int minSize;

    [SerializeField]
    private Vector2Int maxSize;

    [SerializeField]
    private FloatBounds foothillsFillPercent;

    [SerializeField]
    private FloatBounds cornerShiftPercent;

    [Button]
    public void Test()
    {
      this.StopAllCoroutines();
      // The same seed reproduces the same sequence of draws and so the same world.
      var rng = RandomUtilities.GetRandomNumberGenerator(this.seed);
      // The validator's target is drawn once, while each attempt draws its own foothills
      // percentage from the same bounds, so the two values can differ.
      var foothillsBiomeFillTarget = this.foothillsFillPercent.GetRandomValueWithinBounds(rng);

      RoomGridBlueprint roomGrid = null;
      int safetyCount = 0;
      var blueprintValidator = new RoomGridBlueprintValidator(foothillsBiomeFillTarget);
      while (roomGrid == null || !blueprintValidator.IsBlueprintValid(roomGrid))
      {
        // The check runs before each attempt, so there are at most 20 generations, and the 21st
        // pass throws.
        if (safetyCount++ >= 20)
        {
          throw new System.InvalidOperationException("WorldGenerator could not successfully generate a valid world. Something horrible went wrong.");
        }

        var biomer = new BiomeDistributor();
        var worldMapSize = new Vector2Int(
        rng.Next(this.minSize.x, this.maxSize.x + 1),
        rng.Next(this.minSize.y, this.maxSize.y + 1)
        );
        roomGrid = biomer.CreateBiomeGrid(worldMapSize, this.foothillsFillPercent.GetRandomValueWithinBounds(rng), this.cornerShiftPercent.GetRandomValueWithinBounds(rng), rng.Next());

        // If exit generation throws InvalidOperationException, the grid is still checked below and
        // the loop retries when it is invalid.
        try
        {
          var rooms = new ExitsDistributor();
          rooms.AddExitsToBiomeGrid(ref roomGrid, rng);
        }
        catch (System.InvalidOperationException)
        {
          // Continue on, we'll retry this until we've timed out.
        }

        if (blueprintValidator.IsBlueprintValid(roomGrid))
        {
          // It passed all checks free and clear, no need to continue
          break;
        }
      }

      var worldBlueprint = new WorldBlueprint(roomGrid);
      // Fill the Worldmap
      var biomemap = this.GetComponent<WorldmapTilemap>();
      var allExplored = new Worldmap.WorldExploration();
      // Marks every coordinate on layer 0 as explored.
      for (int i = 0; i < worldBlueprint.Dimensions.x; i++)
      {
        for (int j = 0; j < worldBlueprint.Dimensions.y; j++)
        {
          var coordinate = new WorldmapCoordinate(0, new Vector2Int(i, j));
          allExplored.Add(coordinate, RoomExplorationStatus.Explored);
        }
      }
      
      biomemap.PopulateForWorld(worldBlueprint, allExplored);
    }

    [Button]
    public void EmergencyStop()
    {
      this.StopAllCoroutines();
    }
  }
}
