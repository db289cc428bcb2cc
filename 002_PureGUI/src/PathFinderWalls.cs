/*
 * Paints a grid of colours over the map with flood fills, and the colours later act as extra path
 * cost. InitialFillMap sends a red wave from the low corner and then an orange wave from each
 * object listed under MapObjectType.Any. ProcessCell runs each wave on an explicit stack and
 * decides what a colour does when it meets a wall or another colour. WaveFromDestroyedWall
 * repaints around a removed wall, and GetMinMaxDifferenceAroundLocation turns neighbouring colours
 * into a weight. Grid indices are map coordinates minus the map offset, and default(NodeColor)
 * marks a cell that no wave has painted.
 */
using System.Collections.Generic;

public class PathFinderWalls
{
	public NodeColor[,] _grid;
	MapObjectType[,] OriginalMap;

	int _lowBorder;
	int _highBorder;
	int _mapOffset;

	Dictionary<MapObjectType, List<MapObject> > _mapObjectsByType;

	/// <summary>
	/// -1 means the configured value has not been read yet; if the configuration itself holds -1 it
	/// is read again on every access.
	/// </summary>
	int _orangeWeight = -1;

	/// <summary>
	/// A yellow cell is painted only while its depth is 3 or less, counted from where the wave
	/// started, not from where it turned yellow.
	/// </summary>
	const int MAX_YELLOW_WAVE_DEPTH = 3;
	public const int YELLOW_WEIGHT = 100;

	public int ORANGE_WEIGHT {
		get {
			if (_orangeWeight == -1) {
				_orangeWeight = ConfigConstants.chicken_bots_orange_weight;
			}
			return _orangeWeight;
		}
	}

	public PathFinderWalls (MapObjectType[,] originalMap, Dictionary<MapObjectType, List<MapObject> > mapObjectsByType, int mapSize, int mapOffset, int lowBorder, int highBorder)
	{
		_lowBorder = lowBorder;
		_highBorder = highBorder;

		_mapOffset = mapOffset;
		OriginalMap = originalMap;
		_mapObjectsByType = mapObjectsByType;
		_grid = new NodeColor[mapSize, mapSize];
	}

	/// <summary>
	/// Red must be painted first, because orange turns yellow only where it meets red or yellow
	/// cells. For example, an object next to a red cell paints that cell yellow at depth 1, and the
	/// yellow then spreads up to depth 3.
	/// </summary>
	public void InitialFillMap () {

		ProcessCell (_lowBorder, _lowBorder, NodeColor.Red, 0);

		if (_mapObjectsByType.ContainsKey (MapObjectType.Any)) {
			for (int i = 0; i < _mapObjectsByType[MapObjectType.Any].Count; ++i) {

				MapObject mapObject = _mapObjectsByType[MapObjectType.Any][i];

				// Object positions are in map coordinates, so the offset is removed to index the
				// grid.
				ProcessCell (mapObject.Position.x - _mapOffset, mapObject.Position.y - _mapOffset, NodeColor.Orange, 0);
			}
		}
	}

	public void WaveFromDestroyedWall (int x, int y) {
		//kill the wall
		_grid [x, y] = NodeColor.White;

		// The cell becomes orange only when every in-range neighbour is orange, black or
		// unpainted; any red, yellow or white neighbour starts a red wave from this cell instead.
		bool isWallSurronding = true;
		for (int i = 0; i < PathFinderFixed.Directions.GetLength (0); ++i) {
			int newX = (x + PathFinderFixed.Directions [i, 0]);
			int newY = (y + PathFinderFixed.Directions [i, 1]);

			if (newX < _lowBorder
			    || newX >= _highBorder
			    || newY < _lowBorder
			    || newY >= _highBorder) {
				continue;
			}

			if (_grid[newX, newY] != NodeColor.Orange
				&& _grid[newX, newY] != NodeColor.Black
				&& _grid[newX, newY] != default(NodeColor)) {
				isWallSurronding = false;
				break;
			}
		}
		if (isWallSurronding) {
			this._grid [x, y] = NodeColor.Orange;
		} else {
			ProcessCell (x, y, NodeColor.Red, 0);
		}
	}

