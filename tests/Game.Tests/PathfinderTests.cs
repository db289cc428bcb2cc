/*
 * Checks the battle pathfinder against a small Dijkstra over the same 16x16 grid: a wall with one
 * gap must be crossed by a path of least cost made of single steps to free neighbours, and a
 * target ringed by buildings must give no path. Each test builds the grid, calls FindPath, and
 * checks the cells it returns.
 */
using System;
using System.Collections.Generic;
using Xunit;

// The battle pathfinder as UnitPath drives it: a wave spreads from the target cells over the map
// (PathFinderFixed.Start) and a unit reads its path back from its own cell (GetPathFromPosition).
public class PathfinderTests
{
	const int Size = 16;

	static MapObjectType[,] OpenMap()
	{
		var map = new MapObjectType[Size, Size];
		for (int x = 0; x < Size; x++)
			for (int y = 0; y < Size; y++)
				map[x, y] = MapObjectType.Walkable;
		return map;
	}

	static void AddBuilding(MapObjectType[,] map, MapObject[,] objects, int x, int y)
	{
		// A building marks its cell both in the type map and with an object; the path checks and
		// ShortestCost look only at the objects array.
		map[x, y] = MapObjectType.Military;
		objects[x, y] = new MapObject();
	}

	static bool FindPath(MapObjectType[,] map, MapObject[,] objects, Int2 unit, Int2 target, List<Int2> path)
	{
		var finder = new PathFinderFixed(new PathFinderNode[Size * Size], int.MaxValue, Size, Size, map, objects, 0, Size, false);
		finder.Start(new List<CoordWeightMapObj> { new CoordWeightMapObj { Coord = target } }, false);
		// Returns true when there is no path; the tests name the result noPath for that reason.
		return finder.GetPathFromPosition(unit.x, unit.y, path);
	}

	// Cheapest cost over the cells without buildings: 40 a straight step, 56 a diagonal one.
	static int ShortestCost(MapObject[,] objects, Int2 from, Int2 to)
	{
		var cost = new int[Size, Size];
		for (int x = 0; x < Size; x++)
			for (int y = 0; y < Size; y++)
				cost[x, y] = int.MaxValue;
		cost[from.x, from.y] = 0;
		// The tuples sort by cost first, so Min is always the cheapest open cell; an outdated
		// entry with a higher cost is left in and only tries neighbours that already cost less.
		var open = new SortedSet<(int, int, int)> { (0, from.x, from.y) };
		while (open.Count > 0)
		{
			var (c, x, y) = open.Min;
			open.Remove(open.Min);
			for (int dx = -1; dx <= 1; dx++)
				for (int dy = -1; dy <= 1; dy++)
				{
					int nx = x + dx, ny = y + dy;
					if ((dx == 0 && dy == 0) || nx < 0 || ny < 0 || nx >= Size || ny >= Size || objects[nx, ny] != null)
						continue;
					int nc = c + (dx != 0 && dy != 0 ? 56 : 40);
					if (nc < cost[nx, ny])
					{
						cost[nx, ny] = nc;
						open.Add((nc, nx, ny));
					}
				}
		}
		// An unreachable cell keeps int.MaxValue.
		return cost[to.x, to.y];
	}

	[Fact]
	public void FindsTheShortestPathRoundAWall()
	{
		var map = OpenMap();
		var objects = new MapObject[Size, Size];
		// The wall fills x = 7 for y 0 to 11, leaving a gap at y 12 to 15.
		for (int y = 0; y < 12; y++)
			AddBuilding(map, objects, 7, y);
		var unit = new Int2(2, 5);
		var target = new Int2(12, 5);
		var path = new List<Int2>();

		bool noPath = FindPath(map, objects, unit, target, path);

		Assert.False(noPath);
		// The unit's own cell isn't in the path, so the first step is checked against the unit's
		// cell.
		Assert.Equal(target, path[path.Count - 1]);
		int cost = 0;
		Int2 previous = unit;
		foreach (Int2 cell in path)
		{
			Assert.Null(objects[cell.x, cell.y]);
			int dx = Math.Abs(cell.x - previous.x), dy = Math.Abs(cell.y - previous.y);
			Assert.True(Math.Max(dx, dy) == 1, "steps go to a neighbouring cell");
			// A step moves at most one cell in each axis, so dx + dy of 2 is a diagonal.
			cost += dx + dy == 2 ? 56 : 40;
			previous = cell;
		}
		Assert.Contains(path, cell => cell.x == 7 && cell.y >= 12);
		// Here 10 diagonal and 4 straight steps give 10 x 56 + 4 x 40 = 720, through (7,12).
		Assert.Equal(ShortestCost(objects, unit, target), cost);
	}

	[Fact]
	public void ReportsNoPathToAWalledInTarget()
	{
		var map = OpenMap();
		var objects = new MapObject[Size, Size];
		var target = new Int2(12, 5);
		// The eight cells round the target become buildings, so no neighbour can lead into it.
		for (int dx = -1; dx <= 1; dx++)
			for (int dy = -1; dy <= 1; dy++)
				if (dx != 0 || dy != 0)
					AddBuilding(map, objects, target.x + dx, target.y + dy);
		var path = new List<Int2>();

		bool noPath = FindPath(map, objects, new Int2(2, 5), target, path);

		Assert.True(noPath);
		Assert.Empty(path);
	}
}
