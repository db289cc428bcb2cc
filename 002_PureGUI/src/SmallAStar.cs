/*
 * Finds a short path between two map points with A* over a caller-supplied node array that is
 * reused across calls. It searches from the destination toward the origin, so parent links from
 * the origin lead to the destination. It then walks those links into a list in map coordinates.
 * Static counters move the open and closed markers on each call, so node state from earlier calls
 * counts as unvisited without clearing the array.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmallAStar {
	/// <summary>
	/// Static and raised by 2 per call, shared by every map passed in.
	/// </summary>
	private static int OPENED_NODE_VALUE = 1;
	private static int CLOSED_NODE_VALUE = 2;
	private const int PATH_LIMIT = 100;

	private static int _gridXMinus1;
	private static int _gridYLog2;

	public SmallAStar () {

	}

	public static List<Int2> GetPath (PathFinderNode[] map, MapObjectType[,] mapByType, MapObject[,] originalMapObjectsByPosition, Int2 from, Int2 to, int offset,
			int lowBorderX, int lowBorderY, int highBorderX, int highBorderY, int mapSize, int border, bool noDiagonalBelowBorder) {

		PriorityQueueB<int> queue = new PriorityQueueB<int> (new PathFinderFixed.NodeMatrixComparer (map));

		_gridXMinus1 = mapSize - 1;
		// The x mask works only when mapSize is a power of two, e.g. 64 gives shift 6 and mask 63.
		_gridYLog2 = (ushort)(Mathf.FloorToInt (Mathf.Log (mapSize, 2) + 0.5f));

		CLOSED_NODE_VALUE += 2;
		OPENED_NODE_VALUE += 2;

		Int2 toPoint = to;
		Int2 fromPoint = from;

		// Inputs are in map space and are shifted by offset to index the arrays; the path is
		// shifted back on output.
		toPoint.x -= offset; toPoint.y -= offset;
		fromPoint.x -= offset; fromPoint.y -= offset;


		// The destination is its own parent, which ends the path walk below.
		int cheapestLocation = Location(toPoint.x, toPoint.y);
		map [cheapestLocation].PX = (ushort)toPoint.x;
		map [cheapestLocation].PY = (ushort)toPoint.y;
		queue.Push (cheapestLocation);
		bool reached = false;

		while (queue.Count > 0) {
			int location = queue.Pop ();

			int currentX = GetXByLocation (location);
			int currentY = GetYByLocation (location);

			if (currentX == fromPoint.x && currentY == fromPoint.y) {
				reached = true;
				break;
			}

			// A node can sit in the queue more than once; copies popped after it closed are
			// skipped.
			if (map [location].Status == CLOSED_NODE_VALUE || currentX < lowBorderX || currentX >= highBorderX || currentY < lowBorderY || currentY >= highBorderY) {
				continue;
			}

			map [location].Status = CLOSED_NODE_VALUE;

			for (int i = 0; i < PathFinderFixed.Directions.GetLength (0); ++i) {
				int newX = (currentX + PathFinderFixed.Directions [i, 0]);
				int newY = (currentY + PathFinderFixed.Directions [i, 1]);

				if (newX < lowBorderX || newX >= highBorderX || newY < lowBorderY || newY >= highBorderY) {
					continue;
				}

				int newLocation = Location(newX, newY);

				int occWeight = 0;
				// Unset cell types cost 100 times BIG_WEIGHT and other non-walkable types
				// BIG_WEIGHT, so such cells are crossed only when nothing cheaper exists.
				if (mapByType [newX, newY] == default(MapObjectType)) {
					occWeight = PathFinderFixed.BIG_WEIGHT * 100;
				} else if (mapByType [newX, newY] != MapObjectType.Walkable) {
					occWeight = PathFinderFixed.BIG_WEIGHT;
				}
				int newG = map [location].G + occWeight;

				if (i > 3) {
					newG += 56; // 40 * 1.4

					//If want to go diagonal into a wall below the border  then diagonal should cost more
					//if want to go diagonal if there is ANOTHER  LocName which is close to the ground
					if (
						(originalMapObjectsByPosition.GetUpperBound(0) > newX && originalMapObjectsByPosition.GetUpperBound(1) > newY && originalMapObjectsByPosition[newX , newY] != null)
					    || (noDiagonalBelowBorder && newY + offset < border)
					) {
						newG += 56;
					}
				} else {
					newG += 40;
				}

				// The existing cost is kept unless this route is strictly cheaper.
				if (map [newLocation].Status >= OPENED_NODE_VALUE && map [newLocation].G <= newG) {
					continue;
				}

				map [newLocation].Status = OPENED_NODE_VALUE;

				map [newLocation].PX = (ushort)currentX;
				map [newLocation].PY = (ushort)currentY;
				map [newLocation].G = newG;

				//H = Heurestics cost, G = movement cost, F = full cost
				int dx = newX - fromPoint.x;
				int dy = newY - fromPoint.y;

				int newH = PathFinderFixed.ApproxDistance (dx, dy);

				map [newLocation].F = newG + newH;

				queue.Push (newLocation);
			}
		}

		List<Int2> path = new List<Int2>();
		// An unreachable origin gives an empty list.
		if (!reached) {
			return path;
		}
		PathFinderNode node = map[Location(fromPoint.x, fromPoint.y)];
		int px = fromPoint.x;
		int py = fromPoint.y;

		// When origin and destination coincide the list holds that single point; otherwise it
		// lists each step after the origin, ending with the destination.
		if (node.PX == px && node.PY == py) {
			Int2 point = new Int2 (px + offset, py + offset, true);
			path.Add (point);
		} else {
			while (node.PX != px || node.PY != py) {
				px = node.PX;
				py = node.PY;
				node = map [Location (node.PX, node.PY)];

				path.Add (new Int2 (px + offset, py + offset, true));
				// Stops at 101 entries, so a looping parent chain cannot run forever.
				if (path.Count > PATH_LIMIT) {
					zalleZo.Warn ("SmallAStar", "Wrong path. From = " + from + " to = " + to);
					break;
				}
			}
		}

		return path;
	}

	public static int Location (int x, int y) {
		return (y << _gridYLog2) + x;
	}

	public static int GetXByLocation (int location) {
		return location & _gridXMinus1;
	}

	public static int GetYByLocation (int location) {
		return location >> _gridYLog2;
	}
}
