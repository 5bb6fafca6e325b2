/*
 * Candidate foyers come from every neighbouring pair of rooms in different biomes where both rooms
 * have a nonzero ExitsForReal. After each pick, every candidate sharing a cell with it is dropped,
 * so no cell joins two foyers. Picks draw from the passed rng. If any required transition has no
 * candidate, an InvalidOperationException is thrown before any exit is opened, leaving biomeGrid
 * as it was.
 */
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Assertions;

namespace MelbeTiaGames.Sparklite.WorldGen
{
    /// <summary>
    /// Chooses one foyer per outer zone: the north one into the mountains first, then west, south
    /// and east out of the foothills. It then opens exits between each chosen pair of cells.
    /// </summary>
    public class BiomeLinker
    {
        public void LinkBiomes(RoomGridBlueprint biomeGrid, System.Random rng)
        {
            // AreRoomsPossibleFoyers is the test applied to each neighbouring pair.
            var allPossibleFoyersWithCellReferences = RoomGridBlueprintSearcher.GetNeighborsMatchingCriteria(biomeGrid, AreRoomsPossibleFoyers);
            // A separate list means the removals below change only this copy, not what the
            // searcher returned.
            var allPossibleFoyersCopy = new List<RoomGridBlueprintSearcher.CellWall>(allPossibleFoyersWithCellReferences.Count);
            foreach (var foyerPair in allPossibleFoyersWithCellReferences)
            {
                allPossibleFoyersCopy.Add(new RoomGridBlueprintSearcher.CellWall(foyerPair.Cell, foyerPair.Biome, foyerPair.DestinationCell, foyerPair.DestinationBiome));
            }

            List<RoomGridBlueprintSearcher.CellWall> confirmedFoyers = new List<RoomGridBlueprintSearcher.CellWall>();

            // First place the critical mountain foyer
            RoomGridBlueprintSearcher.CellWall confirmedMountainFoyer = this.GetRandomMountainTransition(allPossibleFoyersCopy, rng);
            // CellWall.Empty is the not-found result of both picking helpers, compared with
            // Equals.
            if (confirmedMountainFoyer.Equals(RoomGridBlueprintSearcher.CellWall.Empty))
            {
                throw new InvalidOperationException(string.Format("BiomeLinker could not find a valid transition to the Mountains. There likely is no connection between the Desert and Mountains. In order to fix this we'd have to allow another zone to transition to the mountains. For now, throwing this exception should result in a new generated world."));
            }

            // The mountain foyer goes first, so its cells are taken out of the candidates before
            // the other three picks.
            confirmedFoyers.Add(confirmedMountainFoyer);

            // Remove all foyers that touch either cell of the north transition
            var removableWalls =
                from cell in allPossibleFoyersCopy
                where cell.Cell == confirmedMountainFoyer.Cell ||
                    cell.DestinationCell == confirmedMountainFoyer.Cell ||
                    cell.Cell == confirmedMountainFoyer.DestinationCell ||
                    cell.DestinationCell == confirmedMountainFoyer.DestinationCell
                select cell;
            // ToList takes a snapshot first, since the LINQ query reads allPossibleFoyersCopy
            // lazily and would otherwise be enumerated while it changes. If the pick joins cells
            // (4,6) and (4,7), a candidate from (3,6) to (4,6) is removed too.
            foreach (var r in removableWalls.ToList())
            {
                allPossibleFoyersCopy.Remove(r);
            }

            // Now place the best possible foyers from the three other edges
            var biomeTransitionLinks = new List<List<RoomGridBlueprintSearcher.BiomeConnection>>();

            // Each entry is a priority list for one pick; here each holds a single transition, so
            // the helper has only that one to try.
            biomeTransitionLinks.Add(new List<RoomGridBlueprintSearcher.BiomeConnection> { new RoomGridBlueprintSearcher.BiomeConnection(BiomeID.Foothills, BiomeID.Forest, RoomWalls.West) });
            biomeTransitionLinks.Add(new List<RoomGridBlueprintSearcher.BiomeConnection> { new RoomGridBlueprintSearcher.BiomeConnection(BiomeID.Foothills, BiomeID.Swamp, RoomWalls.South) });
            biomeTransitionLinks.Add(new List<RoomGridBlueprintSearcher.BiomeConnection> { new RoomGridBlueprintSearcher.BiomeConnection(BiomeID.Foothills, BiomeID.Desert, RoomWalls.East) });

            // Order matters: west is picked before south and east, so it chooses from the most
            // candidates left. The sides face the edges BiomeDistributor seeds the biomes on
            // (forest west, swamp south, desert east), East being +x as everywhere in the grid.
            foreach (var biomeTransitionLink in biomeTransitionLinks)
            {
                RoomGridBlueprintSearcher.CellWall bestCell = this.GetRandomCellForPrioritizedTransitions(allPossibleFoyersCopy, biomeTransitionLink, rng);
                // An empty pick aborts the whole link; the message reports the first transition in
                // that list.
                if (bestCell.Equals(RoomGridBlueprintSearcher.CellWall.Empty))
                {
                    var exampleTransition = biomeTransitionLink.First();
                    throw new InvalidOperationException(string.Format("BiomeLinker could not find a valid transition between BiomeA {0} and BiomeB {1} along the specified wall [{2}]. The exit grid likely doesn't have any way to add the desired room. It also failed to find a fallback. In order to fix this we'd have to add more foyer rooms. For now, throwing this exception should result in a new generated world.", exampleTransition.BiomeA, exampleTransition.BiomeB, exampleTransition.DirectionToBiomeB));
                }
                else
                {
                    confirmedFoyers.Add(bestCell);

                    // Remove all foyers that touch either cell of the added bestCell transition
                    removableWalls =
                        from cell in allPossibleFoyersCopy
                        where cell.Cell == bestCell.Cell ||
                            cell.DestinationCell == bestCell.Cell ||
                            cell.Cell == bestCell.DestinationCell ||
                            cell.DestinationCell == bestCell.DestinationCell
                        select cell;
                    foreach (var r in removableWalls.ToList())
                    {
                        allPossibleFoyersCopy.Remove(r);
                    }
                }
            }

            // Finally, update the grid blueprint to have exits in the data
            foreach (RoomGridBlueprintSearcher.CellWall confirmedFoyer in confirmedFoyers)
            {
                // Exits are opened only after every pick has succeeded, in pick order: mountains,
                // then west, south and east.
                biomeGrid.OpenUpExitsBetweenCells(confirmedFoyer.Cell, confirmedFoyer.DestinationCell);
            }
        }