	/// <summary>
	/// One unit of flood work: the cell, the wave colour reaching it, and its step count from the
	/// wave's start.
	/// </summary>
	private struct PendingCell {
		public int X;
		public int Y;
		public NodeColor Color;
		public int Depth;

		public PendingCell (int x, int y, NodeColor color, int depth) {
			X = x;
			Y = y;
			Color = color;
			Depth = depth;
		}
	}

	/// <summary>
	/// Handles one wave per call; a popped cell may change the wave's colour from orange to yellow,
	/// and its neighbours inherit the new colour.
	/// </summary>
	private void ProcessCell (int startX, int startY, NodeColor color, int depth) {

		// Neighbours are pushed in reverse direction order so cells are visited in the same
		// depth-first order as a recursive flood.
		Stack<PendingCell> pending = new Stack<PendingCell> ();
		pending.Push (new PendingCell (startX, startY, color, depth));

		while (pending.Count > 0) {
			PendingCell cell = pending.Pop ();
			startX = cell.X;
			startY = cell.Y;
			color = cell.Color;
			depth = cell.Depth;

			if (color == NodeColor.Yellow && depth > MAX_YELLOW_WAVE_DEPTH)
				continue;


			NodeColor currentColor = _grid [startX, startY];
			if (currentColor == NodeColor.Black) {
				continue;
			}

			// Red and yellow waves turn any wall black and stop there.
			if (CheckWallAndRedWave (startX, startY, color)) {
				continue;
			}

			// An orange wave that claims a wall keeps spreading only into neighbouring wall cells,
			// so it follows a wall segment without leaking into open ground.
			if (CheckOrangeWall (startX, startY, color)) {
				for (int i = PathFinderFixed.Directions.GetLength (0) - 1; i >= 0; --i) {
					int newX = (startX + PathFinderFixed.Directions [i, 0]);
					int newY = (startY + PathFinderFixed.Directions [i, 1]);

					if (newX < _lowBorder
						|| newX >= _highBorder
						|| newY < _lowBorder
						|| newY >= _highBorder
						|| OriginalMap [newX, newY] != MapObjectType.Wall) {
						continue;
					}

					pending.Push (new PendingCell (newX, newY, color, depth + 1));
				}
				continue;
			}


			// Red never overwrites yellow.
			if (color == NodeColor.Red && currentColor == NodeColor.Yellow) {
				continue;
			}

			// Orange or yellow reaching a red or yellow cell continues as yellow, so the depth
			// limit now applies; a red wave reaching red stops.
			if (currentColor == NodeColor.Red || currentColor == NodeColor.Yellow) {
				if (color == NodeColor.Orange || color == NodeColor.Yellow) {
					color = NodeColor.Yellow;
				} else if (currentColor == NodeColor.Red) {
					continue;
				}
			}

			if (color == NodeColor.Orange) {
				if (currentColor == NodeColor.Orange || currentColor == NodeColor.Yellow) {
					continue;
				}
			}

			// A wall still reaching this point was rejected by CheckOrangeWall; it turns black
			// unless it is already orange, and the wave stops there.
			bool orangeAndIsWall = currentColor != NodeColor.Orange && OriginalMap [startX, startY] == MapObjectType.Wall;
			if (orangeAndIsWall) {
				_grid [startX, startY] = NodeColor.Black;
				continue;
			}

			_grid [startX, startY] = color;

			for (int i = PathFinderFixed.Directions.GetLength (0) - 1; i >= 0; --i) {
				int newX = (startX + PathFinderFixed.Directions [i, 0]);
				int newY = (startY + PathFinderFixed.Directions [i, 1]);

				if (newX < _lowBorder
					|| newX >= _highBorder
					|| newY < _lowBorder
					|| newY >= _highBorder) {
					continue;
				}
			
				// The flood has no depth limit except for yellow waves; pending cells are kept on
				// an explicit stack.
				pending.Push (new PendingCell (newX, newY, color, depth + 1));
			}
		}
	}

