using System;
using UnityEngine;

/// <summary>
/// Helpers on 2D grids indexed [x, y]. A cell's flat index counts along x first: index =
/// y * numColumns + x.
/// </summary>
public static class GridMath
{
    public static int ConvertCoordinateToIndex(Vector2Int coordinate, int numColumns)
    {
        return (coordinate.y * numColumns) + coordinate.x;
    }

    public static Vector2Int ConvertIndexToCoordinate(int index, int numColumns)
    {
        return new Vector2Int(index % numColumns, index / numColumns);
    }

    public static Vector2Int ConvertIndexToCoordinate(int index, Vector2Int dimensions)
    {
        return GridMath.ConvertIndexToCoordinate(index, dimensions.x);
    }

    /// <summary>
    /// Gets a value indicating whether <paramref name="point"/> is a cell of the grid.
    /// </summary>
    public static bool PointIsInBounds<T>(this T[,] grid, Vector2Int point)
    {
        return point.x >= 0 && point.y >= 0 && point.x < grid.GetLength(0) && point.y < grid.GetLength(1);
    }

    /// <summary>
    /// Makes a grid of <paramref name="dimensions"/> with every cell <paramref name="initialValue"/>.
    /// </summary>
    public static T[,] CreateGrid<T>(Vector2Int dimensions, T initialValue)
    {
        T[,] grid = new T[dimensions.x, dimensions.y];
        for (int x = 0; x < dimensions.x; x++)
        {
            for (int y = 0; y < dimensions.y; y++)
            {
                grid[x, y] = initialValue;
            }
        }

        return grid;
    }

    /// <summary>
    /// Lays grid A with its cell (0, 0) at <paramref name="originA"/> and grid B at
    /// <paramref name="originB"/>, and gets the grid covering both, starting at the lower of the
    /// two origins. Cells of one grid only keep its value, cells of both get
    /// <paramref name="combine"/>(a, b), and cells of neither the default.
    /// </summary>
    public static T[,] CombineGrids<T>(T[,] gridA, Vector2Int originA, T[,] gridB, Vector2Int originB, Func<T, T, T> combine)
    {
        Vector2Int sizeA = new Vector2Int(gridA.GetLength(0), gridA.GetLength(1));
        Vector2Int sizeB = new Vector2Int(gridB.GetLength(0), gridB.GetLength(1));
        Vector2Int endA = originA + sizeA;
        Vector2Int endB = originB + sizeB;
        Vector2Int min = new Vector2Int(Mathf.Min(originA.x, originB.x), Mathf.Min(originA.y, originB.y));
        Vector2Int max = new Vector2Int(Mathf.Max(endA.x, endB.x), Mathf.Max(endA.y, endB.y));
        T[,] combined = new T[max.x - min.x, max.y - min.y];
        for (int x = 0; x < combined.GetLength(0); x++)
        {
            for (int y = 0; y < combined.GetLength(1); y++)
            {
                Vector2Int world = new Vector2Int(x, y) + min;
                Vector2Int inA = world - originA;
                Vector2Int inB = world - originB;
                bool isInA = gridA.PointIsInBounds(inA);
                bool isInB = gridB.PointIsInBounds(inB);
                if (isInA && isInB)
                {
                    combined[x, y] = combine(gridA[inA.x, inA.y], gridB[inB.x, inB.y]);
                }
                else if (isInA)
                {
                    combined[x, y] = gridA[inA.x, inA.y];
                }
                else if (isInB)
                {
                    combined[x, y] = gridB[inB.x, inB.y];
                }
            }
        }

        return combined;
    }
}