        /// <summary>
        /// Keeps only candidates matching the Foothills, Mountains, North transition. Among those,
        /// it takes the ones whose DestinationCell has the lowest y and picks one at random;
        /// destination y values 6, 6 and 7 leave the two at 6. Returns Empty when nothing matches.
        /// </summary>
        private RoomGridBlueprintSearcher.CellWall GetRandomMountainTransition(List<RoomGridBlueprintSearcher.CellWall> tangentWalls, System.Random rng)
        {
            var foothillsToMountains = new RoomGridBlueprintSearcher.BiomeConnection(BiomeID.Foothills, BiomeID.Mountains, RoomWalls.North);
            var confirmedFoyerList =
                (from roomPair in tangentWalls
                 where roomPair.MatchesTransition(foothillsToMountains)
                 select roomPair).ToList();

            if (confirmedFoyerList.Count > 0)
            {
                // Starts at int.MaxValue so the first candidate always sets it; the list is
                // non-empty in this branch.
                int closestMountainValue = int.MaxValue;
                foreach (var foyer in confirmedFoyerList)
                {
                    if (foyer.DestinationCell.y < closestMountainValue)
                    {
                        closestMountainValue = foyer.DestinationCell.y;
                    }
                }

                var filteredClosestList = new List<RoomGridBlueprintSearcher.CellWall>();
                foreach (var foyer in confirmedFoyerList)
                {
                    if (foyer.DestinationCell.y == closestMountainValue)
                    {
                        filteredClosestList.Add(foyer);
                    }
                }

                return filteredClosestList.GetRandomElement(rng);
            }
            else
            {
                return RoomGridBlueprintSearcher.CellWall.Empty;
            }
        }

        /// <summary>
        /// Tries the transitions in the given order and returns a random match for the first one
        /// that has any, so a later transition is used only when all earlier ones have no
        /// candidates. Returns Empty if none match.
        /// </summary>
        private RoomGridBlueprintSearcher.CellWall GetRandomCellForPrioritizedTransitions(List<RoomGridBlueprintSearcher.CellWall> tangentWalls, List<RoomGridBlueprintSearcher.BiomeConnection> prioritizedTransitions, System.Random rng)
        {
            foreach (var transition in prioritizedTransitions)
            {
                var confirmedFoyerList =
                    from cell in tangentWalls
                    where cell.MatchesTransition(transition)
                    select cell;

                var foundCells = confirmedFoyerList.ToList();
                if (foundCells.Count > 0)
                {
                    return foundCells.GetRandomElement(rng);
                }
            }

            return RoomGridBlueprintSearcher.CellWall.Empty;
        }

        /// <summary>
        /// A pair qualifies when the two rooms differ in biome and both have a nonzero
        /// ExitsForReal.
        /// </summary>
        private bool AreRoomsPossibleFoyers(RoomBlueprint roomA, RoomBlueprint roomB, RoomWalls sharedWall)
        {
            return roomA.BiomeID != roomB.BiomeID && roomA.ExitsForReal != 0 && roomB.ExitsForReal != 0;
        }
    }
}