	/// <summary>
	/// Returns true after painting the wall black when the wave is red or yellow; false leaves the
	/// cell to the later checks.
	/// </summary>
	private bool CheckWallAndRedWave(int x, int y, NodeColor color) {
		bool isWall = this.OriginalMap [x, y] == MapObjectType.Wall;
		if (!isWall) {
			return false;
		}

		switch (color) {
			case NodeColor.Red:
			case NodeColor.Yellow:
				{
					this._grid [x, y] = NodeColor.Black;
					return true;
				}
			default:
				break;
		}

		return false;
	}

	/// <summary>查找指定范围是否有未染色的区块</summary>
	private bool CheckOrangeWall(int x, int y, NodeColor waveColor) {
		//如果目标不是墙
		bool locationIsNotWall = this.OriginalMap [x, y] != MapObjectType.Wall;
		if (locationIsNotWall) {
			return false;
		}

		//如果波浪不是橙色的，则染成黑色，返回可行
		if (waveColor != NodeColor.Orange) {
			this._grid [x, y] = NodeColor.Black;
			return true;
		}

		//如果目标已被染色，返回不可行
		if (this._grid [x, y] != default(NodeColor)) {
			return false;
		}

		// An unpainted wall is claimed by orange only when no in-range neighbour is red, yellow or
		// white; otherwise false hands it back to ProcessCell, which paints it black.
		for (int i = 0; i < PathFinderFixed.Directions.GetLength (0); ++i) {
			int newX = (x + PathFinderFixed.Directions [i, 0]);
			int newY = (y + PathFinderFixed.Directions [i, 1]);

			if (newX < _lowBorder
			    || newX >= _highBorder
			    || newY < _lowBorder
			    || newY >= _highBorder) {
				continue;
			}

			NodeColor currentColor = _grid [newX, newY];
			if (currentColor != NodeColor.Black
				&& currentColor != default(NodeColor)
				&& currentColor != NodeColor.Orange) {
				return false;
			}
		}

		_grid [x, y] = waveColor;
		return true;
	}

	public NodeColor GetLocationColor (int x, int y) {

		return _grid [x, y];
	}

	/// <summary>
	/// Returns 0 when no in-range neighbour is orange or yellow. An orange neighbour sets the
	/// orange weight outright, while a yellow one only raises a value still below YELLOW_WEIGHT.
	/// hasNeighborWalls looks only at the four orthogonal neighbours, which come first in
	/// Directions.
	/// </summary>
	public int GetMinMaxDifferenceAroundLocation (int x, int y, out bool hasNeighborWalls) {
		int maxValue = int.MinValue;
		hasNeighborWalls = false;

		for (int i = 0; i < PathFinderFixed.Directions.GetLength (0); ++i) {
			int newX = (x + PathFinderFixed.Directions [i, 0]);
			int newY = (y + PathFinderFixed.Directions [i, 1]);

			if (newX < _lowBorder
			    || newX >= _highBorder
			    || newY < _lowBorder
			    || newY >= _highBorder) {
				continue;
			}

			if (i <= PathFinderFixed.DIAGONAL_DIRECTION_ID && OriginalMap[newX, newY] == MapObjectType.Wall) {
				hasNeighborWalls = true;
			}

			if (_grid [newX, newY] == NodeColor.Orange) {
				maxValue = ORANGE_WEIGHT;
			}

			if (_grid [newX, newY] == NodeColor.Yellow && maxValue < YELLOW_WEIGHT) {
				maxValue = YELLOW_WEIGHT;
			}
		}
		return maxValue != int.MinValue ? maxValue : 0;
	}
}
